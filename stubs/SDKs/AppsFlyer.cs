// Stand-in for the AppsFlyer Unity plugin (namespace AppsFlyerSDK): every call prints with its
// payload; the AppsFlyer id is made once per install and kept in PlayerPrefs.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityStubs;

namespace AppsFlyerSDK
{
    public static class AppsFlyer
    {
        const string IdKey = "AppsFlyerId";

        static void Print(string text) => SdkLog.Print("AppsFlyer", text);

        public static void initSDK(string devKey, string appId) => Print($"initSDK devKey={devKey} appId={appId}");
        public static void startSDK() => Print("startSDK");

        public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
            => Print($"trackRichEvent {eventName} {SdkLog.Json(eventValues)}");

        public static void setDeviceTrackingDisabled(bool state) => Print($"setDeviceTrackingDisabled {state}");
        /// <summary>
        /// This only prints, and later calls go on printing as before, whereas in AppsFlyer
        /// stopTracking(true) stops all tracking until it is called with false.
        /// </summary>
        public static void stopTracking(bool isTrackingStopped) => Print($"stopTracking {isTrackingStopped}");
        public static void setCollectAndroidID(bool isCollect) => Print($"setCollectAndroidID {isCollect}");
        public static void setCollectIMEI(bool isCollect) => Print($"setCollectIMEI {isCollect}");
        public static void updateServerUninstallToken(string token) => Print($"updateServerUninstallToken {token}");

        public static void validateReceipt(string publicKey, string purchaseData, string signature, string price,
            string currency, Dictionary<string, string> additionalParameters)
            => Print($"validateReceipt price={price} currency={currency} data={purchaseData} signature={signature} {SdkLog.Json(additionalParameters)}");

        /// <summary>The install's id: "&lt;milliseconds at first use&gt;-&lt;random digits&gt;".</summary>
        public static string getAppsFlyerId()
        {
            string id = PlayerPrefs.GetString(IdKey);
            if (string.IsNullOrEmpty(id))
            {
                id = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + "-" + (long)(new System.Random().NextDouble() * 1e18);
                PlayerPrefs.SetString(IdKey, id);
                PlayerPrefs.Save();
            }
            return id;
        }
    }
}
