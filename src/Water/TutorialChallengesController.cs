using Five;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Water
{
    /// <summary>
    /// The one-time screen that introduces the challenges; skipping it closes it and goes on.
    /// </summary>
    public class TutorialChallengesController : SceneSingleton<TutorialChallengesController>
    {
        public UnityEvent onSkip = new UnityEvent();

        public void Skip()
        {
            SceneManager.UnloadSceneAsync("TutorialChallenges");
            onSkip.Invoke();
        }
    }
}
