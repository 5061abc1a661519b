// Stand-in for the MoPub Unity SDK (global MoPub, MoPubAndroid, MoPubManager): initialized by the
// game's launcher; GDPR applies only when ForceGdprApplicable was called. The game's ad unit lists
// are empty, so nothing ever loads: requests and shows print and do nothing else, except
// ShowRewardedVideo, which hands on to the rewarded-video service (GalriTraUtils).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityStubs;

public class MoPub
{
    public enum AdPosition
    {
        TopCenter,
        BottomCenter
    }

    public class SdkConfiguration
    {
        public string AdUnitId;
        public MediationSetting[] MediationSettings;
    }

    /// <summary>Settings handed to one mediated network: a dictionary of values.</summary>
    public class MediationSetting : Dictionary<string, object>
    {
        public readonly string AdVendor;

        public MediationSetting(string adVendor) { AdVendor = adVendor; }

        public class AdMob : MediationSetting
        {
            public AdMob() : base("AdMob") { }
        }
    }

    public static class Consent
    {
        public enum Status
        {
            Unknown,
            Denied,
            Consented
        }
    }
}

public static class MoPubAndroid
{
    static bool gdprForced;
    static MoPub.Consent.Status consent = MoPub.Consent.Status.Unknown;

    static void Print(string text) => SdkLog.Print("MoPub", text);
    static string List(string[] ids) => "[" + string.Join(", ", ids ?? new string[0]) + "]";

    public static bool IsSdkInitialized { get; private set; }

    /// <summary>Null until the SDK is initialized; then true only when ForceGdprApplicable was called.</summary>
    public static bool? IsGdprApplicable => IsSdkInitialized ? gdprForced : (bool?)null;

    /// <summary>
    /// IsSdkInitialized becomes true during this call, whereas in MoPub initialization completes
    /// later, asynchronously.
    /// </summary>
    public static void InitializeSdk(MoPub.SdkConfiguration config)
    {
        var settings = (config.MediationSettings ?? new MoPub.MediationSetting[0])
            .Select(s => s.AdVendor + SdkLog.Json(s));
        Print($"InitializeSdk adUnit={config.AdUnitId} mediation=[{string.Join(", ", settings)}]");
        IsSdkInitialized = true;
    }

    public static void ForceGdprApplicable()
    {
        Print("ForceGdprApplicable");
        gdprForced = true;
    }

    public static void LoadInterstitialPluginsForAdUnits(string[] adUnitIds) => Print("LoadInterstitialPluginsForAdUnits " + List(adUnitIds));
    public static void LoadRewardedVideoPluginsForAdUnits(string[] adUnitIds) => Print("LoadRewardedVideoPluginsForAdUnits " + List(adUnitIds));
    public static void LoadBannerPluginsForAdUnits(string[] adUnitIds) => Print("LoadBannerPluginsForAdUnits " + List(adUnitIds));

    public static void RequestInterstitialAd(string adUnitId) => Print("RequestInterstitialAd " + adUnitId);
    public static void ShowInterstitialAd(string adUnitId) => Print("ShowInterstitialAd " + adUnitId);
    public static void RequestRewardedVideo(string adUnitId) => Print("RequestRewardedVideo " + adUnitId);
    /// <summary>
    /// This is always false, even when the rewarded-video service has a video ready, whereas in
    /// MoPub it is true once a rewarded ad for that unit has loaded.
    /// </summary>
    public static bool HasRewardedVideo(string adUnitId) => false;
    public static void CreateBanner(string adUnitId, MoPub.AdPosition position) => Print($"CreateBanner {adUnitId} {position}");
    public static void DestroyBanner(string adUnitId) => Print("DestroyBanner " + adUnitId);

    /// <summary>
    /// This shows through GalriTraUtils whatever the unit and without any prior request, and raises
    /// none of MoPubManager's rewarded events; in MoPub a show needs an ad already loaded for that
    /// unit.
    /// </summary>
    public static void ShowRewardedVideo(string adUnitId)
    {
        Print("ShowRewardedVideo " + adUnitId);
        if (GalriTraUtils.THIS == null)
        {
            Print("no rewarded-video service");
            return;
        }
        GalriTraUtils.THIS.ShowVideo(adUnitId);
    }

    public static class PartnerApi
    {
        public static void GrantConsent() => SetConsent(MoPub.Consent.Status.Consented, "GrantConsent");
        public static void RevokeConsent() => SetConsent(MoPub.Consent.Status.Denied, "RevokeConsent");

        static void SetConsent(MoPub.Consent.Status status, string call)
        {
            Print("PartnerApi." + call);
            if (status == consent) return;
            var old = consent;
            consent = status;
            MoPubManager.RaiseConsentStatusChanged(old, status, status == MoPub.Consent.Status.Consented);
        }
    }
}

/// <summary>MoPub's callbacks. With no ad units nothing loads, so only consent changes are raised.</summary>
public static class MoPubManager
{
    public static event Action<string> OnInterstitialLoadedEvent;
    public static event Action<string> OnInterstitialShownEvent;
    public static event Action<string> OnInterstitialDismissedEvent;
    public static event Action<string> OnRewardedVideoShownEvent;
    public static event Action<string> OnRewardedVideoExpiredEvent;
    public static event Action<string, float> OnAdLoadedEvent;
    public static event Action<MoPub.Consent.Status, MoPub.Consent.Status, bool> OnConsentStatusChangedEvent;

    internal static void RaiseConsentStatusChanged(MoPub.Consent.Status oldStatus, MoPub.Consent.Status newStatus, bool canCollectPersonalInfo)
    {
        SdkLog.Print("MoPub", $"OnConsentStatusChangedEvent {oldStatus} -> {newStatus}");
        OnConsentStatusChangedEvent?.Invoke(oldStatus, newStatus, canCollectPersonalInfo);
    }
}
