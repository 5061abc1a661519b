using UnityEngine;
using UnityEngine.SceneManagement;

namespace Water
{
    /// <summary>
    /// The one-time screen that explains the stars; closing it lets the level go on.
    /// </summary>
    public class TutorialStarsController : MonoBehaviour
    {
        public void Close()
        {
            SceneManager.UnloadSceneAsync("TutorialStars");
        }
    }
}
