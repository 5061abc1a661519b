// Stand-in for the Facebook Unity SDK (namespace Facebook.Unity): Init completes at once, app
// events print with their parameters.
using System;
using System.Collections.Generic;
using UnityStubs;

namespace Facebook.Unity
{
    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Action onInitComplete = null)
        {
            SdkLog.Print("FB", "Init");
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        /// <summary>
        /// ActivateApp and LogAppEvent print even before Init; the Facebook SDK throws when they
        /// run before FB.Init.
        /// </summary>
        public static void ActivateApp() => SdkLog.Print("FB", "ActivateApp");

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
            => SdkLog.Print("FB", $"LogAppEvent {logEvent} {valueToSum} {SdkLog.Json(parameters)}");
    }

    public static class AppEventName
    {
        public const string AchievedLevel = "fb_mobile_level_achieved";
    }

    public static class AppEventParameterName
    {
        public const string Level = "fb_level";
    }
}
