/*
 * Keeps one on/off flag and writes ON or OFF into its label. Toggle flips the flag with a short
 * scale punch, and SetState can set it without the punch.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Water
{
    /// <summary>
    /// An ON/OFF switch of the consent settings.
    /// </summary>
    public class ToggleSetting : MonoBehaviour
    {
        public TextMeshProUGUI stateText;

        private bool isOn;

        public bool IsOn
        {
            get { return isOn; }
        }

        public void SetState(bool on, bool animate)
        {
            isOn = on;
            stateText.text = on ? "ON" : "OFF";
            if (animate)
            {
                transform.DOPunchScale(Vector3.one * 0.1f, 0.2f);
            }
        }

        public void Toggle()
        {
            SetState(!isOn, true);
        }
    }
}
