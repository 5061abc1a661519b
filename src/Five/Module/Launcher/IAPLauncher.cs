/*
 * Collects store products and a listener through chained calls, then hands both to Unity
 * Purchasing in a single Initialize call. Products added after Launch are never sent.
 */
using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace Five.Module.Launcher
{
    /// <summary>Initializes the store with its products; the listener hears the store's answers.</summary>
    public class IAPLauncher : ILauncher
    {
        private IStoreListener listener;
        private readonly List<KeyValuePair<string, ProductType>> products = new List<KeyValuePair<string, ProductType>>();

        public IAPLauncher SetListener(IStoreListener listener)
        {
            this.listener = listener;
            return this;
        }

        public IAPLauncher AddProduct(string id, ProductType type)
        {
            products.Add(new KeyValuePair<string, ProductType>(id, type));
            return this;
        }

        public void Launch()
        {
            // Products are registered in the order they were added, and duplicates are passed on
            // as given.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (var product in products)
            {
                builder.AddProduct(product.Key, product.Value);
            }
            UnityPurchasing.Initialize(listener, builder);
        }
    }
}
