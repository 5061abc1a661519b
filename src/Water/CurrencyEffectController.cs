/*
 * Starts one coroutine per call, which moves a single icon tinted with the given colour from a
 * world point to the panel over duration seconds, whatever the amount. The panel's pending value
 * is lowered only when that flight ends.
 */
using System.Collections;
using Five;
using UnityEngine;
using UnityEngine.UI;

namespace Water
{
    /// <summary>
    /// Flies a coin or hint icon from a screen point to a currency panel; when it lands the panel
    /// stops holding back that amount (its valueToBeAdded).
    /// </summary>
    public class CurrencyEffectController : Singleton<CurrencyEffectController>
    {
        public Image coinPrefab;
        public Image hintPrefab;
        public float duration = 0.6f;

        public void SpawnCoins(int amount, Vector3 position, PanelCoins panel)
        {
            SpawnCoins(amount, position, panel, Color.white);
        }

        public void SpawnCoins(int amount, Vector3 position, PanelCoins panel, Color color)
        {
            Spawn(coinPrefab, amount, position, panel, color);
        }

        public void SpawnHints(int amount, Vector3 position, PanelHints panel)
        {
            SpawnHints(amount, position, panel, Color.white);
        }

        public void SpawnHints(int amount, Vector3 position, PanelHints panel, Color color)
        {
            Spawn(hintPrefab, amount, position, panel, color);
        }

        private void Spawn(Image prefab, int amount, Vector3 position, PanelCurrency panel, Color color)
        {
            // A missing panel, or an amount of zero or less, starts nothing.
            if (panel != null && amount > 0)
            {
                StartCoroutine(FlyCoroutine(prefab, amount, position, panel, color));
            }
        }

        private IEnumerator FlyCoroutine(Image prefab, int amount, Vector3 from, PanelCurrency panel, Color color)
        {
            // Created under the panel's parent, so the icon sits in the same UI hierarchy as the
            // panel.
            var icon = Instantiate(prefab, panel.transform.parent);
            icon.color = color;

            // The loop stops early if the panel is destroyed mid-flight. Because the last frame's
            // lerp stays just short of 1, the icon is removed slightly before it reaches the
            // panel.
            for (float time = 0; time < duration && panel != null; time += Time.deltaTime)
            {
                icon.transform.position = Vector3.Lerp(from, panel.transform.position, time / duration);
                yield return null;
            }

            Destroy(icon.gameObject);
            if (panel != null)
            {
                // Clamped at zero: with 50 pending, landing 30 leaves 20, and landing 80 leaves 0.
                panel.valueToBeAdded = System.Math.Max(0, panel.valueToBeAdded - amount);
            }
        }
    }
}
