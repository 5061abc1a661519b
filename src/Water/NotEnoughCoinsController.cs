/*
 * Runs a popup, in its own scene, for when the player lacks coins. On start it fades the canvas
 * in, then scales the title and the two buttons up one after another. When ShowRewardedAd calls
 * back, the stored callback runs if one is set, and the popup scene is unloaded. The shop button
 * only opens the shop and leaves the popup loaded.
 */
using System;
using System.Collections;
using DG.Tweening;
using Five;
using Albeza;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Water
{
	public class NotEnoughCoinsController : SceneSingleton<NotEnoughCoinsController> 
	{
		private Action callback;

		public CanvasGroup canvasGroup;
		public TextMeshProUGUI titleText;

		public Button buttonWatchVideo;
		public Button buttonShop;

		public void SetCallback(Action callback)
		{
			this.callback = callback;
		}

		IEnumerator Start()
		{
			titleText.transform.localScale = Vector3.zero;
			buttonWatchVideo.transform.localScale = Vector3.zero;
			buttonShop.transform.localScale = Vector3.zero;

			canvasGroup.alpha = 0f;
			canvasGroup.DOFade(1f, 0.2f);
			// Polls alpha instead of waiting for the tween to end, so the scale-ins begin once the
			// fade reaches 90%.
			while (canvasGroup.alpha < 0.9f) {
				yield return null;
			}

			titleText.transform.DOScale(1f, 0.33f).SetEase(Ease.OutBack);
			yield return Wait.For(0.1f);

			buttonWatchVideo.transform.DOScale(1f, 0.33f).SetEase(Ease.OutBack);
			yield return Wait.For(0.1f);

			buttonShop.transform.DOScale(1f, 0.33f).SetEase(Ease.OutBack);
		}

		public void Back()
		{
			SceneManager.UnloadSceneAsync("NotEnoughCoins");
		}

		public void WatchVideo()
		{
			Singleton<AppController>.Instance.ShowRewardedAd(() => {
				if(callback != null) {
					callback();
				}
				Back();
			}, "not_enough_coins");
		}

		public void GotoShop()
		{
			Singleton<AppController>.Instance.OpenShop();
		}
	}
}
