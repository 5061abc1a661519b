/*
 * Runs a challenge where a water-filled glass is flicked upward by a mouse drag and scores when it
 * lands upright again. OnItemSpawned keeps the glass, wires its collision, stick and disabled
 * events to this flow, fills it and attaches a lid. OnUpdate reads a drag only while the glass is
 * nearly at rest and launches it with an impulse and a torque. While the glass is excited,
 * OnUpdate adds up how far it turns, and Glass_onCollided turns that total into score and coins.
 * Lose fades out and either offers a revive when score is positive or reloads a fresh run, and
 * reviveScore carries a score into the next OnReady.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;
using TMPro;
using Five;
using Water.Items;
using System;
using Water.Flows.Views;

namespace Water.Flows {
    /// <summary>
    /// Glass gila
    /// </summary>
    public class FlipFlow : BaseFlow {
        /// <summary>
        /// Read only by OnReady, which takes it as the starting score and then sets it back to 0,
        /// so a value set before the next flow is ready continues that run.
        /// </summary>
        public static SecureInt reviveScore;

        /// <summary>
        /// Tilt in degrees from upright below which a collision counts as a landing; a larger tilt
        /// is handled as a drop to the floor.
        /// </summary>
        private const float SnapAngle = 50;

        /// <summary>
        /// Set by the first Lose that gets past its checks; it stops OnUpdate from reading input
        /// and makes later Lose calls return at once.
        /// </summary>
        private bool isLosing = false;
        private Vector3 startPosition;
        /// <summary>
        /// False until the first upright collision, which is the glass settling at the start, so
        /// that one collision never awards points.
        /// </summary>
        private bool isNotFirstSnap = false;

        /// <summary>
        /// Time.time of the last flick; Glass_onCollided ignores contacts within 0.5 s of it.
        /// </summary>
        private float lastJump;
        private float lastRotation;
        /// <summary>
        /// Total degrees turned since the last flick, used for scoring; rotationCheck counts the
        /// same turning but wraps every 360 degrees to trigger particles.
        /// </summary>
        private float rotation;
        private float rotationCheck;

        private Glass glass;
        private LidStatic lid;

        private Vector3 startMousePosition;
        /// <summary>
        /// Global Physics2D value saved by OnInitialized so OnDestroyed can restore it.
        /// </summary>
        private float maxTranslationSpeed;

        private SecureInt score;

        public override void OnItemSpawned(Item item) {
            Glass glassCasted = item as Glass;
            if (glassCasted != null) {
                this.glass = glassCasted;
                glass.gameObject.AddComponent<FlipGlass>().onCollided.AddListener(Glass_onCollided);
                glass.gameObject.AddComponent<FlipGlass>().onStick.AddListener(Glass_onCollided);
                glass.GetComponent<Rigidbody2DStopper>().onDisabled.AddListener(Glass_onDisabled);
                glass.FillWithWater();

                // Only the y of this is used later, by SnapCoroutine, to pin a landed glass back
                // to its starting height.
                startPosition = glassCasted.transform.position;

                // Create lid in front of glass
                lid = Instantiate(Resources.Load<LidStatic>("Items/LidStatic"));
                lid.transform.SetParent(item.transform);
                // The lid is a child 0.88 units above the glass origin so it travels with the
                // glass until a drop detaches it.
                lid.transform.localPosition = new Vector3(0, 0.88f);
            }
        }

        public override void OnInitialized() {
            GameController.Instance.DisableTimer();

            DrawController.Instance.SetDrawMode(DrawController.DrawMode.InvalidOnly);

            maxTranslationSpeed = Physics2D.maxTranslationSpeed;
            // The limit is global to Physics2D, which is why the old value is kept and put back in
            // OnDestroyed.
            Physics2D.maxTranslationSpeed = 5;

            AppController.Instance.LogPlayChallengeEvent();
        }

        public override void OnReady() {
            LevelController.Instance.StartSimulation();
            score = reviveScore;
            reviveScore = new SecureInt(0);
            GameController.Instance.View.As<FlipFlowView>().SetScore(score);
        }

        public override void OnDestroyed() {
            Physics2D.maxTranslationSpeed = maxTranslationSpeed;
            Pipe.ClearWaters();
        }

        public override BaseFlow.State OnUpdate() {
            if (GameController.Instance.IsRetrying || isLosing) {
                return BaseFlow.State.Progress;
            }

            // At rest means linear speed of at most 0.1 and angular speed of at most 0.1 degrees
            // per second; input and the tip-over check only run in this state.
            var isStopping = glass.rb.velocity.magnitude <= 0.1f && Mathf.Abs(glass.rb.angularVelocity) <= 0.1f;

            if (isStopping) {
                DrawController.Instance.SetDrawMode(DrawController.DrawMode.InvalidOnly);

                if (Input.GetMouseButtonDown(0)) {
                    startMousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition).ToVector2();
                    GameController.Instance.View.As<FlipFlowView>().HideTutorial();
                }

                if (Input.GetMouseButtonUp(0)) {
                    var endMousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition).ToVector2().ToVector3();
                    var direction = endMousePosition - startMousePosition;

                    // Only upward drags launch. The impulse is 2.5 times the drag, so a drag of
                    // (1, 2) world units pushes with (2.5, 5).
                    if (direction.y > 0) {
                        DrawController.Instance.SetDrawMode(DrawController.DrawMode.Disabled);

                        glass.rb.AddForce(direction * 2.5f, ForceMode2D.Impulse);

                        // Positive torque turns counterclockwise in Unity 2D, so a drag to the
                        // right spins the glass clockwise and a drag to the left spins it
                        // counterclockwise.
                        if (endMousePosition.x > startMousePosition.x) {
                            glass.rb.AddTorque(-4, ForceMode2D.Impulse);
                        } else {
                            glass.rb.AddTorque(4, ForceMode2D.Impulse);
                        }

                        glass.ForceExcited();

                        rotation = 0;
                        rotationCheck = 0;

                        lastJump = Time.time;
                    }
                }

                // DeltaAngle maps the angle into -180..180, so eulerAngles.z of 300 gives 60. A
                // glass lying at more than 75 degrees while at rest has fallen over and loses.
                var angle = Mathf.Abs(Mathf.DeltaAngle(0, glass.transform.eulerAngles.z));

                if (angle > 75) {
                    Lose();
                }
            }

            if (glass.IsExcited) {
                // DeltaAngle gives the shortest change since the last frame, and taking its
                // absolute value lets both spin directions add to the totals.
                var delta = Mathf.Abs(Mathf.DeltaAngle(lastRotation, glass.rb.rotation));
                rotation += delta;

                rotationCheck += delta;

                // Each full 360 degrees spawns particles once, and subtracting instead of zeroing
                // keeps the leftover degrees for the next turn.
                if (rotationCheck >= 360) {
                    glass.SpawnParticles();
                    rotationCheck -= 360;
                }

                lastRotation = glass.rb.rotation;
            }

            return BaseFlow.State.Progress;
        }

        public void Glass_onDisabled() {
            Lose();
        }

        public void Glass_onCollided() {
            // Contacts within 0.5 s of a flick are skipped so that the launch itself does not
            // count as a landing.
            if (Time.time - lastJump < 0.5f) {
                return;
            }

            var angle = Mathf.Abs(Mathf.DeltaAngle(0, glass.transform.eulerAngles.z));

            if (angle < SnapAngle) { // Snap bonus
                if (isNotFirstSnap) {
                    // Bonus
                    if (glass.IsExcited) {
                        GameController.Instance.StartCoroutine(SnapCoroutine());

                        // With fewer than 100 degrees turned this adds 0. For example, 380 degrees
                        // gives 1 + floor(280/360) = 1, and 470 degrees gives 1 + floor(370/360) =
                        // 2. Coins are twice this.
                        var scoreToAdd = 1 + Mathf.FloorToInt((rotation - 100) / 360);
                        score += scoreToAdd;
                        GameController.Instance.View.As<FlipFlowView>().SetScore(score);

                        var coins = 2 * scoreToAdd;

                        AppController.Instance.AddCoins(coins, "challenge_flipy_glass");

                        // The coins are credited either way; only the flying-coin effect needs the
                        // coin panel.
                        if (PanelCoins.Instance != null) {
                            CurrencyEffectController.Instance.SpawnCoins(coins, Camera.main.WorldToScreenPoint(glass.transform.position), PanelCoins.Instance);
                        }
                    }

                    // The counters reset on every upright landing after the first, even when no
                    // bonus was given.
                    rotation = 0;
                    rotationCheck = 0;
                }

                isNotFirstSnap = true;
            } else { // On drop to floor
                // On a drop the lid becomes a free body of mass 0.1 and is moved under the level,
                // so it no longer follows the glass.
                var lidRigidbody = lid.gameObject.GetComponent<Rigidbody2D>();

                if (lidRigidbody == null) {
                    lidRigidbody = lid.gameObject.AddComponent<Rigidbody2D>();
                }

                lidRigidbody.mass = 0.1f;

                lid.transform.SetParent(LevelController.Instance.transform);
                glass.ResetState();
            }
        }

        /// <summary>
        /// For 0.1 s of physics steps it holds the glass upright and still at its starting height,
        /// keeping its current x, so a landing settles instead of bouncing. It is started on
        /// GameController, so it runs on that object.
        /// </summary>
        public IEnumerator SnapCoroutine() {
            glass.ForceSmile();

            var timeLast = Time.time;

            while (Time.time - timeLast < 0.1f) {
                glass.rb.velocity = Vector3.zero;
                glass.rb.angularVelocity = 0;
                glass.rb.MoveRotation(0);

                glass.rb.MovePosition(new Vector2(glass.rb.position.x, startPosition.y));

                yield return Wait.ForFixedUpdate;
            }
        }

        /// <summary>
        /// Has no effect while a retry is in progress, after completion, or on any call after the
        /// first. Inside the fade, a positive score hides the level and shows the revive offer; a
        /// score of 0 reloads the Game scene as "flip" level 1.
        /// </summary>
        public void Lose() {
            if (GameController.Instance.IsRetrying || GameController.Instance.IsCompleted) {
                return;
            }

            if (isLosing) {
                return;
            }
            isLosing = true;

            PanelFade.Show(delegate {
                PanelFade.Hide(null);
                Pipe.ClearWaters();

                if (score.Value > 0) {
                    LevelController.Instance.gameObject.SetActive(false);
                    GameController.Instance.View.As<FlipFlowView>().ShowRevive();
                } else {
                    SceneManager.UnloadSceneAsync("Game");
                    GameController.SetGameInfo("flip", 1);
                    SceneManager.LoadScene("Game", LoadSceneMode.Additive);
                }
            });
        }
    }
}
