using UnityEngine;

namespace Five
{
    /// <summary>Marks the full-screen input blocker; its object is active while input is disabled.</summary>
    public class Touchable : MonoBehaviour
    {
    }
}
