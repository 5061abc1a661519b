/*
 * Runs one play session of a level inside the additively loaded Game scene. SetGameInfo stores the
 * game class and level in static fields before the scene loads, and Start reads them to set up the
 * flow, the view and the level data. It also reads the simulation timer limits from remote
 * settings. Update ends a simulation by retrying once the time runs out. Retry and Home fade the
 * screen, clear the water and then reload or unload the scene. Static showHintOnRetry carries the
 * hint state across a reload.
 */
using Five;
using Albeza;
using Water.Flows;
using Water.Flows.Views;
using Water.Items;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Water
{
    public class GameController : SceneSingleton<GameController>
    {
        /// <summary>
        /// These are static so that they outlive the scene and are ready when Start runs in the new
        /// Game scene.
        /// </summary>
        static string selectedGameClass;
        static long selectedLevel;

        /// <summary>
        /// Set in the retry fade callback and read by the next Start, which then resets it.
        /// </summary>
        public static bool showHintOnRetry;

        bool isRetrying;
        /// <summary>
        /// Set when Retry is called during a fade, so that Update can run the retry once the fade
        /// ends.
        /// </summary>
        bool retryHalted;
        bool isCompleted;
        bool isTimerDisabled;
        long currentLevel;
        float simulationMaxDuration;
        float simulationMinResetDuration;
        BaseFlowView view;

        public static void SetGameInfo(string gameClass, long level)
        {
            selectedGameClass = gameClass;
            selectedLevel = level;
        }

        public BaseFlowView View
        {
            get { return view; }
        }

        public string CurrentGameClass
        {
            get { return selectedGameClass; }
        }

        public long CurrentLevel
        {
            get { return currentLevel; }
        }

        public bool IsRetrying
        {
            get { return isRetrying; }
        }

        public bool IsCompleted
        {
            get { return isCompleted; }
        }

        public float TimeRemaining
        {
            // For example, a limit of 20 with 15 seconds simulated leaves 5; a value of zero or
            // below triggers the timeout in Update.
            get { return simulationMaxDuration - SceneSingleton<LevelController>.Instance.SimulationTime; }
        }

        public float SimulationMaxDuration
        {
            get { return simulationMaxDuration; }
        }

        public float SimulationMinResetDuration
        {
            get { return simulationMinResetDuration; }
        }

        void Start()
        {
            PanelFade.Hide();

            simulationMaxDuration = RemoteVars.Get<float>("game", "sim_max_duration");
            simulationMinResetDuration = RemoteVars.Get<float>("game", "sim_min_reset_duration");
            SceneSingleton<WaterCamera>.Instance.SetColor(Cosmetics.GetUsedWater().color);

            currentLevel = selectedLevel;
            // The flow and the view are set up before the level is deserialized and Ready is
            // called.
            SceneSingleton<LevelController>.Instance.Initialize(Singleton<AppController>.Instance.LoadFlow(selectedGameClass));

            view = Instantiate(Singleton<AppController>.Instance.LoadView(selectedGameClass));
            view.Initialize();

            // The listeners are attached before Deserialize and Ready, so that any completion or
            // failure raised from then on is caught.
            SceneSingleton<LevelController>.Instance.onCompleted.AddListener(LevelController_onComplete);
            SceneSingleton<LevelController>.Instance.onFailed.AddListener(LevelController_onFailed);
            SceneSingleton<LevelController>.Instance.Deserialize(Singleton<AppController>.Instance.LoadLevel(selectedGameClass, currentLevel).text);
            SceneSingleton<LevelController>.Instance.Ready();

            // A hint that was showing before a retry is shown again, except in the tutorial.
            if (!SceneSingleton<DrawController>.Instance.IsTutorial && showHintOnRetry)
            {
                SceneSingleton<DrawController>.Instance.Hint();
            }

            showHintOnRetry = false;

            Singleton<AlbezaController>.Instance.RefreshAllAds();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Unloading unused assets frees what the finished level used. The view was
            // instantiated outside this scene's hierarchy, so it is destroyed here by hand.
            Resources.UnloadUnusedAssets();

            if (view != null)
            {
                Destroy(view.gameObject);
            }
        }

        void Update()
        {
            // The retry held back by Retry goes ahead only after the fade ends, and only while
            // exactly two scenes are loaded.
            if (retryHalted && !Singleton<PanelFade>.Instance.isFading && SceneManager.sceneCount == 2)
            {
                Retry();
            }

            // The timeout counts only while the level is simulating, no retry or completion is
            // under way and the timer is enabled. The main game class also logs a failure event
            // before the retry.
            if (SceneSingleton<LevelController>.Instance.IsSimulated && !isRetrying && !isCompleted && !isTimerDisabled && TimeRemaining <= 0f)
            {
                if (selectedGameClass == "main")
                {
                    (SceneSingleton<LevelController>.Instance.Flow as MainFlow).LogFailureEvent();
                }

                Retry();
            }
        }

        public void EnableTimer()
        {
            isTimerDisabled = false;
        }

        public void DisableTimer()
        {
            isTimerDisabled = true;
        }

        public void TryToResetSimulationTimer()
        {
            // The timer resets only if more than the minimum remains. For example, with a limit of
            // 20, a minimum of 5 and 12 seconds used, 8 seconds remain, so it resets; with 16
            // used, only 4 remain, so it does not.
            if (TimeRemaining > simulationMinResetDuration)
            {
                SceneSingleton<LevelController>.Instance.ResetSimulationTimer();
            }
        }

        public void Home()
        {
            Singleton<AlbezaController>.Instance.DisableInput();
            // The Game scene is unloaded and the main screen restarts inside the fade callback,
            // once the screen is covered.
            PanelFade.Show(() =>
            {
                Singleton<AlbezaController>.Instance.EnableInput();

                Pipe.ClearWaters();
                SceneManager.UnloadSceneAsync("Game");
                SceneSingleton<MainController>.Instance.Start();
            });
        }

        public void Retry()
        {
            // The first call marks the retry. If a fade is still running, it stops here and Update
            // calls Retry again later. On that call isRetrying is already true, so the call goes
            // straight on to reload.
            if (!isRetrying)
            {
                isRetrying = true;

                if (Singleton<PanelFade>.Instance.isFading)
                {
                    retryHalted = true;
                    return;
                }
            }

            Singleton<AppController>.Instance.ChooseLevel(selectedGameClass, currentLevel);
            Singleton<AlbezaController>.Instance.DisableInput();

            PanelFade.Show(() =>
            {
                Singleton<AlbezaController>.Instance.EnableInput();

                Pipe.ClearWaters();
                // The hint state is captured before the unload, so that the next Start can show
                // the hint again.
                showHintOnRetry = SceneSingleton<DrawController>.Instance.IsHintShown;
                SceneManager.UnloadSceneAsync("Game");
                // The old Game scene is unloaded and a new copy is loaded additively, which runs
                // Start with the same static game class and level.
                SceneManager.LoadScene("Game", LoadSceneMode.Additive);
            });
        }

        void LevelController_onComplete()
        {
            // A completion that arrives while a retry is under way is ignored.
            if (isRetrying)
            {
                return;
            }

            // Drawings are finalized and drawing is turned off before the view shows completion.
            if (SceneSingleton<DrawController>.Instance != null)
            {
                SceneSingleton<DrawController>.Instance.UpdateDrawings();
                SceneSingleton<DrawController>.Instance.SetDrawMode(DrawController.DrawMode.Disabled);
            }

            isCompleted = true;
            view.OnCompleted();
        }

        void LevelController_onFailed()
        {
            // A failure becomes a retry, unless a retry has already started.
            if (isRetrying)
            {
                return;
            }

            Retry();
        }
    }
}
