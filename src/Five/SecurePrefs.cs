/*
 * Holds preferences in a static in-memory dictionary that the typed getters and setters read and
 * write directly. Nothing is stored until a caller takes the bytes from Serialize and later passes
 * them back to Deserialize. Init must run first, because it derives both keys, and the two save
 * methods throw InvalidOperationException without it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Five
{
    /// <summary>
    /// Typed preferences (bool, int, long, float, string) held in memory and saved as one
    /// encrypted blob. Serialize/Deserialize use AES-256-CBC with an HMAC-SHA256 over it, both keyed
    /// from the two Init keys, so a save made with other keys or damaged bytes is refused with an
    /// exception and leaves the current keys untouched.
    /// Blob: IV (16) | ciphertext | HMAC (32). Plain text: magic "FSP1", count, then per key: name,
    /// type tag, value.
    /// </summary>
    public static class SecurePrefs
    {
        private const string Magic = "FSP1";
        /// <summary>
        /// A tag is stored before each value and tells Deserialize which reader call to use, so
        /// changing a number makes older saves unreadable.
        /// </summary>
        private const byte TagBool = 1, TagInt = 2, TagLong = 3, TagFloat = 4, TagString = 5;

        /// <summary>
        /// Not readonly, because Deserialize swaps in a whole new dictionary.
        /// </summary>
        private static Dictionary<string, object> values = new Dictionary<string, object>();
        private static byte[] cipherKey;
        private static byte[] macKey;

        public static bool IsInitialized { get; private set; }

        public static void Init(string key, string serializeKey)
        {
            // Both Init arguments feed one secret, which is hashed twice with different prefixes.
            // The cipher key and the MAC key are therefore distinct 32-byte values, and changing
            // either argument changes both keys.
            string secret = (key ?? string.Empty) + "\n" + (serializeKey ?? string.Empty);
            cipherKey = SHA256.HashData(Encoding.UTF8.GetBytes("cipher\n" + secret));
            macKey = SHA256.HashData(Encoding.UTF8.GetBytes("mac\n" + secret));
            IsInitialized = true;
        }

        public static bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }

        #region Typed access

        private static T Get<T>(string key)
        {
            object value;
            if (!values.TryGetValue(key, out value))
            {
                return default(T);
            }
            if (value is T)
            {
                return (T)value;
            }
            // A value stored under another type is converted: an int 3 read with GetFloat gives
            // 3f, while a string such as "abc" read as an int fails and gives 0.
            try
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        public static bool GetBool(string key) { return Get<bool>(key); }
        public static int GetInt(string key) { return Get<int>(key); }
        public static long GetLong(string key) { return Get<long>(key); }
        public static float GetFloat(string key) { return Get<float>(key); }
        /// <summary>
        /// A missing key reads as an empty string rather than null.
        /// </summary>
        public static string GetString(string key) { return Get<string>(key) ?? string.Empty; }

        public static void SetBool(string key, bool value) { values[key] = value; }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static void SetLong(string key, long value) { values[key] = value; }
        public static void SetFloat(string key, float value) { values[key] = value; }
        public static void SetString(string key, string value) { values[key] = value ?? string.Empty; }

        public static int AddInt(string key, int amount)
        {
            // A missing key counts from 0, so AddInt with amount 5 on a new key stores and returns
            // 5. The stored value becomes an int even if it held another type before.
            int value = GetInt(key) + amount;
            SetInt(key, value);
            return value;
        }

        public static long AddLong(string key, long amount = 1)
        {
            long value = GetLong(key) + amount;
            SetLong(key, value);
            return value;
        }

        public static float AddFloat(string key, float amount)
        {
            float value = GetFloat(key) + amount;
            SetFloat(key, value);
            return value;
        }

        #endregion

        #region Save data

        public static byte[] Serialize()
        {
            RequireInit();

            byte[] plain;
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                // BinaryWriter prefixes each string with its length, which ReadString uses to read
                // it back.
                writer.Write(Magic);
                writer.Write(values.Count);
                foreach (var pair in values)
                {
                    writer.Write(pair.Key);
                    // Only the five setter types, or the types Deserialize produces, ever enter
                    // the dictionary, and SetString turns null into empty, so the default branch
                    // receives strings.
                    switch (pair.Value)
                    {
                        case bool b: writer.Write(TagBool); writer.Write(b); break;
                        case int i: writer.Write(TagInt); writer.Write(i); break;
                        case long l: writer.Write(TagLong); writer.Write(l); break;
                        case float f: writer.Write(TagFloat); writer.Write(f); break;
                        default: writer.Write(TagString); writer.Write((string)pair.Value); break;
                    }
                }
                writer.Flush();
                plain = stream.ToArray();
            }

            using (var aes = Aes.Create())
            {
                aes.Key = cipherKey;
                // A fresh random IV on each call makes two saves of the same values differ in
                // ciphertext.
                aes.GenerateIV();
                byte[] cipher = aes.EncryptCbc(plain, aes.IV);
                // CBC with its default PKCS7 padding rounds the plain text up to a whole 16-byte
                // block. For example, 40 plain bytes give 48 bytes of ciphertext and a 96-byte
                // blob.
                byte[] blob = new byte[aes.IV.Length + cipher.Length + 32];
                Buffer.BlockCopy(aes.IV, 0, blob, 0, aes.IV.Length);
                Buffer.BlockCopy(cipher, 0, blob, aes.IV.Length, cipher.Length);
                // The MAC covers the IV as well as the ciphertext, so a changed IV is detected
                // too.
                byte[] mac = HMACSHA256.HashData(macKey, new ReadOnlySpan<byte>(blob, 0, blob.Length - 32));
                Buffer.BlockCopy(mac, 0, blob, blob.Length - 32, 32);
                return blob;
            }
        }

        /// <summary>Replaces every key with the ones in the blob; throws when the blob is not valid.</summary>
        public static void Deserialize(byte[] data)
        {
            RequireInit();

            // 64 bytes is the least a valid blob can hold: the IV, one padded block and the MAC.
            if (data == null || data.Length < 16 + 16 + 32)
            {
                throw new InvalidDataException("save data is too short");
            }

            // The MAC is verified before any decryption, and FixedTimeEquals takes the same time
            // wherever the bytes differ.
            byte[] mac = HMACSHA256.HashData(macKey, new ReadOnlySpan<byte>(data, 0, data.Length - 32));
            if (!CryptographicOperations.FixedTimeEquals(mac, new ReadOnlySpan<byte>(data, data.Length - 32, 32)))
            {
                throw new InvalidDataException("save data is damaged or was made with other keys");
            }

            byte[] plain;
            using (var aes = Aes.Create())
            {
                aes.Key = cipherKey;
                // The ciphertext sits after the 16-byte IV and before the 32-byte MAC, hence the
                // length minus 48. Bad padding makes DecryptCbc throw.
                plain = aes.DecryptCbc(new ReadOnlySpan<byte>(data, 16, data.Length - 48), new ReadOnlySpan<byte>(data, 0, 16));
            }

            var loaded = new Dictionary<string, object>();
            using (var reader = new BinaryReader(new MemoryStream(plain), Encoding.UTF8))
            {
                if (reader.ReadString() != Magic)
                {
                    throw new InvalidDataException("not a save file");
                }
                // A count or string that runs past the end of the plain text makes the reader
                // throw EndOfStreamException.
                int count = reader.ReadInt32();
                for (int n = 0; n < count; n++)
                {
                    string key = reader.ReadString();
                    byte tag = reader.ReadByte();
                    switch (tag)
                    {
                        case TagBool: loaded[key] = reader.ReadBoolean(); break;
                        case TagInt: loaded[key] = reader.ReadInt32(); break;
                        case TagLong: loaded[key] = reader.ReadInt64(); break;
                        case TagFloat: loaded[key] = reader.ReadSingle(); break;
                        case TagString: loaded[key] = reader.ReadString(); break;
                        default: throw new InvalidDataException("unknown value type " + tag);
                    }
                }
            }

            // The dictionary is replaced only after every entry has parsed, so any exception above
            // leaves the current values unchanged.
            values = loaded;
        }

        private static void RequireInit()
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException("SecurePrefs.Init must be called first");
            }
        }

        #endregion
    }
}
