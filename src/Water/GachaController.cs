/*
 * Runs a prize wheel with seven segments. Spin locks input and starts a coroutine that rotates the
 * wheel with DOTween, plays tick sounds as it turns and chooses the prize from the random offsets
 * before the animation ends. The hints and coins are awarded only after the tween has stopped,
 * then the buttons for the next step appear in turn. SpinAgain shows a rewarded ad. Its callback
 * either starts a new gacha or, in double-up mode, awards the last prize a second time. The fields
 * coins and hints carry the last prize from the coroutine to that callback.
 */
using DG.Tweening;
using Five;
using Albeza;
using Water.Items;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Water
{
    public class GachaController : MonoBehaviour
    {
        /// <summary>
        /// The random starting angle is kept because the prize index depends on it as well as on
        /// the spin offset.
        /// </summary>
        float startRotation;
        /// <summary>
        /// This flag comes from a remote setting. It decides whether the first follow-up button is
        /// double-up or spin again, and it is cleared once the double-up has been used.
        /// </summary>
        bool isDoubleUp;
        /// <summary>
        /// The last prize amounts, kept so that SpinAgain can award them again in double-up mode.
        /// </summary>
        int coins;
        int hints;

        public RectTransform wheel;

        public Button buttonSpin;
        public Button buttonSpinAgain;
        public Button buttonDoubleUp;
        public Button buttonSkip;

        [Header("Sounds")]
        public AudioClip soundSpin;

        private void Start()
        {
            // The int overload gives a whole angle from 0 to 359.
            startRotation = UnityEngine.Random.Range(0, 360);

            // The wheel is turned by the negative angle, matching the negative rotation used when
            // it spins.
            wheel.rotation = Quaternion.Euler(0f, 0f, -startRotation);
            buttonSpinAgain.gameObject.SetActive(false);
            buttonDoubleUp.gameObject.SetActive(false);
            buttonSkip.gameObject.SetActive(false);

            buttonSpinAgain.transform.localScale = Vector3.zero;
            buttonDoubleUp.transform.localScale = Vector3.zero;
            buttonSkip.transform.localScale = Vector3.zero;

            isDoubleUp = RemoteVars.Get<int>("ads", "double_up") == 1;
        }

        public void Spin()
        {
            // Input stays locked until the prize has been awarded in SpinCoroutine.
            Singleton<AlbezaController>.Instance.DisableInput();
            StartCoroutine(SpinCoroutine());
        }

        public void SpinAgain()
        {
            SecurePrefs.AddLong("tracker_spinwheel_again_push", 1);

            // Everything in this lambda runs only in the ad callback, after the rewarded ad
            // completes.
            Singleton<AppController>.Instance.ShowRewardedAd(() =>
            {
                buttonDoubleUp.gameObject.SetActive(false);

                // Without double-up a new gacha starts; with it, the same hints and coins are
                // granted again.
                if (!isDoubleUp)
                {
                    Singleton<AppController>.Instance.NewGacha();
                }
                else
                {
                    if (hints > 0)
                    {
                        Singleton<AppController>.Instance.AddHints(hints, "spin");
                        Singleton<CurrencyEffectController>.Instance.SpawnHints(hints, wheel.transform.position, PanelHints.Instance, Color.white);
                    }

                    if (coins > 0)
                    {
                        Singleton<AppController>.Instance.AddCoins(coins, "spin");
                        Singleton<CurrencyEffectController>.Instance.SpawnCoins(coins, wheel.transform.position, PanelCoins.Instance, Color.white);
                    }

                    // Clearing the flag makes double-up a one-time bonus, after which spin again
                    // is offered.
                    isDoubleUp = false;
                    buttonSpinAgain.gameObject.SetActive(true);
                    buttonSpinAgain.transform.DOScale(1f, 0.2f).SetEase(Ease.OutBack);
                }

                SecurePrefs.AddLong("tracker_spinwheel_again_watch", 1);
            }, "spin_again");
        }

        IEnumerator SpinCoroutine()
        {
            yield return Wait.For(0.3f);

            // DOComplete finishes any tween still running on the button before it shrinks away.
            buttonSpin.transform.DOComplete();
            buttonSpin.transform.DOScale(0f, 0.2f);

            // tickTime adds up the degrees turned since the last tick sound, and lastRotation
            // holds the angle from the previous frame.
            float tickTime = 0f;
            float lastRotation = wheel.transform.eulerAngles.z;

            int randomRotation = UnityEngine.Random.Range(0, 360);
            // The int Range gives 8 or 9 full turns plus randomRotation, added to the current
            // angle over 5 to 7 seconds. The full turns do not change where the wheel stops.
            wheel.DORotate(new Vector3(0f, 0f, -(UnityEngine.Random.Range(8, 10) * 360 + randomRotation)), UnityEngine.Random.Range(5f, 7f), RotateMode.LocalAxisAdd)
                .SetEase(Ease.InOutQuint)
                .OnUpdate(() =>
                {
                    float rotation = Mathf.Abs(wheel.transform.rotation.eulerAngles.z - lastRotation);
                    lastRotation = wheel.transform.rotation.eulerAngles.z;

                    tickTime += rotation;
                    // One tick plays for every 50 degrees or more of accumulated movement, so
                    // ticks come fast at first and slow down as the ease tails off.
                    if (tickTime >= 50)
                    {
                        Singleton<AudioManager>.Instance.Play(soundSpin, UnityEngine.Random.Range(0.5f, 1f));
                        tickTime = 0f;
                    }
                });

            int bars = 7;
            float angle = 360f / bars;
            // The full turns are multiples of 360, so only startRotation plus randomRotation
            // decides the segment. For example, 100 + 300 = 400, which is 40 after % 360; 40 /
            // 51.43 floors to 0, so the index is 7 - 0 - 1 = 6 and the prize is 25 coins.
            int index = bars - Mathf.FloorToInt((startRotation + randomRotation) % 360f / angle) - 1;

            // Both amounts are reset so that exactly one prize type applies for this spin.
            hints = 0;
            coins = 0;

            switch (index)
            {
                case 0: hints = 1; break;
                case 1: coins = 150; break;
                case 2: coins = 50; break;
                case 3: hints = 3; break;
                case 4: coins = 250; break;
                case 5: coins = 100; break;
                case 6: coins = 25; break;
            }

            // The prize is known before the spin ends, but it is granted only after the wheel has
            // stopped.
            while (DOTween.IsTweening(wheel))
            {
                yield return null;
            }

            if (hints > 0)
            {
                Singleton<AppController>.Instance.AddHints(hints, "spin");
                Singleton<CurrencyEffectController>.Instance.SpawnHints(hints, wheel.transform.position, PanelHints.Instance, Color.white);
            }

            if (coins > 0)
            {
                Singleton<AppController>.Instance.AddCoins(coins, "spin");
                Singleton<CurrencyEffectController>.Instance.SpawnCoins(coins, wheel.transform.position, PanelCoins.Instance, Color.white);
            }

            // Progress is saved before input comes back, so the prize is stored first.
            Singleton<AlbezaController>.Instance.SaveProgress();
            Singleton<AlbezaController>.Instance.EnableInput();

            yield return Wait.For(1.5f);

            // One of the two follow-up buttons appears, chosen by double-up mode.
            if (!isDoubleUp)
            {
                buttonSpinAgain.gameObject.SetActive(true);
                buttonSpinAgain.transform.DOScale(1f, 0.2f).SetEase(Ease.OutBack);
            }
            else
            {
                buttonDoubleUp.gameObject.SetActive(true);
                buttonDoubleUp.transform.DOScale(1f, 0.2f).SetEase(Ease.OutBack);
            }

            // Skip appears one second after the follow-up button.
            yield return Wait.For(1f);

            buttonSkip.gameObject.SetActive(true);
            buttonSkip.transform.DOScale(1f, 0.2f).SetEase(Ease.OutBack);
        }

        public void Skip()
        {
            // Skip closes the gacha by unloading its additive scene.
            SceneManager.UnloadSceneAsync("Gacha");
        }
    }
}
