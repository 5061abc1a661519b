/*
 * Scene-scoped singleton component for the main UI, whose Start does nothing.
 */
using UnityEngine;
using Five;

namespace Albeza.UI
{
    public class MainController : SceneSingleton<MainController>
    {
        void Start()
        {
        }
    }
}
