using System.Collections.Generic;
using UnityEngine;
using Five;
using Water.Items;
using Water.Flows.Views;

namespace Water.Flows {
    /// <summary>
    /// Don't Drop Me: the balls wait until the first line is drawn, then they must not fall before
    /// the level's time runs out.
    /// </summary>
    public class DontDropFlow : BaseFlow {
        /// <summary>
        /// Set by the view when a hint was bought; a retried level shows it again without a charge.
        /// </summary>
        public static bool showHintOnRetry;

        private List<Rigidbody2D> balls = new List<Rigidbody2D>();
        private bool hasFallen;

        private DontDropFlowView View {
            get { return GameController.Instance.View.As<DontDropFlowView>(); }
        }

        public override void OnInitialized() {
            GameController.Instance.DisableTimer();
            DrawController.Instance.onDrawEnded.AddListener(() => View.HideTutorial());
            AppController.Instance.LogPlayChallengeEvent();
        }

        public override void OnItemSpawned(Item item) {
            var stopper = item.GetComponent<Rigidbody2DStopper>();
            if (stopper != null) {
                stopper.onDisabled.AddListener(() => hasFallen = true);
                var rb = item.GetComponent<Rigidbody2D>();
                rb.simulated = false;
                balls.Add(rb);
            }
        }

        public override void OnReady() {
            if (showHintOnRetry && Hint()) {
                View.MarkHintShown();
            }
        }

        public override void OnSimulationStarted() {
            for (int i = 0; i < balls.Count; i++) {
                balls[i].simulated = true;
            }
        }

        public override State OnUpdate() {
            var remaining = GameController.Instance.SimulationMaxDuration - LevelController.Instance.SimulationTime;
            if (hasFallen || remaining <= 0) {
                View.HideTimer();
                return hasFallen ? State.Failed : State.Completed;
            }

            View.UpdateTimer(remaining);
            return State.Progress;
        }

        /// <summary>
        /// Shows the level's hint path; false when there is none or it is already shown.
        /// </summary>
        public bool Hint() {
            return DrawController.Instance.Hint();
        }
    }
}
