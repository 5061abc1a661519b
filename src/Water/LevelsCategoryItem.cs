/*
 * Fills one card with a preview, two texts and a lock panel, and keeps the chapter number so that
 * OnClick can hand it to whatever set onClick.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Water
{
    /// <summary>
    /// One chapter card in the level picker; a click reports its chapter, locked or not.
    /// </summary>
    public class LevelsCategoryItem : MonoBehaviour
    {
        public Action<int> onClick;
        public RawImage previewImage;
        public TextMeshProUGUI levelsText;
        public TextMeshProUGUI starsText;
        public RectTransform panelLocked;

        private int chapter;

        public void SetContent(int chapter, Texture2D preview, string levels, string stars, int firstLevel, bool unlocked)
        {
            this.chapter = chapter;
            previewImage.texture = preview;
            levelsText.text = levels;
            starsText.text = stars;
            // The panel only covers the card; OnClick still reports the chapter when the chapter
            // is locked.
            panelLocked.gameObject.SetActive(!unlocked);
        }

        public void OnClick()
        {
            if (onClick != null)
            {
                onClick(chapter);
            }
        }
    }
}
