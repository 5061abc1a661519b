/*
 * Base cosmetic entry holding an id and a local price; subclasses override both remote price
 * hooks.
 */
using UnityEngine;

namespace Water
{
    public class CosmeticItem
    {
        public string id;
        public int price;

        public virtual void SetupRemoteVars()
        {
        }

        /// <summary>
        /// The base price is always 0 unless a subclass overrides it.
        /// </summary>
        public virtual int GetPrice()
        {
            return 0;
        }
    }
}
