/*
 * Drives the UI for the "dont_drop" challenge: the level counter, the timer, the hint button and
 * the result panel with its coin reward. Initialize reads prices and rewards from RemoteVars and
 * hides the result parts. OnCompleted runs ResultCoroutine, which fades to the result panel and
 * pops in its elements. NextLevel pays the reward, saves, and loads either the Challenges scene or
 * the next Game level. The static DontDropFlow.showHintOnRetry is set by ShowHint and cleared on
 * completion or Home.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;

using Five;
using Water.Items;
using Albeza;

namespace Water.Flows.Views {
    public class DontDropFlowView : BaseFlowView {
        /// <summary>
        /// Base reward from RemoteVars; BonusReward raises it, and NextLevelCoroutine pays it.
        /// </summary>
        private int reward;
        private int bonusReward;
        /// <summary>
        /// Set once a hint has been bought or tried, or by MarkHintShown. It blocks further hints
        /// and changes which buttons the result panel shows.
        /// </summary>
        private bool isHintShown;

        [Header("Panel Game")]
        public RectTransform panelGame;
        public TextMeshProUGUI levelText;

        public RectTransform panelTimer;
        public TextMeshProUGUI panelTimerText;
        public TextMeshProUGUI buttonHintPriceText;

        [Header("Panel Result")]
        public RectTransform panelResult;
        public TextMeshProUGUI rewardText;
        public RectTransform panelReward;
        public TextMeshProUGUI bonusRewardText;
        public RectTransform buttonWatchVideo;
        public RectTransform buttonSkip;
        public RectTransform buttonNextLevel;
        public RectTransform[] resultAnimatedTransforms;

        [Header("Tutorial")]
        public RectTransform tutorial;

        public AudioClip soundPop;

        public override void Initialize() {
            // Shows "current/total", e.g. "3/20".
            levelText.text = GameController.Instance.CurrentLevel + "/" + AppController.Instance.GetLevelCount("dont_drop");

            // The tutorial appears only on level 1 while the challenge has not yet been completed.
            tutorial.gameObject.SetActive(GameController.Instance.CurrentLevel == 1 && !AppController.Instance.IsChallengeCompleted("dont_drop"));

            buttonHintPriceText.text = RemoteVars.Get<int>("game", "dont_drop_hint").ToString();

            panelResult.gameObject.SetActive(false);

            reward = RemoteVars.Get<int>("game", "dont_drop_reward");
            bonusReward = RemoteVars.Get<int>("game", "dont_drop_reward_video");

            rewardText.text = reward.ToString();
            bonusRewardText.text = "+" + bonusReward + " COINS?";

            for (int i = 0; i < resultAnimatedTransforms.Length; i++) {
                // Scaled to zero so ResultCoroutine can pop them in one by one.
                resultAnimatedTransforms[i].transform.localScale = Vector3.zero;
            }

            buttonSkip.gameObject.SetActive(false);
        }

        public void UpdateTimer(float time) {
            if (!panelTimer.gameObject.activeSelf) {
                panelTimer.gameObject.SetActive(true);
            }

            // Rounds up, so 2.1 seconds shows "3".
            panelTimerText.text = Mathf.CeilToInt(time).ToString();
        }

        public void HideTimer() {
            panelTimer.gameObject.SetActive(false);
        }

        public void HideTutorial() {
            tutorial.gameObject.SetActive(false);
        }

        public void PlayPopSound() {
            AudioManager.Instance.Play(soundPop);
        }

        public void MarkHintShown() {
            isHintShown = true;
        }

        public override void OnCompleted() {
            DontDropFlow.showHintOnRetry = false;

            StartCoroutine(ResultCoroutine());
        }

        /// <summary>
        /// Input stays disabled from the start until the fade callback runs. If no hint was used,
        /// the video bonus and skip are hidden and only the next-level button shows; if a hint was
        /// used, the next-level button stays hidden and the video button is left as it was.
        /// </summary>
        private IEnumerator ResultCoroutine() {
            Albeza.AlbezaController.Instance.DisableInput();

            yield return Wait.For(1f);

            buttonNextLevel.gameObject.SetActive(false);
            if (!isHintShown) {
                bonusRewardText.gameObject.SetActive(false);
                buttonWatchVideo.gameObject.SetActive(false);
                buttonSkip.gameObject.SetActive(false);
                buttonNextLevel.gameObject.SetActive(true);
            }
            
            var done = false;

            PanelFade.Show(delegate {
                AlbezaController.Instance.EnableInput();

                PanelFade.Hide(null);
                Pipe.ClearWaters();
                LevelController.Instance.gameObject.SetActive(false);
                panelGame.gameObject.SetActive(false);
                panelResult.gameObject.SetActive(true);

                done = true;
            });

            // Waits each frame until the fade callback has swapped in the result panel, so the
            // pop-in animations run on visible objects.
            while (!done) {
                yield return null;
            }

            // Each element scales to 1 over 0.3 s with OutBack, starting 0.1 s after the previous
            // one.
            for (int i = 0; i < resultAnimatedTransforms.Length; i++) {
                resultAnimatedTransforms[i].transform.DOScale(1, 0.3f).SetEase(Ease.OutBack);

                yield return Wait.For(0.1f);
            }

            // Skip appears only when the video offer is showing, 1.5 s after the pop-in, as a
            // choice other than watching.
            if (buttonWatchVideo.gameObject.activeSelf) {
                yield return Wait.For(1.5f);

                buttonSkip.gameObject.SetActive(true);

                buttonSkip.transform.localScale = Vector3.zero;
                buttonSkip.transform.DOScale(1, 0.2f).SetEase(Ease.OutBack);
            }
        }

        /// <summary>
        /// Coins are checked against the RemoteVars price. They are deducted only when the flow's
        /// Hint returns true, but any attempt made with enough coins marks the hint used and sets
        /// showHintOnRetry. Without enough coins the shop opens and nothing else changes.
        /// </summary>
        public void ShowHint() {
            if (isHintShown) {
                var popup = new MNPopup("Hint", "No more hints available.");
                popup.AddAction("Ok", delegate { });
                popup.Show();
            } else {
                var hintCut = RemoteVars.Get<int>("game", "dont_drop_hint");

                if (AppController.Instance.Coins >= hintCut) {
                    if (((DontDropFlow)LevelController.Instance.Flow).Hint()) {
                        AppController.Instance.AddCoins(-hintCut, "dont_drop_hint");
                    } else {
                        var popup = new MNPopup("Hint", "No more hints available.");
                        popup.AddAction("Ok", delegate { });
                        popup.Show();
                    }

                    isHintShown = true;

                    DontDropFlow.showHintOnRetry = true;
                } else {
                    AppController.Instance.OpenShop();
                }
            }
        }

        public void BonusReward() {
            // Only after the ad callback is the bonus added to the shown reward and the next level
            // started, so the larger sum is what gets paid.
            AppController.Instance.ShowRewardedAd(delegate {
                reward += bonusReward;
                rewardText.text = reward.ToString();

                NextLevel();
            }, "dont_drop_bonus_reward");
        }

        public void NextLevel() {
            StartCoroutine(NextLevelCoroutine());
        }

        /// <summary>
        /// Pays and shows the coins, saves progress and waits 1.5 s. If the current dont_drop level
        /// is past the level count, it loads the Challenges scene; otherwise it stores that level
        /// as the game info and reloads the Game scene.
        /// </summary>
        public IEnumerator NextLevelCoroutine() {
            Albeza.AlbezaController.Instance.DisableInput();

            AppController.Instance.AddCoins(reward, "challenge_flippy_glass");
            CurrencyEffectController.Instance.SpawnCoins(reward, panelReward.transform.position, PanelCoins.Instance);

            AlbezaController.Instance.SaveProgress();

            yield return Wait.For(1.5f);
            
            if (AppController.Instance.GetLevelCurrent("dont_drop") > AppController.Instance.GetLevelCount("dont_drop")) {
                PanelFade.Show(delegate {
                    AlbezaController.Instance.EnableInput();

                    Pipe.ClearWaters();

                    SceneManager.UnloadSceneAsync("Game");
                    SceneManager.LoadScene("Challenges", LoadSceneMode.Additive);
                });
            } else {
                GameController.SetGameInfo("dont_drop", AppController.Instance.GetLevelCurrent("dont_drop"));

                Albeza.AlbezaController.Instance.DisableInput();

                PanelFade.Show(delegate {
                    AlbezaController.Instance.EnableInput();

                    Pipe.ClearWaters();

                    SceneManager.UnloadSceneAsync("Game");
                    SceneManager.LoadScene("Game", LoadSceneMode.Additive);
                });
            }
        }

        /// <summary>
        /// Clears the retry hint flag before leaving, so a later session starts without it.
        /// </summary>
        public override void Home() {
            DontDropFlow.showHintOnRetry = false;
            base.Home();
        }
    }
}
