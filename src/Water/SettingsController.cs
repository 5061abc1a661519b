/*
 * Runs the settings screen, which is a scene of its own. On start it hides the fade overlay,
 * labels the music and effects toggles, shows the privacy button only where GDPR applies, and
 * hides the save/load panel. Back fades to cover the screen, then starts the fade-out and unloads
 * the scene together. Each toggle flips its setting on the controller and re-reads both labels
 * from it.
 */
using System.Collections;
using Five;
using Albeza;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Water
{
	public class SettingsController : MonoBehaviour 
	{
		public TextMeshProUGUI musicText;
		public TextMeshProUGUI sfxText;

		public RectTransform panelSaveLoad;

		public Button buttonPrivacy;

		void Start()
		{
			PanelFade.Hide();
			
			UpdateSoundUI();

			buttonPrivacy.gameObject.SetActive (Singleton<AlbezaController>.Instance.IsGDPRApplicable == true);

			panelSaveLoad.gameObject.SetActive (false);
		}
		
		public void Back()
		{
			PanelFade.Show(() => {
				PanelFade.Hide();
				
				SceneManager.UnloadSceneAsync("Settings");
			});
		}

		private void UpdateSoundUI()
		{
			musicText.text = "MUSIC : " + (Singleton<Albeza.AlbezaController>.Instance.IsMuted ? "OFF" : "ON");
			sfxText.text = "SFX : " + (Singleton<Albeza.AlbezaController>.Instance.IsSFXMuted ? "OFF" : "ON");
		}

		public void ToggleMusic()
		{
			Singleton<AlbezaController>.Instance.ToggleMuteMusic ();
			UpdateSoundUI ();
		}

		public void ToggleSFX()
		{
			Singleton<AlbezaController>.Instance.ToggleMuteSFX ();
			UpdateSoundUI ();
		}

		public void ShowGDPR()
		{
			StartCoroutine (ShowGDPRCoroutine ());
		}

		IEnumerator ShowGDPRCoroutine()
		{
			// Loads the GDPR scene on top, then polls each frame until its controller singleton
			// exists, because an additive load's objects are not there when LoadScene returns.
			SceneManager.LoadScene ("GDPR", LoadSceneMode.Additive);
			while (SceneSingleton<GDPRController>.Instance == null) {
				yield return null;
			}

			SceneSingleton<GDPRController>.Instance.ShowSettings ();
		}

		public void RateUs ()
		{
			Singleton<AppController>.Instance.ShowRateUs (null);
		}

		public void SaveProgress()
		{
			Singleton<AppController>.Instance.SaveToCloud ();
		}

		public void LoadProgress()
		{
			// Progress is loaded only after the player confirms. Cancel does nothing.
			MNPopup popup = new MNPopup ("Load", "Are you sure you want to load the last saved progress?");
			popup.AddAction ("Load", () => {
				Singleton<AppController>.Instance.LoadFromCloud ();
			});
			popup.AddAction ("Cancel", () => {
			});
			popup.Show ();
		}

		public void LikeUs()
		{
			Application.OpenURL ("https://play.google.com/store/apps/details?id=com.example.waterline");
		}

		public void FollowUs()
		{
			Application.OpenURL ("https://play.google.com/store/apps/details?id=com.example.waterline");
		}
	}
}
