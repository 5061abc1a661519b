/*
 * CosmeticGlass is the catalog entry for a glass skin. It names a glass sprite and three face
 * sprites under Resources and registers or reads its price through RemoteVars. CosmeticGlassItem
 * is one shop row for a glass. Init looks up the entry by id, draws it and picks locked, unlocked
 * or equipped from the owned and used state. Init also starts a countdown when the unlock is
 * time-limited. OnClick equips an owned glass, buys and equips it if coins suffice, or else opens
 * the shop. In every case it then fires onClick so the controller refreshes all rows.
 */
using System;
using UnityEngine;

namespace Water
{
    public class CosmeticGlass : CosmeticItem
    {
        /// <summary>
        /// This is the sprite's name under Resources/Cosmetics/Glasses, given without a file
        /// extension, as Resources.Load expects.
        /// </summary>
        public string resourcesName;
        public Color color;
        public string faceSad;
        public string faceHappy;
        public string faceExcited;

        public Sprite LoadGlassSprite()
        {
            // Resources.Load returns null when no sprite exists at that path.
            return Resources.Load<Sprite>("Cosmetics/Glasses/" + this.resourcesName);
        }

        public Sprite LoadFaceSadSprite()
        {
            return Resources.Load<Sprite>("Cosmetics/Faces/" + this.faceSad);
        }

        public Sprite LoadFaceHappySprite()
        {
            return Resources.Load<Sprite>("Cosmetics/Faces/" + this.faceHappy);
        }

        public Sprite LoadFaceExcitedSprite()
        {
            return Resources.Load<Sprite>("Cosmetics/Faces/" + this.faceExcited);
        }

        /// <summary>
        /// Free glasses (price 0) register nothing. Paid ones register their local price under the
        /// id with hyphens removed, so "glass-3" becomes key "glass3".
        /// </summary>
        public override void SetupRemoteVars()
        {
            if (this.price == 0)
            {
                return;
            }

            Five.RemoteVars.Add<int>("cosmetic_glass", this.id.Replace("-", string.Empty), this.price);
        }

        /// <summary>
        /// A price of 0 always means free. Otherwise the remote value is used, and that value can
        /// differ from the local price field.
        /// </summary>
        public override int GetPrice()
        {
            if (this.price == 0)
            {
                return 0;
            }

            return Five.RemoteVars.Get<int>("cosmetic_glass", this.id.Replace("-", string.Empty));
        }
    }

    public class CosmeticGlassItem : MonoBehaviour
    {
        private long lastUpdatedDuration;
        private float duration;

        public string id;

        public TMPro.TextMeshProUGUI textPrice;
        public UnityEngine.UI.Image glass;
        public UnityEngine.UI.Image faceIcon;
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

            CosmeticGlass glass = Cosmetics.GetGlass(id);

            // The label shows the local price field, while OnClick charges GetPrice.
            this.textPrice.text = glass.price.ToString();
            this.glass.sprite = glass.LoadGlassSprite();
            this.glass.color = glass.color;
            this.faceIcon.sprite = glass.LoadFaceHappySprite();
            // The face sprites may differ in size, so the image is resized to each sprite's own
            // pixel size.
            this.faceIcon.SetNativeSize();

            CosmeticController.State state = CosmeticController.State.Locked;

            if (Cosmetics.HasItem(Cosmetics.Type.Glass, glass.id))
            {
                // This compares references, so the glass is Equipped only when Cosmetics reports
                // this same entry object as the one in use.
                if (Cosmetics.GetUsedGlass() == glass)
                {
                    state = CosmeticController.State.Equipped;
                }
                else
                {
                    state = CosmeticController.State.Unlocked;
                }
            }

            this.ChangeState(state);

            // A positive value is the remaining seconds of a time-limited unlock. Zero or less
            // means no timer.
            this.duration = Cosmetics.GetUnlockLimitedDuration(Cosmetics.Type.Glass, id);

            if (this.duration > 0)
            {
                // Ticks are 100 ns units, so dividing by 10,000,000 gives whole seconds. This
                // value is the start point for the countdown in Update.
                this.lastUpdatedDuration = DateTime.UtcNow.Ticks / 10000000;

                this.panelTimer.gameObject.SetActive(true);
            }
        }

        public void ChangeState(CosmeticController.State state)
        {
            this.panelUnlocked.SetActive(state == CosmeticController.State.Unlocked);
            this.panelLocked.SetActive(state == CosmeticController.State.Locked);
            this.panelEquipped.SetActive(state == CosmeticController.State.Equipped);
            // The equipped marker always follows the equipped panel's own active state.
            this.imageEquipped.SetActive(this.panelEquipped.gameObject.activeSelf);
        }

        public void OnClick()
        {
            CosmeticGlass glass = Cosmetics.GetGlass(this.id);

            if (Cosmetics.HasItem(Cosmetics.Type.Glass, glass.id))
            {
                Cosmetics.UseItem(Cosmetics.Type.Glass, glass.id);
            }
            else
            {
                // Affordability and the charge both use GetPrice, the remote value. AddCoins with
                // a negated amount deducts it.
                if (AppController.Instance.Coins >= glass.GetPrice())
                {
                    AppController.Instance.AddCoins(-glass.GetPrice(), "cosmetic_glass");
                    // The glass is unlocked before it is used, so UseItem sees it as owned.
                    Cosmetics.UnlockItem(Cosmetics.Type.Glass, glass.id);
                    Cosmetics.UseItem(Cosmetics.Type.Glass, glass.id);

                    Five.AudioManager.Instance.Play(this.soundUnlock);

                    Albeza.Tracker.Instance.Log("player.unlockCosmetic",
                        Albeza.Tracker.PayloadBasic(),
                        AppController.PayloadCosmetic(this.id.Replace("-", string.Empty), "glass", glass.price));
                }
                else
                {
                    AppController.Instance.OpenShop();
                }
            }

            // This fires in every branch, including when the shop is opened, so the controller
            // always refreshes.
            this.onClick.Invoke();
        }

        private void Update()
        {
            if (this.panelTimer.gameObject.activeSelf == true)
            {
                long now = DateTime.UtcNow.Ticks / 10000000;
                // Remaining seconds are the duration minus the seconds elapsed since Init. For
                // example, a 3600 s duration with 90 s elapsed leaves 3510.
                long si = Convert.ToInt64(this.duration - (now - this.lastUpdatedDuration));

                if (si > 0)
                {
                    this.panelTimerText.text = AppController.SecondsToTimer(si);
                }
                else
                {
                    // The timer is hidden first, so Update stops counting. The Init call below
                    // shows it again if a duration still remains.
                    this.panelTimer.gameObject.SetActive(false);

                    this.onDurationEnded.Invoke();

                    this.Init(this.id);
                }
            }
        }
    }
}
