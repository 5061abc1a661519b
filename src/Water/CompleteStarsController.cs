/*
 * Shows the star-reward popup. Start zeroes every element's scale and counts the display in
 * SecurePrefs. It then fades the canvas in and pops the stars, title and buttons in one after
 * another with DOTween. The caller registers a callback with SetCallback. Back reports the watched
 * flag to that callback and unloads the CompleteStars scene. WatchVideo counts the press and sets
 * watched only when the rewarded ad's completion callback runs.
 */
using Five;
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace Water
{
    public class CompleteStarsController : SceneSingleton<CompleteStarsController>
    {
        /// <summary>
        /// Receives whether the ad was watched. It may be left null, and Back then skips it.
        /// </summary>
        private Action<bool> callback;
        /// <summary>
        /// Stays false unless the rewarded ad completes, so a plain Back reports false.
        /// </summary>
        private bool watched;

        public CanvasGroup canvasGroup;
        public RectTransform star1;
        public RectTransform star2;
        public RectTransform star3;
        public TMPro.TextMeshProUGUI titleText;
        public UnityEngine.UI.Button buttonWatchVideo;
        public UnityEngine.UI.Button buttonSkip;

        public void SetCallback(Action<bool> callback)
        {
            this.callback = callback;
        }

        private IEnumerator Start()
        {
            this.star1.transform.localScale = Vector3.zero;
            this.star2.transform.localScale = Vector3.zero;
            this.star3.transform.localScale = Vector3.zero;
            this.titleText.transform.localScale = Vector3.zero;
            this.buttonWatchVideo.transform.localScale = Vector3.zero;
            this.buttonSkip.transform.localScale = Vector3.zero;

            SecurePrefs.AddLong("tracker_collect_star_icon", 1L);

            this.canvasGroup.alpha = 0f;

            this.canvasGroup.DOFade(1f, 0.2f);

            // Polls each frame until the 0.2 s fade is about 90% done, so the pop-ins start
            // slightly before the fade fully ends.
            while (this.canvasGroup.alpha < 0.9f)
            {
                yield return null;
            }

            star1.transform.DOScale(1f, 0.33f).SetEase(Ease.OutBack);

            // The short waits stagger the three stars 0.05 s apart. The title and buttons follow
            // at 0.1 s gaps, each scaling over 0.33 s with an overshoot ease.
            yield return Wait.For(0.05f);

            star2.transform.DOScale(1f, 0.33f).SetEase(Ease.OutBack);

            yield return Wait.For(0.05f);

            star3.transform.DOScale(1f, 0.33f).SetEase(Ease.OutBack);

            yield return Wait.For(0.1f);

            titleText.transform.DOScale(1f, 0.33f).SetEase(Ease.OutBack);

            yield return Wait.For(0.1f);

            buttonWatchVideo.transform.DOScale(1f, 0.33f).SetEase(Ease.OutBack);

            yield return Wait.For(0.1f);

            buttonSkip.transform.DOScale(1f, 0.33f).SetEase(Ease.OutBack);
        }

        public void Back()
        {
            if (this.callback != null)
            {
                this.callback(this.watched);
            }

            // The popup unloads its own scene after notifying the caller.
            UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync("CompleteStars");
        }

        public void WatchVideo()
        {
            SecurePrefs.AddLong("tracker_collect_star_push", 1L);

            // Back runs only from the ad's completion callback. If the ad never completes, the
            // popup stays open and watched stays false.
            AppController.Instance.ShowRewardedAd(() =>
            {
                SecurePrefs.AddLong("tracker_collect_star_watch", 1L);

                this.watched = true;
                this.Back();
            }, "complete_star");
        }
    }
}
