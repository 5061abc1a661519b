/*
 * CosmeticWater is the catalog entry for a water color, with its price kept through RemoteVars
 * under the "cosmetic_water" group. CosmeticWaterItem is one shop row for a water. Init paints the
 * swatch, picks locked, unlocked or equipped from ownership and use, and starts a countdown when
 * the unlock is time-limited. OnClick equips an owned water, buys and equips it when coins
 * suffice, or else opens the shop, then fires onClick for a full refresh. Update ticks the
 * countdown and, at zero, fires onDurationEnded and re-inits the row.
 */
using System;
using UnityEngine;

namespace Water
{
    public class CosmeticWater : CosmeticItem
    {
        /// <summary>
        /// This is the only visual data for a water: the row paints its swatch with it.
        /// </summary>
        public Color color;

        public override void SetupRemoteVars()
        {
            if (this.price == 0)
            {
                return;
            }

            // A price of 0 skips registration. Paid waters use the id without hyphens as the key,
            // so "water-5" becomes "water5".
            Five.RemoteVars.Add<int>("cosmetic_water", this.id.Replace("-", string.Empty), this.price);
        }

        public override int GetPrice()
        {
            // Free stays free. Paid waters return the remote value, which may differ from the
            // local price.
            if (this.price == 0)
            {
                return 0;
            }

            return Five.RemoteVars.Get<int>("cosmetic_water", this.id.Replace("-", string.Empty));
        }
    }

    public class CosmeticWaterItem : MonoBehaviour
    {
        private long lastUpdatedDuration;
        private float duration;

        public string id;

        public TMPro.TextMeshProUGUI textPrice;
        public UnityEngine.UI.Image waterColor;
        public GameObject panelUnlocked;
        public GameObject panelLocked;
        public GameObject panelEquipped;
        public GameObject panelTimer;
        public TMPro.TextMeshProUGUI panelTimerText;

        public AudioClip soundUnlock;

        public UnityEngine.Events.UnityEvent onClick;
        public UnityEngine.Events.UnityEvent onDurationEnded;

        public void Init(string id)
        {
            this.id = id;

            CosmeticWater water = Cosmetics.GetWater(id);

            // The label shows the local price, while OnClick charges GetPrice.
            this.textPrice.text = water.price.ToString();
            this.waterColor.color = water.color;

            CosmeticController.State state = CosmeticController.State.Locked;

            if (Cosmetics.HasItem(Cosmetics.Type.Water, water.id))
            {
                // Reference comparison: Equipped only when this exact entry is the water in use.
                if (Cosmetics.GetUsedWater() == water)
                {
                    state = CosmeticController.State.Equipped;
                }
                else
                {
                    state = CosmeticController.State.Unlocked;
                }
            }

            this.ChangeState(state);

            // A positive value means a time-limited unlock with this many seconds left.
            this.duration = Cosmetics.GetUnlockLimitedDuration(Cosmetics.Type.Water, id);

            if (this.duration > 0)
            {
                // Dividing 100 ns ticks by 10,000,000 gives seconds, the countdown's start point.
                this.lastUpdatedDuration = DateTime.UtcNow.Ticks / 10000000;

                this.panelTimer.gameObject.SetActive(true);
            }
        }

        public void ChangeState(CosmeticController.State state)
        {
            this.panelUnlocked.SetActive(state == CosmeticController.State.Unlocked);
            this.panelLocked.SetActive(state == CosmeticController.State.Locked);
            // Water rows have no separate equipped marker, only the three panels.
            this.panelEquipped.SetActive(state == CosmeticController.State.Equipped);
        }

        public void OnClick()
        {
            CosmeticWater water = Cosmetics.GetWater(this.id);

            if (Cosmetics.HasItem(Cosmetics.Type.Water, water.id))
            {
                Cosmetics.UseItem(Cosmetics.Type.Water, water.id);
            }
            else
            {
                if (AppController.Instance.Coins >= water.GetPrice())
                {
                    // Affordability and the charge both use GetPrice. The negated amount deducts
                    // coins.
                    AppController.Instance.AddCoins(-water.GetPrice(), "cosmetic_water");
                    Cosmetics.UnlockItem(Cosmetics.Type.Water, water.id);
                    Cosmetics.UseItem(Cosmetics.Type.Water, water.id);

                    Five.AudioManager.Instance.Play(this.soundUnlock);

                    // The tracking payload carries the local price field.
                    Albeza.Tracker.Instance.Log("player.unlockCosmetic",
                        Albeza.Tracker.PayloadBasic(),
                        AppController.PayloadCosmetic(this.id.Replace("-", string.Empty), "water", water.price));
                }
                else
                {
                    AppController.Instance.OpenShop();
                }
            }

            // This fires in every branch so the controller re-inits all rows.
            this.onClick.Invoke();
        }

        private void Update()
        {
            if (this.panelTimer.gameObject.activeSelf == true)
            {
                long now = DateTime.UtcNow.Ticks / 10000000;
                // Remaining seconds are the duration minus the seconds elapsed since Init. For
                // example, 120 s with 20 s elapsed shows 100.
                long si = Convert.ToInt64(this.duration - (now - this.lastUpdatedDuration));

                if (si > 0)
                {
                    this.panelTimerText.text = AppController.SecondsToTimer(si);
                }
                else
                {
                    // Hiding the timer first stops further ticks. The Init call below restarts it
                    // only if a duration remains.
                    this.panelTimer.gameObject.SetActive(false);

                    this.onDurationEnded.Invoke();

                    this.Init(this.id);
                }
            }
        }
    }
}
