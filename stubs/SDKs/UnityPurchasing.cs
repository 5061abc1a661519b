// Stand-in for Unity IAP (UnityEngine.Purchasing) with a store whose products and prices come
// from catalog.json beside the program. Every purchase answers unpaid: the store declines it on the
// next frame (PaymentDeclined), unless a test's own StoreStandIn.PayPending call paid it first,
// then it is delivered through ProcessPurchase with a Google Play shaped receipt. Restore completes
// and finds nothing owned.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using UnityStubs;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable
    }

    public enum InitializationFailureReason
    {
        NoProductsAvailable
    }

    public enum PurchaseFailureReason
    {
        ExistingPurchasePending,
        ProductUnavailable,
        UserCancelled,
        PaymentDeclined
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() => instance;
    }

    public class ProductDefinition
    {
        public string id { get; }

        public ProductDefinition(string id)
        {
            this.id = id;
        }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; } = "";
        public string isoCurrencyCode { get; internal set; } = "";
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        public bool availableToPurchase { get; internal set; }
        public string receipt { get; internal set; }

        internal Product(ProductDefinition definition) { this.definition = definition; }
    }

    public class ProductCollection
    {
        readonly List<Product> products;

        internal ProductCollection(List<Product> products) { this.products = products; }

        public Product WithID(string id) => products.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        ConfigurationBuilder() { }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (definitions.All(d => d.id != id)) definitions.Add(new ProductDefinition(id));
            return this;
        }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension { }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IGooglePlayStoreExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) => StoreStandIn.Initialize(listener, builder);
    }

    /// <summary>The store behind UnityPurchasing.</summary>
    public static class StoreStandIn
    {
        sealed class Pending
        {
            public Product product;
            public int frame;
            public bool paid;
        }

        sealed class Store : IStoreController, IExtensionProvider, IGooglePlayStoreExtensions
        {
            public ProductCollection products { get; set; }
            public void InitiatePurchase(Product product) => StoreStandIn.InitiatePurchase(product?.definition.id);
            public T GetExtension<T>() where T : IStoreExtension => this is T t ? t : default;
            public void RestoreTransactions(Action<bool> callback) => StoreStandIn.Restore(callback);
        }

        static IStoreListener listener;
        static Store store;
        static readonly List<Pending> pending = new List<Pending>();
        static readonly List<(int frame, Action<bool> callback)> restores = new List<(int, Action<bool>)>();

        static StoreStandIn() => Engine.AfterUpdate += Tick;

        static void Print(string text) => SdkLog.Print("UnityPurchasing", text);

        internal static void Initialize(IStoreListener storeListener, ConfigurationBuilder builder)
        {
            listener = storeListener;
            var catalog = ReadCatalog();
            var products = new List<Product>();
            foreach (var definition in builder.definitions)
            {
                var product = new Product(definition);
                if (catalog.TryGetValue(definition.id, out var entry))
                {
                    product.availableToPurchase = true;
                    product.metadata.localizedPriceString = (string)entry["price"];
                    product.metadata.localizedPrice = (decimal)entry["priceValue"];
                    product.metadata.isoCurrencyCode = (string)entry["currency"];
                }
                products.Add(product);
            }
            Print("Initialize " + string.Join(", ", products.Select(p => p.definition.id + (p.availableToPurchase ? " " + p.metadata.localizedPriceString : " (not in catalog)"))));
            if (!products.Any(p => p.availableToPurchase))
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            store = new Store { products = new ProductCollection(products) };
            listener.OnInitialized(store, store);
        }

        static Dictionary<string, JsonObject> ReadCatalog()
        {
            var file = Path.Combine(AppContext.BaseDirectory, "catalog.json");
            var result = new Dictionary<string, JsonObject>();
            if (!File.Exists(file))
            {
                Debug.LogError("[UnityPurchasing] no catalog at " + file);
                return result;
            }
            foreach (JsonObject entry in (JsonArray)JsonNode.Parse(File.ReadAllText(file))["products"])
                result[(string)entry["id"]] = entry;
            return result;
        }

        static void InitiatePurchase(string productId)
        {
            Print("InitiatePurchase " + productId);
            var product = store.products.WithID(productId);
            if (product == null || !product.availableToPurchase)
            {
                Fail(product ?? new Product(new ProductDefinition(productId)), PurchaseFailureReason.ProductUnavailable);
                return;
            }
            if (pending.Any(p => p.product == product))
            {
                Fail(product, PurchaseFailureReason.ExistingPurchasePending);
                return;
            }
            pending.Add(new Pending { product = product, frame = Time.frameCount });
        }

        /// <summary>
        /// Tests only: pays the purchase of that product that is waiting for the store's answer, so
        /// the next frame delivers it through ProcessPurchase instead of declining it. False when no
        /// such purchase is waiting.
        /// </summary>
        public static bool PayPending(string productId)
        {
            var p = pending.FirstOrDefault(x => x.product.definition.id == productId);
            if (p == null) return false;
            p.paid = true;
            Print("PayPending " + productId + " (test)");
            return true;
        }

        static void Restore(Action<bool> callback)
        {
            Print("RestoreTransactions");
            restores.Add((Time.frameCount, callback));
        }

        static void Tick(float dt)
        {
            foreach (var p in pending.Where(x => x.frame < Time.frameCount).ToArray())
            {
                pending.Remove(p);
                if (!p.paid)
                {
                    Fail(p.product, PurchaseFailureReason.PaymentDeclined);
                    continue;
                }
                p.product.receipt = Receipt(p.product);
                Print("ProcessPurchase " + p.product.definition.id);
                listener.ProcessPurchase(new PurchaseEventArgs(p.product));
            }
            foreach (var r in restores.Where(x => x.frame < Time.frameCount).ToArray())
            {
                restores.Remove(r);
                Print("RestoreTransactions done: nothing owned");
                r.callback?.Invoke(true);
            }
        }

        static void Fail(Product product, PurchaseFailureReason reason)
        {
            Print($"OnPurchaseFailed {product.definition.id} {reason}");
            listener.OnPurchaseFailed(product, reason);
        }

        /// <summary>Unity IAP's receipt for Google Play: Payload holds the purchase json and its signature.</summary>
        static string Receipt(Product product)
        {
            string token = Guid.NewGuid().ToString("N");
            string orderId = "GPA." + token.Substring(0, 4) + "-" + token.Substring(4, 4) + "-" + token.Substring(8, 4) + "-" + token.Substring(12, 5);
            var purchase = new JsonObject
            {
                ["orderId"] = orderId,
                ["packageName"] = Application.identifier,
                ["productId"] = product.definition.id,
                ["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["purchaseState"] = 0,
                ["purchaseToken"] = token
            }.ToJsonString();
            string signature = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(purchase)));
            string payload = new JsonObject { ["json"] = purchase, ["signature"] = signature }.ToJsonString();
            return new JsonObject { ["Store"] = "GooglePlay", ["TransactionID"] = orderId, ["Payload"] = payload }.ToJsonString();
        }
    }
}
