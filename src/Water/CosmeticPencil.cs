/*
 * CosmeticPencil is the catalog entry for a pencil skin. It has a sprite under
 * Resources/Cosmetics/Pencils and an ink color, and its price is kept through RemoteVars under the
 * "cosmetic_pencil" group. CosmeticPencilItem is one shop row for a pencil. Init draws the icon
 * and ink swatch, picks locked, unlocked or equipped from ownership and use, and starts a
 * countdown for a time-limited unlock. OnClick equips, buys or opens the shop, then fires onClick
 * so the controller refreshes all rows. Update counts down and, when the countdown reaches zero,
 * fires onDurationEnded and re-inits.
 */
using System;
using UnityEngine;

namespace Water
{
    public class CosmeticPencil : CosmeticItem
    {
        public string resourcesName;
        /// <summary>
        /// This color tints the row's ink swatch image.
        /// </summary>
        public Color inkColor;

        public Sprite LoadSprite()
        {
            return Resources.Load<Sprite>("Cosmetics/Pencils/" + this.resourcesName);
        }

        public override void SetupRemoteVars()
        {
            if (this.price == 0)
            {
                return;
            }

            // Paid pencils register their local price under the id with hyphens removed, so
            // "pencil-2" becomes "pencil2".
            Five.RemoteVars.Add<int>("cosmetic_pencil", this.id.Replace("-", string.Empty), this.price);
        }

        public override int GetPrice()
        {
            // Price 0 always means free. Otherwise the remote value is returned.
            if (this.price == 0)
            {
                return 0;
            }

            return Five.RemoteVars.Get<int>("cosmetic_pencil", this.id.Replace("-", string.Empty));
        }
    }

    public class CosmeticPencilItem : MonoBehaviour
    {
        private long lastUpdatedDuration;
        private float duration;

        public string id;

        public TMPro.TextMeshProUGUI textPrice;
        public UnityEngine.UI.Image pencilIcon;
        public UnityEngine.UI.Image inkColor;
        public GameObject panelUnlocked;
        public GameObject panelLocked;
        public GameObject panelEquipped;
        public GameObject imageEquipped;
        public GameObject panelTimer;
        public TMPro.TextMeshProUGUI panelTimerText;

        public AudioClip soundUnlock;

        public UnityEngine.Events.UnityEvent onClick;
        public UnityEngine.Events.UnityEvent onDurationEnded;

        public void Init(string id)
        {
            this.id = id;

            CosmeticPencil pencil = Cosmetics.GetPencil(id);

            // The label shows the local price, while a purchase charges GetPrice.
            this.textPrice.text = pencil.price.ToString();
            this.pencilIcon.sprite = pencil.LoadSprite();
            this.inkColor.color = pencil.inkColor;

            CosmeticController.State state = CosmeticController.State.Locked;

            if (Cosmetics.HasItem(Cosmetics.Type.Pencil, pencil.id))
            {
                // Reference comparison: Equipped only when this exact entry object is the pencil
                // in use.
                if (Cosmetics.GetUsedPencil() == pencil)
                {
                    state = CosmeticController.State.Equipped;
                }
                else
                {
                    state = CosmeticController.State.Unlocked;
                }
            }

            this.ChangeState(state);

            // A positive value is the seconds left on a time-limited unlock.
            this.duration = Cosmetics.GetUnlockLimitedDuration(Cosmetics.Type.Pencil, id);

            if (this.duration > 0)
            {
                // Whole seconds since the epoch of DateTime ticks, used as the countdown's start
                // point.
                this.lastUpdatedDuration = DateTime.UtcNow.Ticks / 10000000;

                this.panelTimer.gameObject.SetActive(true);
            }
        }

        public void ChangeState(CosmeticController.State state)
        {
            this.panelUnlocked.SetActive(state == CosmeticController.State.Unlocked);
            this.panelLocked.SetActive(state == CosmeticController.State.Locked);
            this.panelEquipped.SetActive(state == CosmeticController.State.Equipped);
            // The equipped marker follows the equipped panel's active state.
            this.imageEquipped.SetActive(this.panelEquipped.gameObject.activeSelf);
        }

        public void OnClick()
        {
            CosmeticPencil pencil = Cosmetics.GetPencil(this.id);

            if (Cosmetics.HasItem(Cosmetics.Type.Pencil, pencil.id))
            {
                Cosmetics.UseItem(Cosmetics.Type.Pencil, pencil.id);
            }
            else
            {
                if (AppController.Instance.Coins >= pencil.GetPrice())
                {
                    // Both the check and the deduction use GetPrice. The negated amount removes
                    // coins.
                    AppController.Instance.AddCoins(-pencil.GetPrice(), "cosmetic_pencil");
                    Cosmetics.UnlockItem(Cosmetics.Type.Pencil, pencil.id);
                    Cosmetics.UseItem(Cosmetics.Type.Pencil, pencil.id);

                    Five.AudioManager.Instance.Play(this.soundUnlock);

                    // The tracking payload reports the local price field rather than the charged
                    // amount.
                    Albeza.Tracker.Instance.Log("player.unlockCosmetic",
                        Albeza.Tracker.PayloadBasic(),
                        AppController.PayloadCosmetic(this.id.Replace("-", string.Empty), "pencil", pencil.price));
                }
                else
                {
                    AppController.Instance.OpenShop();
                }
            }

            // This fires after every branch, so all rows refresh even when the shop was opened.
            this.onClick.Invoke();
        }

        private void Update()
        {
            if (this.panelTimer.gameObject.activeSelf == true)
            {
                long now = DateTime.UtcNow.Ticks / 10000000;
                // Remaining seconds are the duration minus the seconds elapsed since Init. A 600 s
                // duration after 45 s elapsed shows 555.
                long si = Convert.ToInt64(this.duration - (now - this.lastUpdatedDuration));

                if (si > 0)
                {
                    this.panelTimerText.text = AppController.SecondsToTimer(si);
                }
                else
                {
                    // The timer is hidden before the event and re-init, so it only reappears if a
                    // new duration is found.
                    this.panelTimer.gameObject.SetActive(false);

                    this.onDurationEnded.Invoke();

                    this.Init(this.id);
                }
            }
        }
    }
}
