/*
 * Runs the shop screen. It hides the fade overlay, shows the remotely configured video reward, and
 * each frame hides the first bundle once it is bought. It also checks whether the video button has
 * come on screen. The first time the button is seen, or pressed before being seen, an icon counter
 * is bumped once per controller.
 */
using Five;
using Albeza;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Water
{
	public class ShopController : MonoBehaviour 
	{
		bool isButtonWatchVideoVisible;

		public TextMeshProUGUI watchVideoRewardText;

		public Button buttonBundle1;

		public RectTransform buttonWatchVideo;

		void Start()
		{
			PanelFade.Hide();

			watchVideoRewardText.text = "+" + RemoteVars.Get<int>("ads", "rewarded_video");
			
			Update();
		}

		public void Back()
		{
			PanelFade.Show(() => {
				PanelFade.Hide();
				
				SceneManager.UnloadSceneAsync("Shop");
			});
		}

		public void WatchVideo()
		{
			if(!isButtonWatchVideoVisible) {
				isButtonWatchVideoVisible = true;
				SecurePrefs.AddLong("tracker_store_video_icon", 1);
			}
			SecurePrefs.AddLong("tracker_store_video_push", 1);

			Singleton<AppController>.Instance.ShowRewardedAd(() => {
				int reward = RemoteVars.Get<int>("ads", "rewarded_video");
				Singleton<AppController>.Instance.AddCoins(reward, "watch_video");
				// Makes the coin panel subtract the reward from its display, so the new coins do
				// not show at once. Ok then spawns the coin effect for that panel at the pointer.
				PanelCoins.Instance.valueToBeAdded = reward;

				MNPopup popup = new MNPopup("Reward", "You received " + reward + " coins!");
				popup.AddAction("Ok", () => {
						Singleton<CurrencyEffectController>.Instance.SpawnCoins(reward, Input.mousePosition, PanelCoins.Instance);
					});
				popup.Show();

				SecurePrefs.AddLong("tracker_store_video_watch", 1);
				Singleton<AlbezaController>.Instance.SaveProgress();
			}, "Shop");
		}

		void Update()
		{
			if(buttonBundle1.gameObject.activeSelf && Singleton<AppController>.Instance.HasBoughtBundle1) {
				buttonBundle1.gameObject.SetActive(false);
			}

			if(!isButtonWatchVideoVisible) {
				Vector3[] corners = new Vector3[4];
				buttonWatchVideo.GetWorldCorners(corners);
				float maxY = Mathf.Max(new float[]{corners[0].y, corners[1].y, corners[2].y, corners[3].y});
				float minY = Mathf.Min(new float[]{corners[0].y, corners[1].y, corners[2].y, corners[3].y});
				// The button counts as visible when its vertical extent overlaps 0 to
				// Screen.height. Only y is checked.
				if(maxY >= 0 && minY <= Screen.height) {
					isButtonWatchVideoVisible = true;
					SecurePrefs.AddLong("tracker_store_video_icon", 1);
				}
			}
		}
	}
}
