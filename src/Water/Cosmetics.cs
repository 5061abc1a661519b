/*
 * Keeps three fixed catalogues of cosmetic items and records ownership and the equipped choice in
 * SecurePrefs, under keys built from the category and the item id. HasItem combines the three
 * kinds of ownership, and GetUsed relies on it, so an equipped item that stops being owned reverts
 * to the free first item. Nothing here saves to storage; the values stay in SecurePrefs until
 * SecurePrefs is serialized.
 */
using System;
using System.Collections.Generic;
using Five;
using UnityEngine;

namespace Water
{
    /// <summary>
    /// The water colours, glasses and pencils, what the player owns (for good or for a while) and
    /// what is equipped. The first item of each list is free and is used when nothing else is.
    /// </summary>
    public static class Cosmetics
    {
        public enum Type
        {
            Water,
            Glass,
            Pencil
        }

        /// <summary>
        /// Find returns the first item with a matching id. Index 0 is the fallback GetUsed returns,
        /// and it counts as owned without any unlock while its price is 0.
        /// </summary>
        public static List<CosmeticWater> allWaters = new List<CosmeticWater>
        {
            new CosmeticWater { id = "water-1", price = 0, color = new Color(0.25f, 0.6f, 1f) },
            new CosmeticWater { id = "water-2", price = 300, color = new Color(1f, 0.45f, 0.7f) },
            new CosmeticWater { id = "water-3", price = 500, color = new Color(0.35f, 0.85f, 0.4f) },
            new CosmeticWater { id = "water-4", price = 800, color = new Color(1f, 0.6f, 0.2f) },
        };

        public static List<CosmeticGlass> allGlasses = new List<CosmeticGlass>
        {
            new CosmeticGlass { id = "glass-1", price = 0, resourcesName = "glass_1", color = Color.white, faceSad = "face_sad", faceExcited = "face_excited", faceHappy = "face_happy" },
            new CosmeticGlass { id = "glass-2", price = 1000, resourcesName = "glass_2", color = new Color(0.8f, 0.9f, 1f), faceSad = "face_sad", faceExcited = "face_excited", faceHappy = "face_happy" },
            new CosmeticGlass { id = "glass-3", price = 2500, resourcesName = "glass_3", color = new Color(1f, 0.9f, 0.6f), faceSad = "face_sad", faceExcited = "face_excited", faceHappy = "face_happy" },
        };

        public static List<CosmeticPencil> allPencils = new List<CosmeticPencil>
        {
            new CosmeticPencil { id = "pencil-1", price = 0, resourcesName = "pencil_1", inkColor = Color.black },
            new CosmeticPencil { id = "pencil-2", price = 500, resourcesName = "pencil_2", inkColor = new Color(0.9f, 0.2f, 0.2f) },
            new CosmeticPencil { id = "pencil-3", price = 1500, resourcesName = "pencil_3", inkColor = new Color(0.2f, 0.3f, 0.9f) },
        };

        /// <summary>
        /// Registers the prices of the priced items as remote values.
        /// </summary>
        public static void Init()
        {
            allWaters.ForEach(item => item.SetupRemoteVars());
            allGlasses.ForEach(item => item.SetupRemoteVars());
            allPencils.ForEach(item => item.SetupRemoteVars());
        }

        public static CosmeticWater GetWater(string id)
        {
            return allWaters.Find(item => item.id == id);
        }

        public static CosmeticGlass GetGlass(string id)
        {
            return allGlasses.Find(item => item.id == id);
        }

        public static CosmeticPencil GetPencil(string id)
        {
            return allPencils.Find(item => item.id == id);
        }

        /// <summary>
        /// Any type other than Water and Glass is looked up among the pencils.
        /// </summary>
        private static CosmeticItem Get(Type type, string id)
        {
            switch (type)
            {
                case Type.Water:
                    return GetWater(id);
                case Type.Glass:
                    return GetGlass(id);
                default:
                    return GetPencil(id);
            }
        }

        private static string Key(Type type, string id)
        {
            // Builds save keys such as "cosmetic_glass_glass-2" from the lower-cased type name and
            // the id.
            return "cosmetic_" + type.ToString().ToLower() + "_" + id;
        }

        private static long Now
        {
            // Unix seconds in UTC, read from the device clock.
            get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
        }

        public static bool HasItem(Type type, string id)
        {
            // Ownership is checked in this order: a zero price, then a permanent unlock flag, then
            // seconds left on a timed unlock.
            return Get(type, id).price == 0 || SecurePrefs.GetBool(Key(type, id)) || GetUnlockLimitedDuration(type, id) > 0;
        }

        /// <summary>
        /// A duration in seconds unlocks the item only until it runs out.
        /// </summary>
        public static void UnlockItem(Type type, string id, int duration = 0)
        {
            // A timed unlock stores its end time under the key with "_until" added. Unlocking
            // again overwrites that end time rather than adding to it; for example, 600 seconds at
            // Now 1000 gives an end of 1600.
            if (duration > 0)
            {
                SecurePrefs.SetLong(Key(type, id) + "_until", Now + duration);
            }
            else
            {
                SecurePrefs.SetBool(Key(type, id), true);
            }
        }

        /// <summary>
        /// Seconds left of a timed unlock; 0 when there is none or the item is owned for good.
        /// </summary>
        public static float GetUnlockLimitedDuration(Type type, string id)
        {
            // A permanent unlock takes precedence over any timed one.
            if (SecurePrefs.GetBool(Key(type, id)))
            {
                return 0;
            }
            // Seconds left are the end time minus Now, floored at 0. An end of 1600 read at 1450
            // gives 150, and a missing end reads as 0 and gives 0.
            return Mathf.Max(0, SecurePrefs.GetLong(Key(type, id) + "_until") - Now);
        }

        public static void UseItem(Type type, string id)
        {
            // The choice is stored per category under the id "used" in place of an item id, as
            // "cosmetic_pencil_used", and ownership is not checked here.
            SecurePrefs.SetString(Key(type, "used"), id);
        }

        private static T GetUsed<T>(List<T> items, Type type) where T : CosmeticItem
        {
            var used = items.Find(item => item.id == SecurePrefs.GetString(Key(type, "used")));
            // An unknown stored id, or an item that is no longer owned (such as an expired timed
            // unlock), falls back to the first item of the list.
            return used != null && HasItem(type, used.id) ? used : items[0];
        }

        public static CosmeticWater GetUsedWater()
        {
            return GetUsed(allWaters, Type.Water);
        }

        public static CosmeticGlass GetUsedGlass()
        {
            return GetUsed(allGlasses, Type.Glass);
        }

        public static CosmeticPencil GetUsedPencil()
        {
            return GetUsed(allPencils, Type.Pencil);
        }
    }
}
