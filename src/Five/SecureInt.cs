using System;
using UnityEngine;

namespace Five
{
    /// <summary>An int kept masked in memory so it cannot be found by its value; default is 0.</summary>
    [Serializable]
    public struct SecureInt
    {
        private static readonly System.Random masks = new System.Random();

        [SerializeField] private int masked;
        [SerializeField] private int mask;

        public SecureInt(int value)
        {
            mask = masks.Next(1, int.MaxValue);
            masked = value ^ mask;
        }

        public int Value
        {
            get { return masked ^ mask; }
        }

        public static SecureInt operator +(SecureInt a, int b)
        {
            return new SecureInt(a.Value + b);
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
