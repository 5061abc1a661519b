/*
 * Drives the main menu scene, which stays loaded while Levels, Game, Challenges and GDPR are
 * loaded additively on top of it. Start is both the Unity entry point and the re-entry used when
 * coming back from another scene, so it resets the pipe, glass, buttons and music each time.
 * LoadScene hides the menu behind a fade before loading another scene. Update keeps the glass and
 * table placed between the title and the play button, and it hides the cross-promo panel while a
 * fade runs or another scene is loaded.
 */
using System.Collections;
using Five;
using Albeza;
using static Albeza.UI.CrossPromo;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Water.Items;

namespace Water
{
    public class MainController : SceneSingleton<MainController>
    {
        [Header("UI")]
        public Canvas backgroundCanvas;
        public Canvas canvas;
        public Transform mainObjects;
        public Pipe pipe;
        public Glass glass;
        public Transform table;
        public Image titleImage;
        public TMPro.TextMeshProUGUI levelText;
        public Transform buttonPlay;
        public Transform buttonChallenge;
        public Transform buttonRateUs;
        public RectTransform panelGDPR;
        public RectTransform panelCrossPromo;
        public RectTransform panelButtons;
        public GridLayoutGroup panelButtonsGrid;

        [Header("Sounds")]
        public AudioClip bgm;

        [Header("Misc")]
        public RectTransform glassAnchor;

        [HideInInspector]
        public bool isEditMode = false;

        /// <summary>
        /// Kept across repeated Start calls so the gameplay-ready event is logged once per
        /// instance.
        /// </summary>
        private bool firstLaunch = true;

        public void Start()
        {
            PanelFade.Hide();
            UpdateObjects();
            backgroundCanvas.worldCamera = CameraEx.Instance.Camera;
            // Refills the pipe with 40 waters and opens it each time the menu starts.
            pipe.waterCount = 40;
            pipe.Open();
            // The challenge button shows only once the level named by the remote
            // ui/challenge_min_level value is unlocked.
            buttonChallenge.gameObject.SetActive(AppController.Instance.IsLevelUnlocked(RemoteVars.Get<int>("ui", "challenge_min_level")));
            buttonRateUs.gameObject.SetActive(false);
            SetMainUIEnabled(true);

            // A capturer is added to the main camera only when none exists yet, so returning to
            // the menu does not add another.
            if (ThumbnailCapturer.Instance == null)
            {
                CameraEx.Instance.gameObject.AddComponent<ThumbnailCapturer>();
            }

            levelText.text = $"LEVEL {AppController.Instance.CurrentLevel}";

            glass.ResetState();
            UpdateGDPRUI();
            AudioManager.Instance.PlayMusic(bgm);

            if (firstLaunch)
            {
                Tracker.Instance.Log("ui.gameplayReady", Tracker.PayloadBasic());
                firstLaunch = false;
            }
        }

        private void Update()
        {
            // With ads removed, the cross-promo panel is hidden and the button row is recentered
            // at x = 0 with 10 columns.
            if (AlbezaController.Instance.HasRemoveAds)
            {
                this.panelCrossPromo.gameObject.SetActive(false);
                panelButtons.anchoredPosition = new Vector2(0, panelButtons.anchoredPosition.y);
                panelButtonsGrid.constraintCount = 10;
            }
            else
            {
                // Otherwise the panel is hidden during a fade or while any other scene is loaded,
                // and nothing here shows it again.
                if (this.panelCrossPromo.gameObject.activeSelf &&
                    (PanelFade.Instance.isFading || SceneManager.sceneCount > 1))
                {
                    this.panelCrossPromo.gameObject.SetActive(false);
                }
            }

            // The glass sits halfway between the title and the play button: a title at y 1600 and
            // a button at y 800 put the anchor at 1200, which is then converted from screen to
            // world space.
            glassAnchor.position = new Vector2(glassAnchor.position.x, (titleImage.transform.position.y + buttonPlay.position.y) * 0.5f);
            glass.transform.position = CameraEx.Instance.Camera.ScreenToWorldPoint(glassAnchor.position).ToVector2();
            // The table is kept 0.864 world units below the glass.
            table.transform.position = glass.transform.position + (Vector3.down * 0.864f);
        }

