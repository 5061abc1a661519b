/*
 * Plays the reward capsule screen. Start hides the buttons, lifts the box by half its height,
 * fades the canvas in and then drops the box with a bounce. GetGacha picks one of seven rewards
 * and runs a coroutine. The coroutine shakes the box, jiggles the balls, rolls out a capsule, pays
 * the reward and then reveals Roll Again or Double Up, followed by Skip. The reward, the
 * isDoubleUp flag and the sequence field are shared between the coroutine and the button handlers.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using Five;
using Albeza;

namespace Water
{
    public class GachaBallController : Five.SceneSingleton<GachaBallController>
    {
        /// <summary>
        /// Holds the latest main tween, so GetGachaCoroutine can finish Start's intro before it
        /// builds the shake.
        /// </summary>
        Sequence sequence;
        /// <summary>
        /// Kept so that a new GetGacha call can stop a run that is still in progress.
        /// </summary>
        Coroutine gachaCoroutine;

        /// <summary>
        /// Each table entry sets only coins or hints. Payout checks both fields.
        /// </summary>
        struct Reward
        {
            public int coins;
            public int hints;
        }

        Reward reward;
        /// <summary>
        /// Read at Start. After one doubled payout, RollAgain clears it, so the next ad leads to a
        /// new ball.
        /// </summary>
        bool isDoubleUp;

        public CanvasGroup canvasGroup;
        public Button buttonGet;
        public Button buttonRollAgain;
        public Button buttonDoubleUp;
        public Button buttonSkip;

        public RectTransform gachaBox;
        public RectTransform[] gachaBalls;
        public RectTransform gachaBallStartPos;
        public RectTransform gachaBallEndPos;
        public RectTransform rewardedGachaBall;
        public Image rewardedGachaBallImage;
        public Sprite[] gachaBallSprites;

        public RectTransform ballParent;

		IEnumerator Start()
		{
            // pos is the resting place. The box starts half its height higher and is tweened back
            // to pos.
            Vector2 pos = gachaBox.anchoredPosition;
            gachaBox.anchoredPosition = new Vector2(gachaBox.anchoredPosition.x, gachaBox.anchoredPosition.y + gachaBox.rect.size.y / 2f);

            buttonGet.transform.localScale = Vector3.zero;
            gachaBox.transform.localScale = Vector3.zero;

            buttonRollAgain.gameObject.SetActive(false);
            buttonDoubleUp.gameObject.SetActive(false);
            buttonSkip.gameObject.SetActive(false);

            buttonRollAgain.transform.localScale = Vector3.zero;
            buttonDoubleUp.transform.localScale = Vector3.zero;
            buttonSkip.transform.localScale = Vector3.zero;

            // Only a remote value of exactly 1 turns on Double Up. Any other value leads to Roll
            // Again.
            isDoubleUp = Five.RemoteVars.Get<int>("ads", "double_up") == 1;

            canvasGroup.alpha = 0;
            canvasGroup.DOFade(1, 0.2f);

            // The drop waits until the canvas is mostly visible, so it is not played while faded
            // out.
            while(canvasGroup.alpha < 0.9f)
            {
                yield return null;
            }

            sequence = DOTween.Sequence();

            // A zero-length scale snaps the box to full size at the start of the sequence, so it
            // is visible as it drops.
            sequence.Insert(0, gachaBox.transform.DOScale(1, 0));
            sequence.Insert(0, gachaBox.DOAnchorPos(pos, 0.5f).SetEase(Ease.OutBounce, 1f));
            sequence.Insert(0.25f, buttonGet.transform.DOScale(1, 0.33f).SetEase(Ease.OutBack));
		}

        public void GetGacha()
        {
            if(gachaCoroutine != null)
            {
                StopCoroutine(gachaCoroutine);
            }

            Reward[] rewards = new Reward[]
            {
                new Reward { coins = 25 },
                new Reward { coins = 50 },
                new Reward { coins = 100 },
                new Reward { coins = 150 },
                new Reward { coins = 250 },
                new Reward { hints = 1 },
                new Reward { hints = 3 },
            };

            // The integer Random.Range excludes its upper bound, so the index runs from 0 to 6 and
            // each reward has a 1 in 7 chance.
            reward = rewards[Random.Range(0, rewards.Length)];

            gachaCoroutine = StartCoroutine(GetGachaCoroutine());
        }

        IEnumerator GetGachaCoroutine()
        {
            AlbezaController.Instance.DisableInput();

            // Completing the intro puts the box at its resting position and scale before the shake
            // starts.
            if(sequence != null)
            {
                sequence.Complete();
            }

            for (int i = 0; i < gachaBalls.Length; i++)
            {
                RectTransform gachaBall = gachaBalls[i];

                gachaBall.SetParent(ballParent);
            }

            // Any running scale tweens, such as the pop-ins, are stopped first so they don't pull
            // against the shrink.
            buttonGet.transform.DOKill();
            buttonRollAgain.transform.DOKill();
            buttonSkip.transform.DOKill();

            buttonGet.transform.DOScale(0, 0.33f).SetEase(Ease.InBack);
            buttonRollAgain.transform.DOScale(0, 0.33f).SetEase(Ease.InBack);
            buttonSkip.transform.DOScale(0, 0.33f).SetEase(Ease.InBack);

            sequence = DOTween.Sequence();

            // There are four swings each way of 5 to 10 degrees, each lasting 0.05 to 0.075 s, and
            // then a 0.05 s return to zero, so the shake takes 0.45 to 0.65 s in total.
            for(int i = 0; i < 4; i++)
            {
                float angleAmount = Random.Range(5f, 10f);
                float duration = Random.Range(0.05f, 0.075f);
                sequence.Append(gachaBox.DORotate(new Vector3(0, 0, angleAmount), duration));
                sequence.Append(gachaBox.DORotate(new Vector3(0, 0, -angleAmount), duration));
            }

            sequence.Append(gachaBox.DORotate(Vector3.zero, 0.05f));

            // Example: a ball 100 units tall gives posOffset 25 and minOffset 12.5. Punches then
            // reach up to ±12.5 in x and up to 100 in y, and rotations reach up to ±50 degrees.
            float posOffset = gachaBalls[0].rect.size.y / 4f;
            float minOffset = posOffset / 2f;
            float delay = 0.15f;

            Vector2[] oldPos = new Vector2[gachaBalls.Length];
            for(int i = 0; i < gachaBalls.Length; i++)
            {
                oldPos[i] = gachaBalls[i].anchoredPosition;
            }

            Sequence sequence2 = DOTween.Sequence();

            // Rounds 0 to 4 start at i × 0.15 s. Round 5 starts at 0.75 s and eases each ball's y
            // back to its saved value over 0.1 s, so sequence2 ends at 0.85 s. It runs alongside
            // the shake.
            int maxI = 5;
            for (int i = 0; i < maxI + 1; i++)
            {
                for (int j = 0; j < gachaBalls.Length; j++)
                {
                    RectTransform gachaBall = gachaBalls[j];

                    float dirXRandom = Random.Range(-1f, 1f);
                    float dirYRandom = Random.Range(0f, 1f);

                    float strX = Random.Range(minOffset, posOffset);
                    float strY = Random.Range(minOffset, posOffset);

                    if(i < maxI)
                    {
                        sequence2.Insert(i * delay, gachaBall.DOPunchAnchorPos(new Vector2(dirXRandom * strX / 2f, dirYRandom * strY * 4f), 0.2f));
                        sequence2.Insert(i * delay, gachaBall.DORotate(new Vector3(0, 0, dirXRandom * strX * 2), 0.2f));
                    }
                    else
                    {
                        sequence2.Insert(i * delay, gachaBall.DOAnchorPosY(oldPos[j].y, 0.1f).SetEase(Ease.Linear));
                    }
                }
            }

            bool isComplete = false;
            // The callback sets a flag that the loop below polls once per frame.
            sequence2.OnComplete(() => { isComplete = true; });

            while(!isComplete)
            {
                yield return null;
            }

            yield return Wait.For(0.25f);

            rewardedGachaBall.anchoredPosition = gachaBallStartPos.anchoredPosition;

            rewardedGachaBallImage.gameObject.SetActive(true);

            // The capsule sprite is chosen separately from the reward.
            int randomFrame = Random.Range(0, gachaBallSprites.Length);

            rewardedGachaBallImage.sprite = gachaBallSprites[randomFrame];

            isComplete = false;
            rewardedGachaBall.DOAnchorPos(gachaBallEndPos.anchoredPosition, 0.75f).SetEase(Ease.OutBounce, 0f).OnComplete(() => { isComplete = true; });

            while(!isComplete)
            {
                yield return null;
            }

            yield return Wait.For(0.5f);

            // The image is hidden before payout, but its position is still the spawn point for the
            // coin and hint effects.
            rewardedGachaBallImage.gameObject.SetActive(false);

            if(reward.coins > 0)
            {
                Singleton<AppController>.Instance.AddCoins(reward.coins, "spin");
                Singleton<CurrencyEffectController>.Instance.SpawnCoins(reward.coins, rewardedGachaBallImage.transform.position, PanelCoins.Instance, Color.white);
            }

            if(reward.hints > 0)
            {
                Singleton<AppController>.Instance.AddHints(reward.hints, "spin");
                Singleton<CurrencyEffectController>.Instance.SpawnHints(reward.hints, rewardedGachaBallImage.transform.position, PanelHints.Instance, Color.white);
            }

            // Input returns here. The bonus button appears 1.5 s later, and Skip appears 1 s after
            // that.
            AlbezaController.Instance.EnableInput();

            yield return Wait.For(1.5f);

            if(!isDoubleUp)
            {
                buttonRollAgain.gameObject.SetActive(true);
                buttonRollAgain.transform.DOScale(1, 0.2f).SetEase(Ease.OutBack);
            }
            else
            {
                buttonDoubleUp.gameObject.SetActive(true);
                buttonDoubleUp.transform.DOScale(1, 0.2f).SetEase(Ease.OutBack);
            }

            yield return Wait.For(1f);

            buttonSkip.gameObject.SetActive(true);
            buttonSkip.transform.DOScale(1, 0.2f).SetEase(Ease.OutBack);
        }

        public void RollAgain()
        {
            // The press counter rises before the ad. The watch counter rises only inside the
            // callback, so the two differ by every press whose callback did not run.
            Five.SecurePrefs.AddLong("tracker_gacha_again_push", 1);

            Singleton<AppController>.Instance.ShowRewardedAd(() =>
            {
                buttonDoubleUp.gameObject.SetActive(false);

                if (!isDoubleUp)
                {
                    Singleton<AppController>.Instance.NewGachaBall();
                }
                else
                {
                    // Pays the same stored reward a second time, so the total becomes twice the
                    // roll.
                    if (reward.coins > 0)
                    {
                        Singleton<AppController>.Instance.AddCoins(reward.coins, "spin");
                        Singleton<CurrencyEffectController>.Instance.SpawnCoins(reward.coins, rewardedGachaBallImage.transform.position, PanelCoins.Instance, Color.white);
                    }

                    if (reward.hints > 0)
                    {
                        Singleton<AppController>.Instance.AddHints(reward.hints, "spin");
                        Singleton<CurrencyEffectController>.Instance.SpawnHints(reward.hints, rewardedGachaBallImage.transform.position, PanelHints.Instance, Color.white);
                    }

                    // Clearing the flag sends the next RollAgain callback to NewGachaBall.
                    isDoubleUp = false;

                    buttonRollAgain.gameObject.SetActive(true);
                    buttonRollAgain.transform.DOScale(1, 0.2f).SetEase(Ease.OutBack);
                }

                Five.SecurePrefs.AddLong("tracker_gacha_again_watch", 1);
            }, "spin_again_gacha_ball");
        }

        public void Skip()
        {
            AlbezaController.Instance.DisableInput();
            // Input stays off during the 0.2 s fade and is turned back on just before "GachaBall"
            // is unloaded.
            canvasGroup.DOFade(0, 0.2f).OnComplete(() =>
            {
                AlbezaController.Instance.EnableInput();
                SceneManager.UnloadSceneAsync("GachaBall");
            });
        }
    }
}
