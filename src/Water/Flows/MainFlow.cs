/*
 * Runs ordinary campaign levels. It collects pipes and glasses by item name as they spawn and
 * opens every pipe when the simulation starts. Each update checks the glasses and pipes to report
 * Completed, Failed or Progress. A change in any glass's volume, or water still in a pipe, resets
 * the simulation timer. Stars come from the share of the level's ink left unused.
 */
using UnityEngine;
using System.Collections.Generic;
using Five;
using Water.Items;
using Albeza;

namespace Water.Flows {
    /// <summary>
    /// Flow utama untuk level biasa seperti campaign dll
    /// </summary>
    public class MainFlow : BaseFlow {
        private List<Pipe> pipes = new List<Pipe>();
        private List<Glass> glasses = new List<Glass>();
        /// <summary>
        /// Created in OnSimulationStarted with one slot per glass; OnUpdate indexes it by glass
        /// position, so it must be allocated before any update that sees glasses.
        /// </summary>
        private float[] lastGlassesVolume = null;
        private bool isAllPipeEmpty = false;
        private bool isGlassVolumeChanged = false;

        /// <summary>
        /// Apakah semua pipe sudah kosong?
        /// </summary>
        public bool IsAllPipeEmpty {
            get { return isAllPipeEmpty; }
        }

        /// <summary>
        /// Apakah volume salah satu glass berubah?
        /// </summary>
        public bool IsGlassVolumeChanged {
            get { return isGlassVolumeChanged; }
        }

        public override void OnDeserialized() {
            var currentLevel = GameController.Instance.CurrentLevel;

            // These level numbers show the drawing tutorial and log a tutorial event for that
            // level.
            if (currentLevel == 1 || currentLevel == 11 || currentLevel == 21 || currentLevel == 71 || currentLevel == 91) {
                DrawController.Instance.ShowTutorial();
                Tracker.Instance.Log("player.tutorial." + currentLevel, Tracker.PayloadBasic());
            }
        }

        public override void OnItemSpawned(Item item) {
            // Items are matched by exact object name, so a renamed item is not tracked.
            if (item.name == "Pipe") {
                pipes.Add(item as Pipe);
            } else if (item.name == "Glass") {
                glasses.Add(item as Glass);
            }
        }

        public override void OnSimulationStarted() {
            for (int i = 0; i < pipes.Count; i++) {
                pipes[i].Open();
            }
            // Slots start at 0, so any glass already holding water counts as changed on the first
            // update.
            lastGlassesVolume = new float[glasses.Count];
        }

        public override BaseFlow.State OnUpdate() {
            if (glasses.Count > 0) {
                var glassSimulatedCount = 0;
                var isAllGlassSmiling = true;
                isGlassVolumeChanged = false;

                for (int i = 0; i < glasses.Count; i++) {
                    if (glasses[i].rb.simulated) {
                        glassSimulatedCount += 1;
                    }
                    if (!glasses[i].IsSmiling) {
                        isAllGlassSmiling = false;
                    }

                    if (lastGlassesVolume[i] != glasses[i].Volume) {
                        lastGlassesVolume[i] = glasses[i].Volume;
                        isGlassVolumeChanged = true;

                        GameController.Instance.TryToResetSimulationTimer();
                    }
                }

                isAllPipeEmpty = true;
                for (int i = 0; i < pipes.Count; i++) {
                    if (pipes[i].waterCount > 0) {
                        isAllPipeEmpty = false;

                        GameController.Instance.TryToResetSimulationTimer();
                    }
                }

                // A glass that is no longer simulated fails the level at once. With every glass
                // simulated, all smiling completes the level; otherwise it fails only when no
                // water drops remain and every pipe is empty, because then nothing can change the
                // outcome. With no glasses the state stays Progress.
                if (glassSimulatedCount == glasses.Count) {
                    if (isAllGlassSmiling) {
                        return BaseFlow.State.Completed;
                    } else if (!isAllGlassSmiling && WaterDrop.Count == 0 && isAllPipeEmpty) {
                        LogFailureEvent();
                        return BaseFlow.State.Failed;
                    }
                } else {
                    // Lose
                    LogFailureEvent();
                    return BaseFlow.State.Failed;
                }
            }

            return BaseFlow.State.Progress;
        }

        public void LogFailureEvent() {
            Tracker.Instance.Log("player.failLevel",
                    Tracker.PayloadBasic(),
                    AppController.PayloadFail(GameController.Instance.CurrentLevel)
                );
        }

        public override string GetThumbnailPrefix() {
            return "thumbs_";
        }

        public override int GetStarReceived() {
            // Defaults to 1 when the level has no metadata. With ink 10: using 2 leaves 0.8 for 3
            // stars, using 5 leaves 0.5 for 2 stars, and using 8 leaves 0.2 for 1 star; using more
            // than 10 is clamped to 0 and gives 1 star.
            var inkLevel = 1f;

            if (LevelController.Instance.Metadata != null) {
                inkLevel = LevelController.Instance.Metadata.data.ink;
            }

            var inkRemaining = Mathf.Max(0, inkLevel - DrawController.Instance.InkUsed);
            if (inkRemaining / inkLevel > 0.66f) {
                return 3;
            } else if (inkRemaining / inkLevel > 0.33f) {
                return 2;
            } else {
                return 1;
            }
        }
    }
}
