/*
 * Shows the player's coin count through PanelCurrency. Enabled panels register in a static list,
 * so Instance returns the most recently enabled one still active, or null if none is. A click
 * opens the shop.
 */
using System.Collections.Generic;

namespace Water
{
	public class PanelCoins : PanelCurrency
	{
		private static List<PanelCoins> activePanelCoins = new List<PanelCoins>();

		public static PanelCoins Instance {
			get {
				if(activePanelCoins.Count == 0) {
					return null;
				}
				return activePanelCoins[activePanelCoins.Count - 1];
			}
		}

		protected override long GetCurrentValue ()
		{
			return Five.Singleton<AppController>.Instance.Coins;
		}

		private void OnEnable ()
		{
			activePanelCoins.Add (this);
		}

		private void OnDisable ()
		{
			activePanelCoins.Remove (this);
		}

		public void OnClick()
		{
			Five.Singleton<AppController>.Instance.OpenShop ();
		}
	}
}
