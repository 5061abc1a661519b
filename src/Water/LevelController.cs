/*
 * Reads a level's JSON into LevelData, spawns each listed item prefab under this object and passes
 * every item to the flow given to Initialize, so Initialize must come before Deserialize. Ready
 * and StartSimulation pass on to the flow's hooks, and StartSimulation does so only once. While
 * simulated, Update adds the frame time and polls flow.OnUpdate until it answers Completed or
 * Failed. A completed challenge is saved before onCompleted fires, and OnDestroy lets the flow
 * clean up.
 */
using System;
using Five;
using Albeza;
using UnityEngine;
using UnityEngine.Events;
using Water.Flows;
using Water.Items;

namespace Water
{
    /// <summary>
    /// Builds a level from its text and runs its flow: every frame while simulating it asks the flow
    /// for the state and raises onCompleted or onFailed once.
    /// </summary>
    public class LevelController : SceneSingleton<LevelController>
    {
        /// <summary>
        /// JSON shape of a level file; JsonUtility matches these field names to the file's keys.
        /// </summary>
        [Serializable]
        private class LevelData
        {
            public LevelMetadata.Data metadata;
            public ItemData[] items;
        }

        [Serializable]
        private class ItemData
        {
            public string name;
            public Vector2 position;
            /// <summary>
            /// Degrees about the z axis, applied through Quaternion.Euler(0, 0, rotation).
            /// </summary>
            public float rotation;
            /// <summary>
            /// Passed unread to the spawned item's Deserialize.
            /// </summary>
            public string data;
        }

        private BaseFlow flow;
        private LevelMetadata metadata;
        private float simulationTime;
        private bool isSimulated;
        /// <summary>
        /// Set once a result is reached and never cleared in this class, so onCompleted or onFailed
        /// fires at most once per controller.
        /// </summary>
        private bool isFinished;

        public UnityEvent onCompleted = new UnityEvent();
        public UnityEvent onFailed = new UnityEvent();

        public BaseFlow Flow
        {
            get { return flow; }
        }

        /// <summary>
        /// Null when the level file has no metadata.
        /// </summary>
        public LevelMetadata Metadata
        {
            get { return metadata; }
        }

        public float SimulationTime
        {
            get { return simulationTime; }
        }

        public bool IsSimulated
        {
            get { return isSimulated; }
        }

        public bool IsFinished
        {
            get { return isFinished; }
        }

        public string ThumbnailPrefix
        {
            // Throws if Initialize has not supplied a flow yet.
            get { return flow.GetThumbnailPrefix(); }
        }

        public void Initialize(BaseFlow flow)
        {
            this.flow = flow;
            flow.OnInitialized();
        }

        public void Deserialize(string text)
        {
            var level = JsonUtility.FromJson<LevelData>(text);
            metadata = level.metadata != null ? new LevelMetadata { data = level.metadata } : null;

            foreach (var itemData in level.items)
            {
                // The saved name must name a prefab under the items resource path; parenting to
                // this transform makes the item go away with the level.
                var item = Instantiate(Resources.Load<Item>(AppController.ResourcesItemsPath + itemData.name), transform);
                // Removes the "(Clone)" suffix that Instantiate adds to the name.
                item.name = itemData.name;
                item.transform.position = itemData.position;
                item.transform.rotation = Quaternion.Euler(0, 0, itemData.rotation);
                // The item reads its own data before the flow sees it, so OnItemSpawned finds the
                // item already set up.
                item.Deserialize(itemData.data);
                flow.OnItemSpawned(item);
            }

            // Runs once, after every item is spawned.
            flow.OnDeserialized();
        }

        public void Ready()
        {
            flow.OnReady();
        }

        public void StartSimulation()
        {
            // Repeat calls are ignored, so the flow's OnSimulationStarted runs only once.
            if (isSimulated)
            {
                return;
            }

            isSimulated = true;
            flow.OnSimulationStarted();
        }

        public void ResetSimulationTimer()
        {
            // Clears only the time; the simulated and finished flags stay as they are.
            simulationTime = 0;
        }

        private void Update()
        {
            if (!isSimulated || isFinished)
            {
                return;
            }

            // Time advances before the flow is asked. For example, DontDropFlow with a 10 s limit
            // sees 0 remaining on the frame the total reaches 10, so it answers Completed on that
            // frame.
            simulationTime += Time.deltaTime;

            var state = flow.OnUpdate();
            if (state == BaseFlow.State.Completed)
            {
                // Set before the event, so listeners already see IsFinished true and Update stops
                // polling.
                isFinished = true;
                // Saving comes first, so onCompleted listeners find the progress already stored.
                RecordChallenge();
                onCompleted.Invoke();
            }
            else if (state == BaseFlow.State.Failed)
            {
                isFinished = true;
                onFailed.Invoke();
            }
        }

        /// <summary>
        /// Main levels are recorded by their view with the stars; a challenge level is recorded here
        /// and the next one chosen.
        /// </summary>
        private void RecordChallenge()
        {
            var game = GameController.Instance;
            if (game.CurrentGameClass == "main")
            {
                return;
            }

            AppController.Instance.CompleteLevel(game.CurrentGameClass, game.CurrentLevel, flow.GetStarReceived(), simulationTime);
            // Selects the next level of the same class by index.
            AppController.Instance.ChooseLevel(game.CurrentGameClass, game.CurrentLevel + 1);
            AlbezaController.Instance.SaveProgress();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Null when Initialize was never called.
            if (flow != null)
            {
                flow.OnDestroyed();
            }
        }
    }
}
