/*
 * Shows GetCurrentValue, which subclasses supply, minus valueToBeAdded, and rewrites the text only
 * when that number changes. For example, 150 coins with 50 pending shows 100.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Water
{
	public class PanelCurrency : MonoBehaviour 
	{
		public TextMeshProUGUI valueText;

		[HideInInspector]
		public long valueToBeAdded;

		[HideInInspector]
		public Image image;

		long lastValue = -1;

		void Start()
		{
			image = GetComponentInChildren<Image>();
			Update();
		}

		void Update () 
		{
			long newValue = GetCurrentValue() - valueToBeAdded;
			if (lastValue != newValue) {
				lastValue = newValue;
				valueText.text = lastValue.ToString();
			}
		}

		protected virtual long GetCurrentValue()
		{
			return 0;
		}
	}
}
