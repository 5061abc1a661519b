using Five;
using UnityEngine;

namespace Water
{
    /// <summary>
    /// The camera that draws the water; its colour is the equipped water cosmetic.
    /// </summary>
    public class WaterCamera : SceneSingleton<WaterCamera>
    {
        public Color color;

        public void SetColor(Color color)
        {
            this.color = color;
        }
    }
}
