/*
 * Wraps Unity IAP's store listener. Purchase stores a callback per product id. Every outcome,
 * whether from the store or an early refusal, goes through Finish, which removes that callback,
 * raises the success or failure event and then calls it once. Purchases, restore and prices depend
 * on OnInitialized having stored the controller and extensions. Before that, purchases fail at
 * once, restore reports false and prices come back empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Five
{
    /// <summary>
    /// The store listener: purchases, restore and prices. A delivered purchase must pass every
    /// customReceiptValidation; then onReceiptValidated(id) is raised and the purchase's callback
    /// gets Success. A declined or refused purchase raises onPurchaseFailed(cancelled) and the
    /// callback gets Failed or Cancelled.
    /// </summary>
    public class IAPManager : Singleton<IAPManager>, IStoreListener
    {
        public enum PurchaseResult
        {
            Success,
            Failed,
            Cancelled
        }

        public Func<PurchaseEventArgs, bool> customReceiptValidation;
        public Action<string> onReceiptValidated;
        public Action<bool> onPurchaseFailed;

        private IStoreController controller;
        private IExtensionProvider extensions;
        /// <summary>
        /// Keyed by product id, so a second purchase of the same product before the first finishes
        /// replaces the earlier callback, which is then never called.
        /// </summary>
        private readonly Dictionary<string, Action<PurchaseResult>> callbacks = new Dictionary<string, Action<PurchaseResult>>();

        public void Purchase(string id, Action<PurchaseResult> callback)
        {
            Product product = controller != null ? controller.products.WithID(id) : null;
            if (product == null || !product.availableToPurchase)
            {
                Debug.LogError("IAP: " + id + " cannot be bought now");
                // The callback is stored only so Finish can find it: the caller hears Failed
                // synchronously, before Purchase returns, and onPurchaseFailed gets false.
                callbacks[id] = callback;
                Finish(id, false);
                return;
            }

            callbacks[id] = callback;
            controller.InitiatePurchase(product);
        }

        public void Restore(Action<bool> callback)
        {
            if (extensions == null)
            {
                if (callback != null)
                {
                    callback(false);
                }
                return;
            }

            // Restore goes through the Google Play extension, and the callback gets the store's
            // success flag.
            extensions.GetExtension<IGooglePlayStoreExtensions>().RestoreTransactions(success =>
            {
                if (callback != null)
                {
                    callback(success);
                }
            });
        }

        /// <summary>The store's localized price, e.g. "$0.99"; empty while the store is not ready.</summary>
        public string GetProductCompletePrice(string id)
        {
            Product product = controller != null ? controller.products.WithID(id) : null;
            return product != null ? product.metadata.localizedPriceString : string.Empty;
        }

        private void Finish(string id, bool success, bool cancelled = false)
        {
            Action<PurchaseResult> callback;
            // A missing entry leaves callback null, so a result for an id with no pending purchase
            // still raises the events but calls nothing.
            callbacks.TryGetValue(id, out callback);
            callbacks.Remove(id);

            if (success)
            {
                if (onReceiptValidated != null)
                {
                    onReceiptValidated(id);
                }
            }
            else if (onPurchaseFailed != null)
            {
                onPurchaseFailed(cancelled);
            }

            if (callback != null)
            {
                // Success wins over cancelled, and cancelled only matters on failure: (false,
                // true) gives Cancelled, and (false, false) gives Failed.
                callback(success ? PurchaseResult.Success : cancelled ? PurchaseResult.Cancelled : PurchaseResult.Failed);
            }
        }

        #region IStoreListener

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            this.controller = controller;
            this.extensions = extensions;
            Debug.Log("IAP: store ready");
        }

        /// <summary>
        /// The controller stays null after this, so later purchases fail immediately.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.LogError("IAP: store failed to initialize: " + error);
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            string id = e.purchasedProduct.definition.id;
            bool valid = true;
            if (customReceiptValidation != null)
            {
                // Each validator runs on its own, so one that throws is logged and counted as
                // false without skipping the rest; with results true, false and true, valid ends
                // false and the purchase finishes as Failed.
                foreach (Func<PurchaseEventArgs, bool> validate in customReceiptValidation.GetInvocationList())
                {
                    try
                    {
                        valid &= validate(e);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError("IAP: receipt validation failed for " + id + ": " + ex.Message);
                        valid = false;
                    }
                }
            }

            Finish(id, valid);
            // Complete is returned whether or not validation passed.
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            Debug.Log("IAP: purchase of " + product.definition.id + " failed: " + failureReason);
            // Only UserCancelled counts as cancelled; every other reason reports Failed.
            Finish(product.definition.id, false, failureReason == PurchaseFailureReason.UserCancelled);
        }

        #endregion
    }
}
