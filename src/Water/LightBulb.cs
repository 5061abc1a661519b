/*
 * Holds three face sprites and swaps the renderer's sprite to one of them on each Force call; it
 * keeps no state of its own, so the last call wins.
 */
using UnityEngine;

namespace Water
{
    namespace Items
    {
        /// <summary>
        /// Bulb whose face follows the power reaching it.
        /// </summary>
        public class LightBulb : Item
        {
            public SpriteRenderer face;
            public Sprite faceSad;
            public Sprite faceExcited;
            public Sprite faceHappy;

            public void ForceSad()
            {
                face.sprite = faceSad;
            }

            public void ForceExcited()
            {
                face.sprite = faceExcited;
            }

            public void ForceHappy()
            {
                face.sprite = faceHappy;
            }
        }
    }
}
