using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppsFlyerSDK;
using Facebook.Unity;
using Firebase.Messaging;
using Five;
using Five.Module;
using Five.Module.Launcher;
using Albeza.UI;
#if UNITY_IOS && !UNITY_EDITOR
#endif
#if UNITY_ANDROID || UNITY_IPHONE
using MoPubBase = MoPub;
#endif
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using Debug = UnityEngine.Debug;
using PerformanceReporting =
    UnityEngine.Analytics.PerformanceReporting; // bypass Directory.PerformanceReporting.enabled errors

namespace Albeza
{
    public sealed class AlbezaController : Singleton<AlbezaController>, ISwrvePushNotificationListener
    {
        #region Events

        [Serializable] public class ButtonExClickedEvent : UnityEvent<Transform> { }

        [Serializable] public class NotificationEvent : UnityEvent<object> { }

        #endregion

        #region Enums

        public enum InterstitialMethod
        {
            Counter,
            Timer
        }

        public enum IAPType
        {
            Consumable,
            NonConsumable
        }

        public enum BannerAdPosition
        {
            Bottom,
            Top
        }

        public enum SessionState
        {
            Uninitialized,
            Started,
            Closed
        }

        #endregion

        #region Struct

        [Serializable]
        public struct IAPItem
        {
            public string id;
            public IAPType type;
        }

        #endregion

        #region Constants

        private const string PrefsMuteMusic = "mute";
        private const string PrefsMuteSFX = "mute_sfx";
        private const string PrefsVibration = "vibration";
        private const string PrefsRemoveAds = "remove_ads";
        private const string PrefsUserLaunchDay = "user_launch_day";
        private const string PrefsGDPRConsentConfirmed = "gdpr_consent_confirmed";
        private const string PrefsGDPRAnalytics = "gdpr_analytics";
        private const string PrefsGDPRAds = "gdpr_ads";

        #endregion

        #region Static & read-only variables

        private static string IAPRemoveAds = "";

        private static bool isReady = false;
        private static bool isEzLauncherReady = false;

        #endregion

        #region Non-public variables

        private bool isSecurePrefsLoaded = false;

        private Touchable inputBlocker;

        private int interstitialAdCounter = -1; // Make sure first interstitial ad will be display
        private float interstitialAdLastShown = -1f;

        private SessionState currentSessionState = SessionState.Uninitialized;

        private List<Product> iapValidationQueue = new List<Product>();

        private bool isInterstitialAdAvailable;
        private bool isRewardedAdAvailable;
        private bool isBannerAdLoaded;
        private bool isWatchingAd;

        private Action rewardedAdCallback;
        private string rewardedAdSource;

        private string moPubBannerAdId;
        private bool isPushNotificationRegistered;

        private bool gdprApplicableChecked;
        private bool isAllowedToPreloadAds;

        private List<ILauncher> launchers = new List<ILauncher>();

        private SwrveLauncher swrveLauncher;
        private MoPubLauncher moPubLauncher;
        private AppsFlyerLauncher appsFlyerLauncher;
        private IAPLauncher iapLauncher;
        private FirebaseLauncher firebaseLauncher;
        private AppLovinLauncher appLovinLauncher;
        private FacebookLauncher facebookLauncher;

        #endregion

        #region Inspector variables

        [Header("SecurePrefs")] public string securePrefsFilename = "save.dat";
        public string securePrefsKey;
        public string securePrefsSerializeKey;

        [Header("AudioClips")] public AudioClip soundClick;

        [Header("Default Settings")] public InterstitialMethod interstitialMethod;

        public int interstitialRepeat = 3;
        public float interstitialDelay = 60;

        public BannerAdPosition bannerAdPosition;

        public IAPItem[] iapItems;

        public bool forceGDPR;

        #endregion

        #region Events

        [Header("Events")]
        public UnityEvent onSecurePrefsInitialized = new UnityEvent();

        public ButtonExClickedEvent onButtonExClicked = new ButtonExClickedEvent();

        public NotificationEvent onPushNotificationReceived = new NotificationEvent();
        public NotificationEvent onPushNotificationOpened = new NotificationEvent();

        public UnityEvent onShouldShowGDPRConsent = new UnityEvent();
        public UnityEvent onSDKInitialized = new UnityEvent();

        public UnityEvent onRemoteVarsUpdated = new UnityEvent();

        #endregion

        #region Public static read-only variables

        public static bool IsReady
        {
            get { return isReady; }
        }

        #endregion

        #region Public read-only variables

        public string PersistentDataPath
        {
            get
            {
                string path = string.Empty;

                path = PlayerPrefs.GetString("persistentDataPath");
                if (string.IsNullOrEmpty(path))
                {
                    path = Application.persistentDataPath;
                    PlayerPrefs.SetString("persistentDataPath", path);
                    PlayerPrefs.Save();
                }

                return path;
            }
        }

        public bool IsMuted
        {
            get { return SecurePrefs.GetBool(PrefsMuteMusic); }
        }

        public bool IsSFXMuted
        {
            get { return SecurePrefs.GetBool(PrefsMuteSFX); }
        }

