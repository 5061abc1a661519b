/*
 * Drives the HUD of a turn-on level: the level counter, the power bar and a countdown panel.
 * Initialize writes the "current/total" text and empties the bar. Update sets the countdown
 * panel's visibility every frame from GameController and LevelController state. OnCompleted starts
 * a coroutine that blocks input for one second and then calls Gacha.
 */
using System.Collections;
using UnityEngine;
using Five;
using Albeza;
using TMPro;
using UnityEngine.UI;

namespace Water.Flows.Views
{
    public class TurnOnFlowView : BaseFlowView
    {
        public TextMeshProUGUI levelText;

        public RectTransform panelTimer;
        public TextMeshProUGUI panelTimerText;

        public Slider powerBar;

        public override void Initialize()
        {
            // The total comes from the "turn_on" level count, so level 3 of 40 shows "3/40".
            levelText.text = SceneSingleton<GameController>.Instance.CurrentLevel + "/" + Singleton<AppController>.Instance.GetLevelCount("turn_on");

            powerBar.value = 0;
        }

        public void UpdateTimer(float time)
        {
            // The panel is only activated when it is hidden, so repeated calls just refresh the
            // text.
            if (!panelTimer.gameObject.activeSelf)
            {
                panelTimer.gameObject.SetActive(true);
            }
            // CeilToInt rounds up, so 2.1 seconds left shows "3".
            panelTimerText.text = Mathf.CeilToInt(time).ToString();
        }

        public void HideTimer()
        {
            panelTimer.gameObject.SetActive(false);
        }

        public override void OnCompleted()
        {
            StartCoroutine(ResultCoroutine());
        }

        private IEnumerator ResultCoroutine()
        {
            // Input stays off through the one-second pause and is turned back on before Gacha
            // runs.
            Singleton<AlbezaController>.Instance.DisableInput();

            yield return Wait.For(1f);

            Singleton<AlbezaController>.Instance.EnableInput();

            Gacha();
        }

        void Update()
        {
            // All three conditions must hold: time has fallen to SimulationMinResetDuration or
            // below, the level is simulated, and it is not finished. With a threshold of 5 and 4.2
            // seconds left, the panel shows "5". A change made by UpdateTimer or HideTimer lasts
            // only until this check runs on the next frame.
            if(SceneSingleton<GameController>.Instance.TimeRemaining <= SceneSingleton<GameController>.Instance.SimulationMinResetDuration && 
                SceneSingleton<LevelController>.Instance.IsSimulated && 
                !SceneSingleton<LevelController>.Instance.IsFinished) 
            {
                panelTimer.gameObject.SetActive(true);
                panelTimerText.text = Mathf.CeilToInt(SceneSingleton<GameController>.Instance.TimeRemaining).ToString();
            } 
            else 
            {
                panelTimer.gameObject.SetActive(false);
            }
        }
    }
}
