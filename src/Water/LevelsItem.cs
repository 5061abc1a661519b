/*
 * One level tile in the level grid: LevelsController.AddLevel fills its level, preview, stars and
 * lock state and assigns onClick, and OnClick either reports the level or shows a locked popup.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Water
{
    public class LevelsItem : MonoBehaviour
    {
        public Action<long> onClick;
        public RawImage previewImage;
        public long level;
        public Image[] starImages;
        public Image checkImage;
        public TextMeshProUGUI levelText;
        public RectTransform panelLocked;

        [Header("Sprites")]
        public Sprite starActive;
        public Sprite starInactive;

        public void SetUnlocked(bool unlocked)
        {
            panelLocked.gameObject.SetActive(!unlocked);
        }

        /// <summary>
        /// Marks the first stars images active and the rest inactive, so with 3 images and stars =
        /// 2, two are active. The check shows for any nonzero count, and the label is refreshed
        /// from level, so level must be set first.
        /// </summary>
        public void SetStar(int stars)
        {
            for (var i = 0; i < starImages.Length; i++)
            {
                if (i < stars)
                {
                    starImages[i].sprite = starActive;
                }
                else
                {
                    starImages[i].sprite = starInactive;
                }
            }
            checkImage.gameObject.SetActive(stars > 0);

            levelText.text = level.ToString();
        }

        private void OnDestroy()
        {
            // A preview is destroyed only when HasCustomLevelPreview reports one for this level;
            // other previews are left untouched.
            if (AppController.Instance.HasCustomLevelPreview(level, "thumbs_") &&
                previewImage.texture != null)
            {
                Destroy(previewImage.texture);
                previewImage.texture = null;
            }
        }

        public void OnClick()
        {
            // The lock state is read from the overlay that SetUnlocked shows or hides.
            if (panelLocked.gameObject.activeSelf)
            {
                var popup = new MNPopup("Locked", $"Complete previous levels to unlock.");
                popup.AddAction("Ok", () => { });
                popup.Show();
                return;
            }

            onClick(level);
        }
    }
}
