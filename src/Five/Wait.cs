/*
 * Shares single end-of-frame and fixed-update yield objects so coroutines reuse them; For creates
 * a new WaitForSeconds on each call.
 */
using UnityEngine;

namespace Five
{
    /// <summary>Yield values for coroutines.</summary>
    public static class Wait
    {
        public static readonly WaitForEndOfFrame ForEndOfFrame = new WaitForEndOfFrame();
        public static readonly WaitForFixedUpdate ForFixedUpdate = new WaitForFixedUpdate();

        public static WaitForSeconds For(float seconds)
        {
            return new WaitForSeconds(seconds);
        }
    }
}
