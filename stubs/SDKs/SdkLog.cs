// Shared by the third-party SDK stand-ins in this folder: prints a call the way each stand-in
// reports it ("[Name] call payload"). Not a stand-in for anything itself.
using System.Collections;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace UnityStubs
{
    internal static class SdkLog
    {
        public static void Print(string sdk, string text) => Debug.Log("[" + sdk + "] " + text);

        /// <summary>A payload dictionary as JSON ({} when null).</summary>
        public static string Json(IDictionary payload)
        {
            if (payload == null) return "{}";
            var plain = payload.Keys.Cast<object>().ToDictionary(k => k.ToString(), k => payload[k]);
            return JsonSerializer.Serialize(plain);
        }
    }
}