        public bool IsVibrationEnabled
        {
            get { return SecurePrefs.GetBool(PrefsVibration); }
        }

        public bool HasRemoveAds
        {
            get { return SecurePrefs.GetBool(PrefsRemoveAds); }
        }

        public string RemoveAdsPrice
        {
            get
            {
                return IAPManager.Instance.GetProductCompletePrice(IAPRemoveAds);
            }
        }

        public bool IsRewardedAdAvailable
        {
            get
            {
                bool available = false;
                for (int i = 0; i < AlbezaSettings.MoPubRewardedAdIds.Length; i++)
                {
                    if (MoPubAndroid.HasRewardedVideo(AlbezaSettings.MoPubRewardedAdIds[i]))
                    {
                        available = true;
                        break;
                    }
                }

                isRewardedAdAvailable = available;

                return isRewardedAdAvailable;
            }
        }

        public bool IsInterstitialAdAvailable
        {
            get { return isInterstitialAdAvailable; }
        }

        public bool IsBannerAdLoaded
        {
            get { return isBannerAdLoaded; }
        }

        public bool AnalyticsConsent
        {
            get { return SecurePrefs.GetBool(PrefsGDPRAnalytics); }
        }

        public bool AdsConsent
        {
            get { return SecurePrefs.GetBool(PrefsGDPRAds); }
        }

        public bool IsGDPRConsentConfirmed
        {
            get { return SecurePrefs.GetBool(PrefsGDPRConsentConfirmed); }
        }

        public bool? IsGDPRApplicable
        {
            get
            {
                if (MoPubAndroid.IsSdkInitialized)
                {
                    return MoPubAndroid.IsGdprApplicable;
                }

                return null;
            }
        }

        public bool IsAllowedToPreloadAds
        {
            get { return isAllowedToPreloadAds; }
        }

        #endregion

        private void Reset()
        {
        }

