/*
 * A shop entry for one in-app product. It shows the product's price and, if a value label is set,
 * an amount read from remote settings; clicking starts the purchase.
 */
using Five;
using UnityEngine;
using TMPro;

namespace Water
{
    public class IAPItem : MonoBehaviour
    {
        public string id;
        public TextMeshProUGUI priceText;
        public TextMeshProUGUI valueText;

        private void Start()
        {
            priceText.text = IAPManager.Instance.GetProductCompletePrice(id);

            if (valueText != null)
            {
                // The remote key is the product id with the "<app identifier>." prefix removed.
                // For example, with an identifier of a.b, the id a.b.pack1 is looked up as pack1.
                valueText.text = RemoteVars.Get<int>("iap", id.Replace(string.Format("{0}.", Application.identifier), string.Empty)).ToString();
            }
        }

        public void OnClick()
        {
            // The purchase starts with a null second argument.
            IAPManager.Instance.Purchase(id, null);
        }
    }
}
