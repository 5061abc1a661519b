using UnityEngine;
using Water.Items;

namespace Water.Flows {
    /// <summary>
    /// The rules of one game mode. LevelController calls the hooks in order: OnInitialized,
    /// OnItemSpawned for each item, OnDeserialized, OnReady, OnSimulationStarted, then OnUpdate each
    /// frame until it answers Completed or Failed, and OnDestroyed when the level goes away.
    /// </summary>
    public class BaseFlow {
        public enum State {
            Progress,
            Completed,
            Failed
        }

        public virtual void OnInitialized() {
        }

        public virtual void OnItemSpawned(Item item) {
        }

        public virtual void OnDeserialized() {
        }

        public virtual void OnReady() {
        }

        public virtual void OnSimulationStarted() {
        }

        public virtual State OnUpdate() {
            return State.Progress;
        }

        public virtual void OnDestroyed() {
        }

        /// <summary>
        /// Prefix of the saved level preview; null means no preview is captured.
        /// </summary>
        public virtual string GetThumbnailPrefix() {
            return null;
        }

        public virtual int GetStarReceived() {
            return 1;
        }

        protected static T Instantiate<T>(T original) where T : Object {
            return Object.Instantiate(original);
        }
    }
}