        protected override void Awake()
        {
            base.Awake();
            if (Instance != this) return;

            isReady = true;

            Application.targetFrameRate = 60;
            IAPRemoveAds = $"{Application.identifier}.ads.remove";

            // Setup SecurePrefs
            SecurePrefs.Init(securePrefsKey, securePrefsSerializeKey);
            string path = Path.Combine(PersistentDataPath, securePrefsFilename);
            if (File.Exists(path))
            {
                try
                {
                    SecurePrefs.Deserialize(File.ReadAllBytes(path));
                }
                catch (Exception ex)
                {
                    Debug.LogError("Error parsing save file: " + ex.Message);
                }
            }

            isSecurePrefsLoaded = true;

            // Setup defaults
            if (!SecurePrefs.HasKey(PrefsMuteMusic))
            {
                SecurePrefs.SetBool(PrefsMuteMusic, false);
                SecurePrefs.SetBool(PrefsMuteSFX, false);
                SecurePrefs.SetBool(PrefsVibration, true);
            }

            if (IsMuted)
            {
                AudioManager.Instance.MuteMusic();
            }

            if (IsSFXMuted)
            {
                AudioManager.Instance.MuteSFX();
            }

            onSecurePrefsInitialized.Invoke();

            RemoteVars.Add("ads", "interstitial_repeat", interstitialRepeat);
            RemoteVars.Add("ads", "interstitial_delay", interstitialDelay);

            // Setup events
            IAPManager.Instance.customReceiptValidation += CustomReceiptValidation;
            IAPManager.Instance.onReceiptValidated += OnReceiptValidated;
            IAPManager.Instance.onPurchaseFailed += OnPurchaseFailed;

            EnableInput();
            ButtonRemoveAds.UpdateUI();

            Tracker.InitializeSession();
            Tracker.isReadyValidation += () => isEzLauncherReady;
            Tracker.onEventLogged += (eventId, payload) =>
            {
                if (!AnalyticsConsent) return;

                if (SwrveLauncher.IsSDKInitialized && !eventId.StartsWith("unlockLevel"))
                {
                    SwrveComponent.Instance.SDK.NamedEvent(eventId, payload);
                }

                if (AppsFlyerLauncher.IsLaunched)
                {
                    if (eventId == "ui.gameplayReady")
                    {
                        if (currentSessionState == SessionState.Uninitialized)
                        {
                            AppsFlyer.trackRichEvent("sessionStart", new Dictionary<string, string>());
                            Debug.Log("ALBEZA: New session started.");
                        }

                        currentSessionState = SessionState.Started;
                    }
                    else if (eventId == "player.watchVideo")
                    {
                        string source = payload["watchVideoSource"];

                        long order = Tracker.GetOrder("watchVideoOrder");

                        if (source == "interstitial")
                        {
                            AppsFlyer.trackRichEvent("interstitialVideo", new Dictionary<string, string>());

                            switch (order)
                            {
                                case 1:
                                    AppsFlyer.trackRichEvent("interstitialVideo.1times",
                                        new Dictionary<string, string>());
                                    break;
                                case 5:
                                    AppsFlyer.trackRichEvent("interstitialVideo.5times",
                                        new Dictionary<string, string>());
                                    break;
                                case 10:
                                    AppsFlyer.trackRichEvent("interstitialVideo.10times",
                                        new Dictionary<string, string>());
                                    break;
                                case 15:
                                    AppsFlyer.trackRichEvent("interstitialVideo.15times",
                                        new Dictionary<string, string>());
                                    break;
                                case 20:
                                    AppsFlyer.trackRichEvent("interstitialVideo.20times",
                                        new Dictionary<string, string>());
                                    break;
                                case 30:
                                    AppsFlyer.trackRichEvent("interstitialVideo.30times",
                                        new Dictionary<string, string>());
                                    break;
                                case 40:
                                    AppsFlyer.trackRichEvent("interstitialVideo.40times",
                                        new Dictionary<string, string>());
                                    break;
                                case 50:
                                    AppsFlyer.trackRichEvent("interstitialVideo.50times",
                                        new Dictionary<string, string>());
                                    break;
                            }
                        }
                        else
                        {
                            AppsFlyer.trackRichEvent("watchVideo", new Dictionary<string, string>());

                            switch (order)
                            {
                                case 1:
                                    AppsFlyer.trackRichEvent("watchVideo.1times", new Dictionary<string, string>());
                                    break;
                                case 5:
                                    AppsFlyer.trackRichEvent("watchVideo.5times", new Dictionary<string, string>());
                                    break;
                                case 10:
                                    AppsFlyer.trackRichEvent("watchVideo.10times", new Dictionary<string, string>());
                                    break;
                                case 15:
                                    AppsFlyer.trackRichEvent("watchVideo.15times", new Dictionary<string, string>());
                                    break;
                                case 20:
                                    AppsFlyer.trackRichEvent("watchVideo.20times", new Dictionary<string, string>());
                                    break;
                                case 30:
                                    AppsFlyer.trackRichEvent("watchVideo.30times", new Dictionary<string, string>());
                                    break;
                                case 40:
                                    AppsFlyer.trackRichEvent("watchVideo.40times", new Dictionary<string, string>());
                                    break;
                                case 50:
                                    AppsFlyer.trackRichEvent("watchVideo.50times", new Dictionary<string, string>());
                                    break;
                            }
                        }
                    }
                    else if (eventId.StartsWith("IAP."))
                    {
                        AppsFlyer.trackRichEvent(eventId, new Dictionary<string, string>
                        {
                            { "af_currency", payload["iapCurrency"] },
                            { "af_revenue", "0" },
                            { "af_quantity", "1" }
                        });
                    }
                    else if (eventId.StartsWith("unlockLevel"))
                    {
                        AppsFlyer.trackRichEvent(eventId, new Dictionary<string, string>());
                    }
                }

                // Retention day
                long playTimeDay = Tracker.PlayTimeTotal / 864000000000L; // 1 day = 864 000 000 000 ticks
                long userLaunchDay = SecurePrefs.GetLong(PrefsUserLaunchDay);
                if (playTimeDay != userLaunchDay)
                {
                    if (AppsFlyerLauncher.IsLaunched)
                    {
                        if (playTimeDay >= 1 && playTimeDay <= 3)
                        {
                            switch (playTimeDay - 1)
                            {
                                case 0:
                                    AppsFlyer.trackRichEvent("retained.1day", new Dictionary<string, string>());
                                    break;
                                case 2:
                                    AppsFlyer.trackRichEvent("retained.3day", new Dictionary<string, string>());
                                    break;
                            }
                        }
                        else
                        {
                            switch (playTimeDay)
                            {
                                case 7:
                                    AppsFlyer.trackRichEvent("retained.7day", new Dictionary<string, string>());
                                    break;
                                case 14:
                                    AppsFlyer.trackRichEvent("retained.14day", new Dictionary<string, string>());
                                    break;
                                case 30:
                                    AppsFlyer.trackRichEvent("retained.30day", new Dictionary<string, string>());
                                    break;
                                case 60:
                                    AppsFlyer.trackRichEvent("retained.60day", new Dictionary<string, string>());
                                    break;
                                case 90:
                                    AppsFlyer.trackRichEvent("retained.90day", new Dictionary<string, string>());
                                    break;
                            }
                        }
                    }

                    SecurePrefs.SetLong(PrefsUserLaunchDay, playTimeDay);
                }
            };
            Tracker.onUserPropertiesUpdated += userProperties =>
            {
                if (!AnalyticsConsent) return;
                
                if (AppsFlyerLauncher.IsLaunched)
                {
                    userProperties["user.appsflyerID"] = AppsFlyer.getAppsFlyerId();
                }
            };
            Tracker.onUserPropertiesReady += userProperties =>
            {
                if (!AnalyticsConsent) return;
                
                if (SwrveLauncher.IsSDKInitialized)
                {
                    SwrveComponent.Instance.SDK.UserUpdate(userProperties);
                }
            };

            // Setup launchers
            iapLauncher = new IAPLauncher().SetListener(IAPManager.Instance)
                .AddProduct(IAPRemoveAds, ProductType.NonConsumable);
            Debug.LogError("------" + IAPRemoveAds);
            for (int i = 0; i < iapItems.Length; i++)
            {
                iapLauncher.AddProduct(iapItems[i].id,
                    iapItems[i].type != IAPType.Consumable ? ProductType.NonConsumable : ProductType.Consumable);
                Debug.LogError("------" + iapItems[i].id);
            }

            swrveLauncher = new SwrveLauncher(AlbezaSettings.SwrveAppId, AlbezaSettings.SwrveApiKey,
                new SwrveConfig
                {
                    PushNotificationEnabled = true, AndroidPushProvider = AndroidPushProvider.GOOGLE_FIREBASE, AndroidPushNotificationTitle = Application.productName
                },
                this, () =>
                {
                    RemoteVars.Load((collection, id, defaultValue) =>
                        SwrveComponent.Instance.SDK.ResourceManager.GetResourceAttribute(collection, id, defaultValue));
                    onRemoteVarsUpdated.Invoke();
                });
            List<string> mopubBannerAdIds = new List<string>();
            if (AlbezaSettings.MoPubBannerAdIds.Length == 1)
            {
                moPubBannerAdId = AlbezaSettings.MoPubBannerAdIds[0];
            }
            else if (AlbezaSettings.MoPubBannerAdIds.Length == 2)
            {
                if (IsTablet())
                {
                    moPubBannerAdId = AlbezaSettings.MoPubBannerAdIds[1];
                }
                else
                {
                    moPubBannerAdId = AlbezaSettings.MoPubBannerAdIds[0];
                }
            }

            if (!string.IsNullOrEmpty(moPubBannerAdId)) mopubBannerAdIds.Add(moPubBannerAdId);
            MoPubBase.MediationSetting.AdMob adMobSetting = new MoPubBase.MediationSetting.AdMob();
            adMobSetting.Add("npa", AdsConsent ? 0 : 1);
            moPubLauncher = new MoPubLauncher()
                .LoadInterstitialAdUnits(AlbezaSettings.MoPubInterstitialAdIds)
                .LoadRewardedVideoAdUnits(AlbezaSettings.MoPubRewardedAdIds)
                .LoadBannerAdUnits(mopubBannerAdIds.ToArray())
                .AddMediationSetting(adMobSetting);
            if (forceGDPR)
            {
                moPubLauncher.ForceGdprApplicable();
            }

            appsFlyerLauncher = new AppsFlyerLauncher("com.bowarrow.stickman", "YOUR_APPSFLYER_DEV_KEY");
            firebaseLauncher = new FirebaseLauncher();
            appLovinLauncher = new AppLovinLauncher(AlbezaSettings.AppLovinSDKKey);
            facebookLauncher = new FacebookLauncher();

            AddLauncher(moPubLauncher);
            AddLauncher(appLovinLauncher);
            AddLauncher(facebookLauncher);
            AddLauncher(iapLauncher);

            // Setup ad events

            // MoPub events
            MoPubManager.OnInterstitialDismissedEvent += MoPubManager_OnInterstitialDismissedEvent;
            MoPubManager.OnInterstitialLoadedEvent += MoPubManager_OnInterstitialLoadedEvent;
            MoPubManager.OnInterstitialShownEvent += MoPubManager_OnInterstitialShownEvent;
            MoPubManager.OnRewardedVideoExpiredEvent += MoPubManager_OnRewardedVideoExpiredEvent;
            MoPubManager.OnRewardedVideoShownEvent += MoPubManager_OnRewardedVideoShownEvent;
            MoPubManager.OnAdLoadedEvent += MoPubManager_OnAdLoadedEvent;
            MoPubManager.OnConsentStatusChangedEvent += MoPubManager_OnConsentStatusChangedEvent;
            //events ads
            GalriTraUtils.THIS.acVideoLoaded += MoPubManager_OnRewardedVideoLoadedEvent;
            GalriTraUtils.THIS.acVideoLoadFailed += MoPubManager_OnRewardedVideoFailedEvent;
            GalriTraUtils.THIS.acVideoClosed += MoPubManager_OnRewardedVideoClosedEvent;
            GalriTraUtils.THIS.acVideoRewarded += MoPubManager_OnRewardedVideoReceivedRewardEvent;

            // Launcher events
            
            EzLauncher.onProgress += (p =>
            {
                if (p == 1f)
                {
                    // Send this session's first event log.
                    if (AnalyticsConsent)
                    {
                        Tracker.Instance.FlushLogQueue();
                    }
                    // EzLauncher might finished initialization before this point. Resync SDK consent settings.
                    UpdateSDKConsentSettings(AnalyticsConsent, AdsConsent);
                    // Request ads after SDKs are initialized
                    RefreshAllAds();
                    onSDKInitialized.Invoke();
                }
            });

            // Request push token when token is ready
            FirebaseMessaging.TokenReceived += (sender, token) =>
            {
                if (AppsFlyerLauncher.IsLaunched)
                {
                    AppsFlyer.updateServerUninstallToken(token.Token);
                }
            };

            SetConsentEnabled(AnalyticsConsent, AdsConsent);

            if (AnalyticsConsent || AdsConsent)
            {
                SecurePrefs.SetBool(PrefsGDPRConsentConfirmed, true);
            }

            if (IsGDPRConsentConfirmed)
            {
                isAllowedToPreloadAds = true;
            }
            
            isEzLauncherReady = true;

            // We place these initializers here because we want to count all sessions
            if (interstitialAdCounter == -1)
            {
                interstitialAdCounter = 0;
            }

            if (interstitialAdLastShown == -1f)
            {
                interstitialAdLastShown = Time.unscaledTime;
            }
        }

