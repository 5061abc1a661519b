/*
 * Restore-purchases button that shows a result popup and raises a success or failure event.
 */
using UnityEngine;
using Five;
using UnityEngine.Events;

namespace Albeza.UI
{
    public class ButtonRestore : MonoBehaviour
    {
        public bool forceEnabled;

        public UnityEvent onRestoreSuccess = new UnityEvent();
        public UnityEvent onRestoreFailed = new UnityEvent();

        /// <summary>
        /// Unless forceEnabled is set, the object turns itself off as soon as it is enabled, so it
        /// stays visible only when forced.
        /// </summary>
        void OnEnable()
        {
            if (!forceEnabled)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The popup is shown before the matching UnityEvent is invoked.
        /// </summary>
        public void OnClick()
        {
            IAPManager.Instance.Restore(success =>
            {
                if (success)
                {
                    MNPopup popup = new MNPopup("Restore", "Transactions restored successfully!");
                    popup.AddAction("Ok", delegate { });
                    popup.Show();

                    onRestoreSuccess.Invoke();
                }
                else
                {
                    MNPopup popup = new MNPopup("Restore", "Failed to restore transactions");
                    popup.AddAction("Ok", delegate { });
                    popup.Show();

                    onRestoreFailed.Invoke();
                }
            });
        }
    }
}
