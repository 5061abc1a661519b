/*
 * Shows the player's hint count through PanelCurrency. Enabled panels register in a static list,
 * and Instance returns the most recently enabled one still active, or null if there is none.
 */
using System.Collections.Generic;

namespace Water
{
	public class PanelHints : PanelCurrency
	{
		private static List<PanelHints> activePanelHints = new List<PanelHints>();

		public static PanelHints Instance {
			get {
				if(activePanelHints.Count == 0) {
					return null;
				}
				return activePanelHints[activePanelHints.Count - 1];
			}
		}

		protected override long GetCurrentValue ()
		{
			return Five.Singleton<AppController>.Instance.Hints;
		}

		private void OnEnable ()
		{
			activePanelHints.Add (this);
		}

		private void OnDisable ()
		{
			activePanelHints.Remove (this);
		}
	}
}