        private void AddLauncher(ILauncher launcher)
        {
            if (launcher == null)
            {
                return;
            }

            if (launchers.Contains(launcher))
            {
                return;
            }

            launchers.Add(launcher);
        }

        public void SetConsentEnabled(bool analytics, bool ads)
        {
            SecurePrefs.SetBool(PrefsGDPRAnalytics, analytics);
            SecurePrefs.SetBool(PrefsGDPRAds, ads);
            if (analytics)
            {
                AddLauncher(appsFlyerLauncher);
                AddLauncher(firebaseLauncher);
                AddLauncher(swrveLauncher);
            }

            if (launchers.Count > 0)
            {
                EzLauncher.Launch(launchers.ToArray());
            }
            else
            {
                if (EzLauncher.onProgress != null)
                    EzLauncher.onProgress(1f);
            }

            UpdateSDKConsentSettings(analytics, ads);
        }

        private void UpdateSDKConsentSettings(bool analytics, bool ads)
        {
            // AppsFlyer
            if (AppsFlyerLauncher.IsLaunched)
            {
                AppsFlyer.setDeviceTrackingDisabled(!analytics);
                AppsFlyer.stopTracking(!analytics);
                AppsFlyer.setCollectAndroidID(analytics);
                AppsFlyer.setCollectIMEI(analytics);
            }

            // Firebase
            if (FirebaseLauncher.IsInitialized)
            {
                FirebaseMessaging.TokenRegistrationOnInitEnabled = analytics;
            }

            // Unity Analytics
            try
            {
                Analytics.enabled = analytics;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            try
            {
                Analytics.deviceStatsEnabled = analytics;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            try
            {
                Analytics.limitUserTracking = !analytics;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            // Unity Performance Reporting
            try
            {
                PerformanceReporting.enabled = analytics;
            }
            catch (MissingMethodException)
            {
                /* Performance Reporting runtime assembly not collected. The preference is skipped silently */
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            if (ads)
            {
                if (MoPubAndroid.IsSdkInitialized)
                {
                    MoPubAndroid.PartnerApi.GrantConsent();
                }

                try
                {
                    if (AppLovinLauncher.IsLaunched)
                    {
                        AppLovin.SetHasUserConsent("true");
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                if (MoPubAndroid.IsSdkInitialized)
                {
                    MoPubAndroid.PartnerApi.RevokeConsent();
                }

                try
                {
                    if (AppLovinLauncher.IsLaunched)
                    {
                        AppLovin.SetHasUserConsent("false");
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private void Update()
        {
            if (isBannerAdLoaded)
            {
                float h = PxToDp(Screen.height);
                int bannerHeight = 32; // unknown device => SmartBanner height
                if (h >= 720)
                {
                    bannerHeight = 90;
                }
                else if (h >= 400)
                {
                    bannerHeight = 50;
                }

                float bannerPadding = DpToPx(bannerHeight);
                SafeArea.globalSafeAreaPadding = new Rect(0, bannerPadding, 0, -bannerPadding);
            }
            else
            {
                SafeArea.globalSafeAreaPadding = new Rect(0, 0, 0, 0);
            }

            // Preload ads
            if (!gdprApplicableChecked && MoPubAndroid.IsSdkInitialized)
            {
                if (MoPubAndroid.IsGdprApplicable == true && !IsGDPRConsentConfirmed)
                {
                    // Show GDPR consent dialog only if GDPR is applicable
                    gdprApplicableChecked = true;
                    onShouldShowGDPRConsent.Invoke();
                }
                else if (MoPubAndroid.IsGdprApplicable == false)
                {
                    gdprApplicableChecked = true;
                    SetConsentEnabled(true, true);
                    isAllowedToPreloadAds = true;
                }
                else if (MoPubAndroid.IsGdprApplicable == true && IsGDPRConsentConfirmed)
                {
                    // Already confirmed
                    gdprApplicableChecked = true;
                    isAllowedToPreloadAds = true;
                }

                if (gdprApplicableChecked && AnalyticsConsent)
                {
                    Tracker.Instance.FlushLogQueue();
                }
            }
        }

        private void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                if (SecurePrefs.IsInitialized)
                {
                    if (!isWatchingAd)
                    {
                        long deltaPlayTime = Tracker.CurrentPlayTimeActive / 10000000;
                        if (currentSessionState == SessionState.Started && deltaPlayTime > 0 && Tracker.IsReady)
                        {
                            if (AppsFlyerLauncher.IsLaunched)
                            {
                                AppsFlyer.trackRichEvent("sessionEnd", new Dictionary<string, string>
                                {
                                    { "af_param_1", Tracker.Decimal(Tracker.CurrentPlayTimeActive / 600000000f) }
                                });
                                AppsFlyer.trackRichEvent("playtimeActive", new Dictionary<string, string>
                                {
                                    { "af_param_1", Tracker.Decimal(Tracker.PlayTimeActive / 600000000f) }
                                });
                            }

                            currentSessionState = SessionState.Closed;

                            Debug.Log("ALBEZA: Session closed: " + deltaPlayTime + "s");
                        }

                        Tracker.Instance.UpdateUserProperties();
                    }
                    else
                    {
                        isWatchingAd = false;
                    }

                    SaveProgress();
                }
            }
            else
            {
                if (currentSessionState == SessionState.Closed)
                {
                    if (AppsFlyerLauncher.IsLaunched)
                    {
                        AppsFlyer.trackRichEvent("sessionStart", new Dictionary<string, string>());
                    }

                    currentSessionState = SessionState.Started;

                    Tracker.Instance.ForceResetInstantiateTime();

                    Debug.Log("ALBEZA: New session started.");
                }
            }
        }

        public void ConfirmGDPRConsent()
        {
            SecurePrefs.SetBool(PrefsGDPRConsentConfirmed, true);
            SaveProgress();
        }

        public void SaveProgress()
        {
            if (!isSecurePrefsLoaded)
                return;
            var data = SecurePrefs.Serialize();
            if (data != null)
            {
                try
                {
                    File.WriteAllBytes(Path.Combine(PersistentDataPath, securePrefsFilename), data);
                }
                catch (Exception ex)
                {
                    Debug.LogError("Error while saving data: " + ex.Message);
                }
            }
        }

        public void EnableInput()
        {
            if (inputBlocker == null)
            {
                inputBlocker = GetComponentInChildren<Touchable>();
            }

            inputBlocker.gameObject.SetActive(false);
        }

        public void DisableInput()
        {
            if (inputBlocker == null)
            {
                inputBlocker = GetComponentInChildren<Touchable>();
            }

            inputBlocker.gameObject.SetActive(true);
        }

        public void ToggleMuteMusic()
        {
            SecurePrefs.SetBool(PrefsMuteMusic, !SecurePrefs.GetBool(PrefsMuteMusic));
            if (IsMuted)
            {
                AudioManager.Instance.MuteMusic();
            }
            else
            {
                AudioManager.Instance.UnmuteMusic();
            }
        }

        public void ToggleMuteSFX()
        {
            SecurePrefs.SetBool(PrefsMuteSFX, !SecurePrefs.GetBool(PrefsMuteSFX));
            if (IsSFXMuted)
            {
                AudioManager.Instance.MuteSFX();
            }
            else
            {
                AudioManager.Instance.UnmuteSFX();
            }
        }

        public void ToggleVibration()
        {
            SecurePrefs.SetBool(PrefsVibration, !SecurePrefs.GetBool(PrefsVibration));
        }

        public void PurchaseRemoveAds(Action<IAPManager.PurchaseResult> callback)
        {
            IAPManager.Instance.Purchase(IAPRemoveAds, callback);
        }

        private bool CustomReceiptValidation(PurchaseEventArgs e)
        {
            if (!AnalyticsConsent) return true;
            
            GooglePurchase purchase = GooglePurchase.FromJson(e.purchasedProduct.receipt);

            if (SwrveLauncher.IsSDKInitialized)
            {
                SwrveComponent.Instance.SDK.IapGooglePlay(e.purchasedProduct.definition.id,
                    Convert.ToDouble(e.purchasedProduct.metadata.localizedPrice),
                    e.purchasedProduct.metadata.isoCurrencyCode,
                    purchase.PayloadData.json, purchase.PayloadData.signature);
            }

            if (AppsFlyerLauncher.IsLaunched)
            {
                iapValidationQueue.Add(e.purchasedProduct);
                AppsFlyer.validateReceipt("YOUR_GOOGLE_PLAY_PUBLIC_KEY",
                    purchase.PayloadData.json, purchase.PayloadData.signature,
                    e.purchasedProduct.metadata.localizedPrice.ToString(),
                    e.purchasedProduct.metadata.isoCurrencyCode, new Dictionary<string, string>());
            }

            Tracker.Instance.Log("IAP." + e.purchasedProduct.definition.id, Tracker.PayloadBasic(),
                Tracker.PayloadIAP(e.purchasedProduct.definition.id, e.purchasedProduct.metadata.isoCurrencyCode,
                    e.purchasedProduct.metadata.localizedPrice, true));
            Tracker.Instance.Log("player.buyIAP", Tracker.PayloadBasic(),
                Tracker.PayloadIAP(e.purchasedProduct.definition.id, e.purchasedProduct.metadata.isoCurrencyCode,
                    e.purchasedProduct.metadata.localizedPrice, false));

            return true;
        }

        private void OnReceiptValidated(string id)
        {
            if (id == IAPRemoveAds)
            {
                ApplyRemoveAds();
            }

            SaveProgress();

            // Show Popup
            var popup = new MNPopup("Purchase", "Thank you for the purchase!");
            popup.AddAction("Ok", () => { });
            popup.Show();
        }

        private void OnPurchaseFailed(bool cancelled)
        {
            if (!cancelled)
            {
                MNPopup popup = new MNPopup("Purchase", "Purchase failed... Please try again later!");
                popup.AddAction("Ok", () => { });
                popup.Show();
            }
        }

        public void ClearIAPValidationQueue()
        {
            iapValidationQueue.Clear();
        }

        public List<Product> GetIAPValidationQueue()
        {
            return iapValidationQueue;
        }

        public void ApplyRemoveAds()
        {
            SecurePrefs.SetBool(PrefsRemoveAds, true);

            if (MoPubAndroid.IsSdkInitialized)
            {
                for (int i = 0; i < AlbezaSettings.MoPubBannerAdIds.Length; i++)
                {
                    MoPubAndroid.DestroyBanner(AlbezaSettings.MoPubBannerAdIds[i]);
                }
            }

            isBannerAdLoaded = false;
            isInterstitialAdAvailable = false;
        }

        public void RefreshAllAds()
        {
            if (!MoPubAndroid.IsSdkInitialized)
                return;

            if (IsGDPRApplicable == null && !gdprApplicableChecked)
                return;

            if (IsGDPRApplicable == true && !IsGDPRConsentConfirmed)
                return;

            if (!isAllowedToPreloadAds)
                return;
            for (int i = 0; i < AlbezaSettings.MoPubRewardedAdIds.Length; i++)
            {
                if (!MoPubAndroid.HasRewardedVideo(AlbezaSettings.MoPubRewardedAdIds[i]))
                {
                    MoPubAndroid.RequestRewardedVideo(AlbezaSettings.MoPubRewardedAdIds[i]);
                }
            }

            if (!HasRemoveAds)
            {
                if (!isInterstitialAdAvailable)
                {
                    for (int i = 0; i < AlbezaSettings.MoPubInterstitialAdIds.Length; i++)
                    {
                        MoPubAndroid.RequestInterstitialAd(AlbezaSettings.MoPubInterstitialAdIds[i]);
                    }
                }

                if (!isBannerAdLoaded)
                {
                    for (int i = 0; i < AlbezaSettings.MoPubBannerAdIds.Length; i++)
                    {
                        if (bannerAdPosition == BannerAdPosition.Bottom)
                        {
                            MoPubAndroid.CreateBanner(AlbezaSettings.MoPubBannerAdIds[i],
                                MoPubBase.AdPosition.BottomCenter);
                        }
                        else if (bannerAdPosition == BannerAdPosition.Top)
                        {
                            MoPubAndroid.CreateBanner(AlbezaSettings.MoPubBannerAdIds[i],
                                MoPubBase.AdPosition.TopCenter);
                        }
                    }
                }
            }
        }

        public void Vibrate()
        {
            if (!SecurePrefs.GetBool(PrefsVibration))
                return;

            Handheld.Vibrate();
        }

        public void TriggerTaptic(float power)
        {
            if (iOSHapticController.instance == null) return;

            if (!SecurePrefs.GetBool(PrefsVibration))
            {
                return;
            }

            if (power <= 0)
                return;

            if (power <= 1)
            {
                iOSHapticController.instance.TriggerImpactLight();
            }
            else if (power <= 2)
            {
                iOSHapticController.instance.TriggerImpactMedium();
            }
            else
            {
                iOSHapticController.instance.TriggerImpactHeavy();
            }
        }

        public void PlayClickSound()
        {
            if (soundClick)
            {
                AudioManager.Instance.Play(soundClick);
            }
        }

        #region Event Handlers

        private void MoPubManager_OnInterstitialDismissedEvent(string obj)
        {
            isInterstitialAdAvailable = false;
            isWatchingAd = false;
            MoPubAndroid.RequestInterstitialAd(obj);

            Tracker.Instance.Log("player.interstitial", Tracker.PayloadBasic(), Tracker.PayloadInterstitial());
        }

        private void MoPubManager_OnRewardedVideoClosedEvent(string obj)
        {
            isRewardedAdAvailable = false;
            isWatchingAd = false;
            MoPubAndroid.RequestRewardedVideo(obj);
        }

        private void MoPubManager_OnRewardedVideoExpiredEvent(string obj)
        {
            isRewardedAdAvailable = false;
            isWatchingAd = false;
            MoPubAndroid.RequestRewardedVideo(obj);
        }

        private void MoPubManager_OnRewardedVideoReceivedRewardEvent(string arg1, string arg2, float arg3)
        {
            if (rewardedAdCallback != null)
            {
                rewardedAdCallback();
                rewardedAdCallback = null;
            }

            Tracker.Instance.Log("player.watchVideo", Tracker.PayloadBasic(), Tracker.PayloadWatchVideo(rewardedAdSource));
            Debug.LogError("-------- an thuong");
        }

        private void MoPubManager_OnRewardedVideoFailedEvent(string obj1, string obj2)
        {
            isRewardedAdAvailable = false;
            isWatchingAd = false;
        }

        private void MoPubManager_OnRewardedVideoLoadedEvent(string obj)
        {
            isRewardedAdAvailable = true;
        }

        private void MoPubManager_OnRewardedVideoShownEvent(string obj)
        {
            isWatchingAd = true;
        }

        private void MoPubManager_OnInterstitialLoadedEvent(string obj)
        {
            isInterstitialAdAvailable = true;

            Tracker.Instance.Log("player.requestInterstitial", Tracker.PayloadBasic(), Tracker.PayloadRequestInterstitial());
        }

        private void MoPubManager_OnInterstitialShownEvent(string obj)
        {
            isWatchingAd = true;
        }

        private void MoPubManager_OnAdLoadedEvent(string arg1, float arg2)
        {
            isBannerAdLoaded = true;
        }

        private void MoPubManager_OnConsentStatusChangedEvent(MoPubBase.Consent.Status oldConsent,
            MoPubBase.Consent.Status newConsent, bool canCollectPersonalInfo)
        {
            isAllowedToPreloadAds = true;
        }

        #endregion

        #region Interstitial

        public void ShowInterstitialAd()
        {
            ShowInterstitialAd("");
        }

        public void ShowInterstitialAd(string unitId)
        {
            if (HasRemoveAds)
                return;

            bool forceShow = false;

            if (interstitialMethod == InterstitialMethod.Counter)
            {
                if (interstitialAdCounter == -1)
                {
                    forceShow = true;
                    interstitialAdCounter = 0;
                }

                if (!forceShow)
                {
                    interstitialAdCounter++;
                    if (interstitialAdCounter >= RemoteVars.Get<int>("ads", "interstitial_repeat"))
                    {
                        if (isInterstitialAdAvailable)
                        {
                            forceShow = true;
                            interstitialAdCounter = 0;
                        }
                    }
                }
            }
            else if (interstitialMethod == InterstitialMethod.Timer)
            {
                if (interstitialAdLastShown == -1f)
                {
                    forceShow = true;
                    interstitialAdLastShown = Time.unscaledTime;
                }

                if (!forceShow)
                {
                    if (Time.unscaledTime - interstitialAdLastShown >=
                        RemoteVars.Get<float>("ads", "interstitial_delay"))
                    {
                        if (isInterstitialAdAvailable)
                        {
                            forceShow = true;
                            interstitialAdLastShown = Time.unscaledTime;
                        }
                    }
                }
            }

            if (forceShow)
            {
                if (isInterstitialAdAvailable)
                {
                    isWatchingAd = true;
                    MoPubAndroid.ShowInterstitialAd(unitId);
                }
            }
        }

        #endregion

        #region Rewarded Video

        public void ShowRewardedAd()
        {
            ShowRewardedAd(() => { Debug.Log("Rewarded ads success"); }, "test");
        }

        public void ShowRewardedAd(Action callback, string source)
        {
            if (!GalriTraUtils.THIS.isVideoLoaded)
            {
                var popup = new MNPopup("Sorry!", "Ads is not available, try again later.");
                popup.AddAction("Ok", () => { });
                popup.Show();
                return;
            }
            ShowRewardedAd("", callback, source);
        }

        public void ShowRewardedAd(string unitId, Action callback, string source)
        {
            rewardedAdCallback = callback;
            rewardedAdSource = source;
            isWatchingAd = true;
            MoPubAndroid.ShowRewardedVideo(unitId);
        }

        #endregion

        #region Banner

        public void ShowBannerAd()
        {
        }

        public void ShowBannerAd(string unitId)
        {
        }

        public void HideBannerAd()
        {
        }

        public void HideBannerAd(string unitId)
        {
        }

        #endregion

        #region Rate Us

        public void ShowRateUs(string urlOrAppId, string title, string message, string rateUs, string decline,
            string remind, MNPopup.MNPopupAction rateUsCallback, MNPopup.MNPopupAction declineCallback,
            MNPopup.MNPopupAction remindCallback, MNPopup.MNPopupAction dismissCallback)
        {
            MNRateUsPopup popup = new MNRateUsPopup(title, message, rateUs, decline, remind);
            popup.SetAndroidAppUrl("https://play.google.com/store/apps/details?id=" + urlOrAppId);
            popup.AddRateUsListener(rateUsCallback);
            popup.AddDeclineListener(declineCallback);
            popup.AddRemindListener(remindCallback);
            popup.AddDismissListener(dismissCallback);
            popup.Show();
        }

        #endregion

        private float DpToPx(float dp)
        {
            return dp * (Screen.dpi / 160);
        }

        private float PxToDp(float px)
        {
            return px * (160 / Screen.dpi);
        }

        public float ScreenSizeInInches()
        {
            float widthInches = Screen.width / Screen.dpi;
            float heightInches = Screen.height / Screen.dpi;

            return Mathf.Sqrt(Mathf.Pow(widthInches, 2) + Mathf.Pow(heightInches, 2));
        }

        public bool IsTablet()
        {
            return ScreenSizeInInches() > 6.5;
        }

        public void OnNotificationReceived(Dictionary<string, object> notificationJson)
        {
            onPushNotificationReceived.Invoke(notificationJson);
        }

        public void OnOpenedFromPushNotification(Dictionary<string, object> notificationJson)
        {
            onPushNotificationOpened.Invoke(notificationJson);
        }
    }
}
