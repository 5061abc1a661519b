/*
 * A remove-ads button that hides itself once the player owns remove-ads and starts that purchase
 * on click. The static UpdateUI tells every enabled button to check ownership again.
 */
using UnityEngine;
using Five;
using UnityEngine.Events;

namespace Albeza.UI
{
    public class ButtonRemoveAds : MonoBehaviour
    {
        public static System.Action onUpdate;

        public UnityEvent onPurchased = new UnityEvent();

        public static void UpdateUI()
        {
            if (onUpdate != null)
            {
                onUpdate();
            }
        }

        /// <summary>
        /// Hides the button at once if remove-ads is already owned. Otherwise it subscribes to
        /// onUpdate so a later UpdateUI can hide it.
        /// </summary>
        void OnEnable()
        {
            if (AlbezaController.IsReady &&
                Singleton<AlbezaController>.Instance.HasRemoveAds)
            {
                gameObject.SetActive(false);
            }
            else
            {
                onUpdate += OnUpdate;
            }
        }

        void OnDisable()
        {
            onUpdate -= OnUpdate;
        }

        void OnUpdate()
        {
            if (Singleton<AlbezaController>.Instance.HasRemoveAds)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Only a Success result fires onPurchased and then UpdateUI; any other result leaves the
        /// button as it is.
        /// </summary>
        public void OnClick()
        {
            //Remove ads purchase
            Singleton<AlbezaController>.Instance.PurchaseRemoveAds(result =>
            {
                if (result == Five.IAPManager.PurchaseResult.Success)
                {
                    onPurchased.Invoke();
                    UpdateUI();
                }
            });
        }
    }
}
