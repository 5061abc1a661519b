/*
 * Runs a level where water turns pinwheel generators until their combined power reaches the total
 * they can make. Spawned pipes, bulbs and generators are collected, and each generator's maximum
 * is added to maxPower. Every frame, current power is summed and drives a decaying bar and the
 * bulbs' mood, and the level completes when the bar reaches maxPower. Drawing is switched off once
 * the first stroke ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Five;
using Water.Items;
using Water.Flows.Views;

namespace Water.Flows {
    public class TurnOnFlow : BaseFlow {
        private List<LightBulb> lightBulbs = new List<LightBulb>();
        private List<Pipe> pipes = new List<Pipe>();
        private List<PowerGenerator> powerGenerators = new List<PowerGenerator>();
        private float maxPower = 0;
        public Slider energyBar;
        /// <summary>
        /// Starts at -1 so that a first total of 0 still counts as a change and resets the
        /// simulation timer.
        /// </summary>
        private float lastPower = -1;

        public override void OnItemSpawned(Item item) {
            if (item.name == "Pipe") {
                pipes.Add(item as Pipe);
            }

            if (item.name == "LightBulb") {
                lightBulbs.Add(item as LightBulb);
            }

            // Only PinwheelPower1 items count as generators, and each one adds its data.maxPower
            // to the bar's maximum.
            var powerGenerator = item as PinwheelPower1;

            if (powerGenerator != null) {
                powerGenerators.Add(powerGenerator);
                maxPower += powerGenerator.data.maxPower;
            }
        }

        public override void OnInitialized() {
            DrawController.Instance.onDrawEnded.AddListener(DrawController_onDrawEnded);
        }

        public override void OnSimulationStarted() {
            for (int i = 0; i < pipes.Count; i++) {
                pipes[i].Open();
            }
        }

        public override BaseFlow.State OnUpdate() {
            var view = GameController.Instance.View.As<TurnOnFlowView>();

            view.powerBar.maxValue = maxPower;

            var currentPower = 0f;
            for (int i = 0; i < powerGenerators.Count; i++) {
                currentPower += powerGenerators[i].Power;
            }

            if (lastPower != currentPower) {
                GameController.Instance.TryToResetSimulationTimer();
                lastPower = currentPower;
            }

            // Decay: the bar falls by at most 100 a second, and never below the power generated.
            currentPower = Mathf.Max(currentPower, view.powerBar.value - Time.deltaTime * 100f);

            view.powerBar.value = currentPower;

            // Uses the decayed bar value. For example, with maxPower 10 and a bar at 6 the ratio
            // is 0.6, so the bulbs are excited.
            var ratio = currentPower / view.powerBar.maxValue;

            // Update light bulb
            for (int i = 0; i < lightBulbs.Count; i++) {
                // A ratio up to 0.5 makes the bulbs sad, a ratio below 1 makes them excited, and a
                // ratio of 1 or more makes them happy.
                if (ratio <= 0.5f) {
                    lightBulbs[i].ForceSad();
                } else if (ratio < 1) {
                    lightBulbs[i].ForceExcited();
                } else {
                    lightBulbs[i].ForceHappy();
                }
            }

            // Completes on the first frame the bar value reaches maxPower.
            return ratio < 1 ? BaseFlow.State.Progress : BaseFlow.State.Completed;
        }

        /// <summary>
        /// Registered in OnInitialized, so drawing is disabled after the first finished stroke and
        /// each attempt allows one stroke.
        /// </summary>
        private void DrawController_onDrawEnded() {
            DrawController.Instance.SetDrawMode(DrawController.DrawMode.Disabled);
        }
    }
}