        public void SetMainUIEnabled(bool enabled)
        {
            this.canvas.gameObject.SetActive(enabled);
            this.mainObjects.gameObject.SetActive(enabled);
        }

        public void UpdateGDPRUI()
        {
            panelGDPR.gameObject.SetActive(false);
            // The panel appears only when a consent is missing, no GDPR scene is loaded yet and
            // GDPR applicability is exactly true.
            if (!AlbezaController.Instance.AnalyticsConsent || !AlbezaController.Instance.AdsConsent)
            {
                if (SceneSingleton<GDPRController>.Instance == null)
                {
                    if (AlbezaController.Instance.IsGDPRApplicable == true)
                    {
                        panelGDPR.gameObject.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the GDPR scene additively and polls each frame until its controller registers,
        /// then shows the intro; FixGDPRSettingsCoroutine does the same but opens the settings.
        /// </summary>
        IEnumerator ShowGDPRCoroutine()
        {
            SceneManager.LoadScene("GDPR", LoadSceneMode.Additive);
            while (SceneSingleton<GDPRController>.Instance == null)
            {
                yield return null;
            }

            SceneSingleton<GDPRController>.Instance.ShowIntro();
        }

        IEnumerator FixGDPRSettingsCoroutine()
        {
            SceneManager.LoadScene("GDPR", LoadSceneMode.Additive);
            while (SceneSingleton<GDPRController>.Instance == null)
            {
                yield return null;
            }
            SceneSingleton<GDPRController>.Instance.ShowSettings();
        }

        private void LoadScene(string name)
        {
            // Input is disabled during the fade. After it, the waters are cleared and the menu UI
            // is hidden, and the target scene loads additively over the menu, which stays loaded.
            AlbezaController.Instance.DisableInput();
            PanelFade.Show(() =>
            {
                AlbezaController.Instance.EnableInput();
                Pipe.ClearWaters();
                SetMainUIEnabled(false);
                SceneManager.LoadScene(name, LoadSceneMode.Additive);
            });
        }

        public void LoadGame()
        {
            //start level @current
            GameController.SetGameInfo("main", AppController.Instance.CurrentLevel);
            LoadScene("Game");
        }

        public void ChooseLevels()
        {
            this.LoadScene("Levels");
        }

        public void ChooseChallenges()
        {
            this.LoadScene("Challenges");
        }

        public void GotoShop()
        {
            AppController.Instance.OpenShop();
        }

        public void GotoCosmetic()
        {
            AppController.Instance.OpenCosmetic();

            SecurePrefs.AddLong("tracker_collection_push", 1);
        }

        public void ShowRateUs()
        {
            // The button is hidden only when the rate dialog reports true.
            AppController.Instance.ShowRateUs((result) =>
            {
                if (result)
                {
                    this.buttonRateUs.gameObject.SetActive(false);
                }
            });
        }

        public void ShowSettings()
        {
            AppController.Instance.OpenSettings();
        }

        public void ShowGDPR()
        {
            StartCoroutine(this.ShowGDPRCoroutine());
        }

        public void FixGDPRSettings()
        {
            StartCoroutine(this.FixGDPRSettingsCoroutine());
        }

        public void UpdateObjects()
        {
            WaterCamera.Instance.SetColor(Cosmetics.GetUsedWater().color);
            glass.UpdateTheme();
        }

        void OnApplicationPause(bool pause)
        {
            //only refresh crosspromo in main scene
            if (!pause &&
                AlbezaController.IsReady &&
                AlbezaController.Instance.IsAllowedToPreloadAds &&
                !AlbezaController.Instance.HasRemoveAds)
            {
                // Refreshes on resume only when the ad system is ready, preloading is allowed and
                // ads have not been removed.
                Thumbnail.Refresh();
            }
        }
    }
}
