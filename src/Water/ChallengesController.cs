/*
 * Runs the challenges menu. Start hides the fade panel and fills the labels from AppController
 * progress. Each play button checks that the chosen challenge has a valid current level, passes it
 * to GameController and swaps scenes. Every scene change runs inside a PanelFade.Show callback, so
 * the unload and load happen only after the fade has been shown.
 */
using Five;
using SceneManager = UnityEngine.SceneManagement.SceneManager;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Water
{
    public class ChallengesController : MonoBehaviour
    {
        public TMPro.TextMeshProUGUI dontDropText;
        public UnityEngine.UI.Image dontDropCompleted;
        public TMPro.TextMeshProUGUI flipText;
        public TMPro.TextMeshProUGUI turnOnText;

        private void Start()
        {
            PanelFade.Hide();

            // The current level minus one counts as the number of levels finished. For example,
            // current level 4 of 10 displays "3/10".
            this.dontDropText.text = (AppController.Instance.GetLevelCurrent("dont_drop") - 1) + "/" + AppController.Instance.GetLevelCount("dont_drop");
            this.dontDropCompleted.gameObject.SetActive(AppController.Instance.IsChallengeCompleted("dont_drop"));
            // The flip challenge shows only the stars earned on its level 1, not a progress
            // fraction.
            this.flipText.text = AppController.Instance.GetLevelStars("flip", 1).ToString();
            this.turnOnText.text = (AppController.Instance.GetLevelCurrent("turn_on") - 1) + "/" + AppController.Instance.GetLevelCount("turn_on");
        }

        public void PlayDontDropMe()
        {
            this.InitLevel("dont_drop");
            this.LoadGame();
        }

        public void PlayFlippyGlass()
        {
            this.InitLevel("flip");
            this.LoadGame();
        }

        public void PlayTurnMeOn()
        {
            this.InitLevel("turn_on");
            this.LoadGame();
        }

        private void InitLevel(string levelClass)
        {
            // After the last level, the current level is past the count. Here it wraps back to 1,
            // so 11 of 10 becomes level 1 before being handed to the game.
            if (AppController.Instance.GetLevelCurrent(levelClass) > AppController.Instance.GetLevelCount(levelClass))
            {
                AppController.Instance.ChooseLevel(levelClass, 1L);
            }

            // The level is re-read after the possible reset, so GameController never receives a
            // level beyond the count.
            GameController.SetGameInfo(levelClass, AppController.Instance.GetLevelCurrent(levelClass));
        }

        public void LoadGame()
        {
            PanelFade.Show(() =>
            {
                SceneManager.UnloadSceneAsync("Challenges");
                // Game is loaded additively, so other loaded scenes stay while Challenges is
                // unloaded.
                SceneManager.LoadScene("Game", LoadSceneMode.Additive);
            });
        }

        public void Home()
        {
            // Input stays off during the fade and is restored inside the callback before the scene
            // is unloaded.
            Albeza.AlbezaController.Instance.DisableInput();

            PanelFade.Show(() =>
            {
                Albeza.AlbezaController.Instance.EnableInput();

                SceneManager.UnloadSceneAsync("Challenges");

                MainController.Instance.Start();
            });
        }
    }
}
