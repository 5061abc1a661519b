/*
 * Runs the level-select scene in two panels: a chapter list built once in Start, and a level grid
 * for one chapter that Item_onClick rebuilds each time a chapter is opened. Chapter rows raise
 * Item_onClick, and level tiles raise the lambda set in AddLevel. Both hand off through
 * PanelFade.Show, so panel and scene changes happen behind the fade. The levelItems list is the
 * only record of the live tiles, and ClearLevels empties it before a new chapter is filled and
 * when going back to chapters. Leaving the scene unloads it and either loads the Game scene or
 * calls MainController.Instance.Start to restore the main menu.
 */
using Five;
using Albeza;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Water
{
    public class LevelsController : MonoBehaviour
    {
        [Header("UI")]
        public TextMeshProUGUI starText;

        [Header("Category")]
        public RectTransform panelCategory;
        public LevelsCategoryItem categoryPrefab;
        public ScrollRect categoryScrollRect;
        public RectTransform categoryContent;
        public RectTransform comingSoon;

        [Header("Levels")]
        public TextMeshProUGUI levelText;
        public TextMeshProUGUI levelStarText;
        public Slider levelCompletedBar;
        public TextMeshProUGUI levelCompletedText;
        public RectTransform panelLevels;
        public ScrollRect levelScrollRect;
        public RectTransform levelContent;
        public LevelsItem levelPrefab;

        /// <summary>
        /// Tiles currently under levelContent; AddLevel fills this list and ClearLevels empties it.
        /// </summary>
        private List<LevelsItem> levelItems = new List<LevelsItem>();

        private void Start()
        {
            PanelFade.Hide();

            panelCategory.gameObject.SetActive(true);
            panelLevels.gameObject.SetActive(false);

            // Counts unlocked chapters; SnapChapter uses the count to scroll near the last
            // unlocked one.
            var chapterUnlocked = 0;
            for (int chapter = 1; chapter <= AppController.Instance.ChapterCount; chapter++)
            {
                var stars = 0;
                // Chapter numbers are 1-based: with LevelsPerChapter of 10, chapter 3 gives start
                // 21 and end 30, and the star sum covers exactly those levels.
                var start = ((chapter - 1) * AppController.LevelsPerChapter) + 1;
                var end = chapter * AppController.LevelsPerChapter;
                for (var l = start; l <= end; l++)
                {
                    stars += AppController.Instance.GetLevelStars(l);
                }

                var isUnlocked = AppController.Instance.IsChapterUnlocked(chapter);
                var item = Instantiate(categoryPrefab, categoryContent);
                item.gameObject.SetActive(true);
                item.SetContent(chapter, AppController.Instance.GetLevelPreview(start, "thumbs_"), $"{start}-{end}", $"{stars}/30", start, isUnlocked);
                item.onClick += Item_onClick;

                if (isUnlocked)
                {
                    chapterUnlocked++;
                }
            }

            levelText.text = $"1-{AppController.Instance.LevelCount}";
            starText.text = $"{AppController.Instance.CurrentStars}/{AppController.Instance.LevelCount * 3}";
            // Moves the placeholder after the chapter rows created above, so it sorts to the end
            // of the list.
            comingSoon.SetAsLastSibling();

            StartCoroutine(SnapChapter(chapterUnlocked));
        }

        private void OnDestroy()
        {
            // Frees assets that are no longer referenced once the scene's tiles and previews are
            // gone.
            Resources.UnloadUnusedAssets();
        }

        private void ClearLevels()
        {
            // Each tile is removed from the list before it is destroyed, and destroying it also
            // runs LevelsItem.OnDestroy, which releases custom preview textures.
            while (this.levelItems.Count > 0)
            {
                var levelItem = this.levelItems[0];
                this.levelItems.RemoveAt(0);
                Destroy(levelItem.gameObject);
            }
        }

        private void AddLevel(int level)
        {
            var levelItem = Instantiate(levelPrefab, levelContent);
            levelItem.gameObject.SetActive(true);
            // The level is set before SetStar because SetStar also writes it into the tile's
            // label.
            levelItem.level = level;
            levelItem.previewImage.texture = AppController.Instance.GetLevelPreview(level, "thumbs_");
            levelItem.SetStar(AppController.Instance.GetLevelStars(level));
            levelItem.SetUnlocked(AppController.Instance.IsLevelUnlocked(level));
            levelItem.onClick = (l) =>
            {
                AppController.Instance.ChooseLevel(l);
                // Input stays off during the fade so a second tap cannot start another load; it is
                // turned back on before the scene swap.
                AlbezaController.Instance.DisableInput();
                PanelFade.Show(() =>
                {
                    AlbezaController.Instance.EnableInput();
                    // MainController loads Levels additively, so unloading it and loading Game
                    // additively keeps the main scene underneath.
                    SceneManager.UnloadSceneAsync("Levels");
                    GameController.SetGameInfo("main", l);
                    SceneManager.LoadScene("Game", LoadSceneMode.Additive);
                });
            };
            this.levelItems.Add(levelItem);
        }

        public void Home()
        {
            // Increments a persisted counter of Home presses.
            SecurePrefs.AddLong("tracker_home_push", 1);

            AlbezaController.Instance.DisableInput();
            PanelFade.Show(() =>
            {
                AlbezaController.Instance.EnableInput();
                SceneManager.UnloadSceneAsync("Levels");
                // Start is called again by hand to turn back on the main UI that
                // MainController.LoadScene hid.
                MainController.Instance.Start();
            });
        }

        public void BackToChapter()
        {
            PanelFade.Show(() =>
            {
                // The panel swap runs once the fade is fully shown, and hiding the fade right away
                // reveals the new panel.
                PanelFade.Hide();

                panelCategory.gameObject.SetActive(true);
                panelLevels.gameObject.SetActive(false);

                ClearLevels();
            });
        }

        public void Item_onClick(int chapter)
        {
            // A locked chapter stops here with a popup, and nothing is rebuilt.
            if (!AppController.Instance.IsChapterUnlocked(chapter))
            {
                var popup = new MNPopup("Locked", $"Collect {AppController.Instance.GetStarsNeededInChapter(chapter)} stars to unlock more levels.");
                popup.AddAction("Ok", () => { });
                popup.Show();
                return;
            }

            PanelFade.Show(() =>
            {
                PanelFade.Hide();

                panelCategory.gameObject.SetActive(false);
                panelLevels.gameObject.SetActive(true);

                // Drops the tiles of any chapter opened earlier before adding this chapter's
                // tiles.
                ClearLevels();

                var start = ((chapter - 1) * AppController.LevelsPerChapter) + 1;
                var end = chapter * AppController.LevelsPerChapter;
                levelText.text = $"LEVEL {start}-{end}";

                var levelCompleted = 0;
                var stars = 0;
                for (var i = 0; i < AppController.LevelsPerChapter; i++)
                {
                    // Stars are read before AddLevel(start++) advances start, so each read and its
                    // tile refer to the same level.
                    var star = AppController.Instance.GetLevelStars(start);
                    // A level counts as completed when it has at least one star.
                    if (star > 0)
                    {
                        levelCompleted++;
                    }
                    stars += star;

                    AddLevel(start++);
                    // One snap coroutine is started per tile, each with the completed count so
                    // far.
                    StartCoroutine(SnapLevel(levelCompleted));
                }

                levelStarText.text = $"{stars}/30";
                levelCompletedBar.maxValue = AppController.LevelsPerChapter;
                levelCompletedBar.value = levelCompleted;
                levelCompletedText.text = $"{levelCompleted}/10";
            });
        }

        /// <summary>
        /// Waits one frame so the new rows are laid out before scrolling. The position is 1 - (n -
        /// 1.5)/(ChapterCount - 1), clamped to 0..1: with 5 chapters and 3 unlocked it is 1 - 1.5/4
        /// = 0.625, and with 1 unlocked it exceeds 1 and clamps to the top.
        /// </summary>
        private IEnumerator SnapChapter(int chapterUnlocked)
        {
            yield return null;
            categoryScrollRect.verticalNormalizedPosition = Mathf.Clamp(1 - (chapterUnlocked - 1 - 0.5f) / (AppController.Instance.ChapterCount - 1), 0, 1);
        }

        /// <summary>
        /// After one frame, scrolls to the top for fewer than 4 completed levels, to the middle for
        /// 4 or 5, and to the bottom for 6 or more.
        /// </summary>
        private IEnumerator SnapLevel(int levelCompleted)
        {
            yield return null;
            if (levelCompleted < 4)
            {
                levelScrollRect.verticalNormalizedPosition = 1;
            }
            else if (levelCompleted < 6)
            {
                levelScrollRect.verticalNormalizedPosition = 0.5f;
            }
            else
            {
                levelScrollRect.verticalNormalizedPosition = 0;
            }
        }
    }
}
