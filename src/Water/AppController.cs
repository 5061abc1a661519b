/*
 * Keeps the player's progress, currency, level stars and prize state in SecurePrefs and connects
 * that state to analytics, in-app purchases, ads, remote variables and scene loading. Awake reads
 * the main level count, Start subscribes handlers that enrich Tracker payloads and user properties
 * from the stored counters, and OnSecurePrefsInitialized registers purchasable items, first-run
 * defaults and the remote-variable defaults that later lookups here read. Level data lives under
 * keys built by GetLevelPrefsKey, and unlocking is derived from star totals per chapter of ten
 * levels. Free prizes come from a shuffled cycle stored as text, and cloud save copies the whole
 * SecurePrefs store.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using Five;
using Albeza;
using Random = UnityEngine.Random;

namespace Water
{
    /// <summary>
    /// Single shared instance through Singleton&lt;AppController&gt;; other screens call it for
    /// currency, levels, scenes and ads, and the stored counters it updates are later read back
    /// into analytics user properties in Start.
    /// </summary>
    public class AppController : Singleton<AppController>
    {
        /// <summary>
        /// Resources-relative folders; ResourcesLevelsPath and ResourcesViewsPath are joined with
        /// Path.Combine, so the trailing slash is tolerated.
        /// </summary>
        public const string ResourcesLevelsPath = "Levels/";
        public const string ResourcesViewsPath = "Views/";
        public const string ResourcesItemsPath = "Items/";
        public const string ResourcesCosmeticsGlassPath = "Cosmetics/Glasses/";
        public const string ResourcesCosmeticsFacePath = "Cosmetics/Faces/";
        public const string ResourcesCosmeticsPencilPath = "Cosmetics/Pencils/";

        /// <summary>
        /// Joined by plain string concatenation in GetLevelPreview, so the trailing slash is
        /// required: level 12 becomes "Levels/main/Thumbs/level_12".
        /// </summary>
        public const string ThumbnailPath = "Levels/main/Thumbs/";

        /// <summary>
        /// Stored as a SecurePrefs bool; it gates the one-time coin and hint grant in
        /// OnReceiptValidated and backs HasBoughtBundle1.
        /// </summary>
        public const string IAPBundle1Bought = "iap_bundle_1";

        /// <summary>
        /// Prefix for preview PNGs in the persistent data folder; level 7 with this prefix is saved
        /// as "thumbs_7.png".
        /// </summary>
        public const string DefaultThumbnailPrefix = "thumbs_";

        /// <summary>
        /// SecurePrefs and RemoteVars keys; RatePrefsKey doubles as the remote-variable group for
        /// the rate prompt settings.
        /// </summary>
        public const string PlayerClassPrefsKey = "player_class";
        public const string RatePrefsKey = "rate";
        public const string RateCounterPrefsKey = "rate_counter";
        public const string CloudDataPrefsKey = "data";
        public const string FreePrizeCyclePrefsKey = "free_prize_cycle";
        public const string FreePrizeCycleIndexPrefsKey = "free_prize_cycle_index";
        public const string TutorialStarsPrefsKey = "tutorial_stars";
        public const string TutorialChallengesPrefsKey = "tutorial_challenges";

        /// <summary>
        /// Chapter size: levels 1–10 form chapter 1, 11–20 chapter 2, and so on, through
        /// GetLevelChapter and IsLevelUnlocked.
        /// </summary>
        public const int LevelsPerChapter = 10;
        /// <summary>
        /// Stars required per chapter step; GetStarsNeededInChapter multiplies it by (chapter - 1),
        /// so chapter 3 needs 48 total stars.
        /// </summary>
        public const int StarsNeededEachChapter = 24;

        /// <summary>
        /// Eighteen entries: twelve Gacha, three GachaBall and one of each cosmetic;
        /// RenewFreePrizeCycle shuffles a copy, so these ratios set how often each prize appears
        /// per cycle.
        /// </summary>
        public static FreePrizeType[] freePrizeCycleTemplate = new FreePrizeType[]
        {
            FreePrizeType.Gacha, FreePrizeType.Gacha, FreePrizeType.Gacha, FreePrizeType.Gacha, FreePrizeType.Gacha, FreePrizeType.Gacha, FreePrizeType.Gacha, FreePrizeType.Gacha, FreePrizeType.Gacha, FreePrizeType.Gacha, FreePrizeType.Gacha, FreePrizeType.Gacha,
            FreePrizeType.GachaBall, FreePrizeType.GachaBall, FreePrizeType.GachaBall,
            FreePrizeType.CosmeticWater, FreePrizeType.CosmeticGlass, FreePrizeType.CosmeticPen
        };

        /// <summary>
        /// Counter keys held in SecurePrefs; AddCoins, AddHints, OpenShop and ShowRewardedAd bump
        /// some of them, and all are copied into user properties by the handler in Start.
        /// </summary>
        public const string TkCoinSpend = "tracker_coin_spend";
        public const string TkCoinFromIAP = "tracker_coin_from_iap";
        public const string TkCoinFromSpin = "tracker_coin_from_spin";
        public const string TkCoinFromVideoStore = "tracker_coin_from_video_store";
        public const string TkHintUsage = "tracker_hint_usage";
        public const string TkHintFromIAP = "tracker_hint_from_iap";
        public const string TkHintFromSpin = "tracker_hint_from_spin";
        public const string TkClickNoAds = "tracker_click_no_ads";
        public const string TkOpenStore = "tracker_open_store";
        public const string TkSpinWheelIcon = "tracker_spinwheel_icon";
        public const string TkSpinWheelPush = "tracker_spinwheel_push";
        public const string TkSpinWheelWatch = "tracker_spinwheel_watch";
        public const string TkSpinWheelAgainPush = "tracker_spinwheel_again_push";
        public const string TkSpinWheelAgainWatch = "tracker_spinwheel_again_watch";
        public const string TkGachaIcon = "tracker_gacha_icon";
        public const string TkGachaPush = "tracker_gacha_push";
        public const string TkGachaWatch = "tracker_gacha_watch";
        public const string TkGachaAgainPush = "tracker_gacha_again_push";
        public const string TkGachaAgainWatch = "tracker_gacha_again_watch";
        public const string TkCollectStarIcon = "tracker_collect_star_icon";
        public const string TkCollectStarPush = "tracker_collect_star_push";
        public const string TkCollectStarWatch = "tracker_collect_star_watch";
        public const string TkWaterPrizeIcon = "tracker_water_prize_icon";
        public const string TkWaterPrizePush = "tracker_water_prize_push";
        public const string TkWaterPrizeWatch = "tracker_water_prize_watch";
        public const string TkGlassPrizeIcon = "tracker_glass_prize_icon";
        public const string TkGlassPrizePush = "tracker_glass_prize_push";
        public const string TkGlassPrizeWatch = "tracker_glass_prize_watch";
        public const string TkPencilPrizeIcon = "tracker_pencil_prize_icon";
        public const string TkPencilPrizePush = "tracker_pencil_prize_push";
        public const string TkPencilPrizeWatch = "tracker_pencil_prize_watch";
        public const string TkStoreVideoIcon = "tracker_store_video_icon";
        public const string TkStoreVideoPush = "tracker_store_video_push";
        public const string TkStoreVideoWatch = "tracker_store_video_watch";
        public const string TkHomePush = "tracker_home_push";
        public const string TkCollectionPush = "tracker_collection_push";

        /// <summary>
        /// Divides the playtime by 60 before passing it to Tracker.Decimal, so 150 becomes 2.5.
        /// </summary>
        public static Dictionary<string, object> PayloadLevel(int totalStar, double playtimeToSuccess)
        {
            return new Dictionary<string, object>()
            {
                { "totalStar", totalStar },
                { "playtimeToSuccess", Tracker.Decimal(playtimeToSuccess / 60 /* minutes */) }
            };
        }

        public static Dictionary<string, object> PayloadRetryLevel()
        {
            return new Dictionary<string, object>()
            {
                { "retryOrder", Tracker.AddOrder("retryOrder") }
            };
        }

        /// <summary>
        /// Each payload builder returns a fresh dictionary that CompleteLevel or other callers pass
        /// to Tracker.Instance.Log beside Tracker.PayloadBasic.
        /// </summary>
        public static Dictionary<string, object> PayloadFail(long levelFail)
        {
            return new Dictionary<string, object>()
            {
                { "levelFail", levelFail },
                { "failOrder", Albeza.Tracker.AddOrder("failOrder") }
            };
        }

        public static Dictionary<string, object> PayloadHint(int hintAmountSpendCoin)
        {
            return new Dictionary<string, object>()
            {
                { "hintAmountSpendCoin", hintAmountSpendCoin },
                { "hintOrder", Albeza.Tracker.AddOrder("hintOrder") }
            };
        }

        public static Dictionary<string, object> PayloadChallengeLevel(long levelChallenge)
        {
            return new Dictionary<string, object>()
            {
                { "levelChallenge", levelChallenge }
            };
        }

        public static Dictionary<string, object> PayloadCosmetic(string name, string type, int price)
        {
            return new Dictionary<string, object>()
            {
                { "cosmeticName", name },
                { "cosmeticType", type },
                { "cosmeticSpendCoin", price },
                { "cosmeticOrder", Albeza.Tracker.AddOrder("cosmeticOrder") }
            };
        }

        public static Dictionary<string, object> PayloadUnlockLevel(long levelUnlock)
        {
            return new Dictionary<string, object>()
            {
                { "levelUnlock", levelUnlock }
            };
        }

        /// <summary>
        /// Formats a duration: above 60 seconds as zero-padded hh:mm:ss, otherwise as a count with
        /// an "s" suffix.
        /// </summary>
        public static string SecondsToTimer(long seconds)
        {
            StringBuilder builder = new StringBuilder();
            // Exactly 60 takes the else branch and yields "60s"; 61 yields "00:01:01".
            if (seconds > 60)
            {
                // Hours are taken modulo one day, so whole days drop out: 3725 gives 01:02:05,
                // while 90000 gives 01:00:00.
                long hr = seconds % (3600 * 24) / 3600;
                long min = seconds % 3600 / 60;
                long sec = seconds % 60;
                if (hr < 10) builder.Append("0");
                builder.Append(hr);
                builder.Append(":");
                if (min < 10) builder.Append("0");
                builder.Append(min);
                builder.Append(":");
                if (sec < 10) builder.Append("0");
                builder.Append(sec);
            }
            else
            {
                // Negative values also land here and print as, for example, "-5s".
                builder.Append(seconds);
                builder.Append("s");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Filled once in Awake from the main class count file and used for ChapterCount.
        /// </summary>
        private int levelCount = 0;
        public int LevelCount { get { return levelCount; } }

        /// <summary>
        /// In-memory flag for GetCurrentFreePrizeType: 1 is set when a player class is first
        /// assigned while progress already exists, 2 follows after one cosmetic prize, 0 means
        /// normal. It is not stored, so it only lasts for that session.
        /// </summary>
        private int isOldUser;

        public AudioClip soundClick;

        /// <summary>
        /// Rounds up so a partial chapter counts: 45 levels give 5 chapters.
        /// </summary>
        public int ChapterCount
        {
            get
            {
                return Mathf.CeilToInt((float)levelCount / LevelsPerChapter);
            }
        }

        /// <summary>
        /// Reading this goes through GetLevelCurrent, which writes 1 to SecurePrefs when no current
        /// level is stored yet.
        /// </summary>
        public long CurrentLevel
        {
            get
            {
                return GetLevelCurrent("main");
            }
        }

        /// <summary>
        /// Total stars earned in the main class; CompleteLevel adds only the improvement on a
        /// level, and IsChapterUnlocked compares against this value.
        /// </summary>
        public long CurrentStars
        {
            get
            {
                return SecurePrefs.GetLong("star");
            }
        }

        public long Coins
        {
            get
            {
                return SecurePrefs.GetLong("coins");
            }
        }

        public long Hints
        {
            get
            {
                return SecurePrefs.GetLong("hints");
            }
        }

        /// <summary>
        /// Set to Time.time when a rewarded ad finishes in ShowRewardedAd.
        /// </summary>
        private float lastRewardedAdWatched = -60f;

        public bool HasBoughtBundle1
        {
            get
            {
                return SecurePrefs.GetBool(IAPBundle1Bought);
            }
        }

        /// <summary>
        /// base.Awake runs first so the singleton setup happens before the level count file is
        /// read.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // Throws if the count asset is missing or its text is not an integer, because
            // GetLevelCount uses int.Parse directly.
            levelCount = GetLevelCount("main");
        }
        
        /// <summary>
        /// Subscriptions made here are lambdas with no matching unsubscribe, so they stay attached
        /// to the static Tracker events for the lifetime of the process.
        /// </summary>
        private void Start()
        {
            // Only single touches are reported to the game.
            Input.multiTouchEnabled = false;
            // Purchases are credited in OnReceiptValidated once the receipt is reported as
            // validated.
            IAPManager.Instance.onReceiptValidated += OnReceiptValidated;
            
            // Mirrors the "unlockLevel.<n>" events that CompleteLevel logs as a Facebook SDK
            // AchievedLevel event with the level number.
            Tracker.onEventLogged += (string eventId, Dictionary<string, string> payload) =>
            {
                if (eventId.StartsWith("unlockLevel"))
                {
                    // "unlockLevel.12" splits into "unlockLevel" and "12"; an id without a dot
                    // gives one part and is skipped.
                    string[] list = eventId.Split('.');
                    if (list.Length >= 2)
                    {
                        string level = list[1];
                        Facebook.Unity.FB.LogAppEvent(Facebook.Unity.AppEventName.AchievedLevel, 0f, new Dictionary<string, object>
                        {
                            { Facebook.Unity.AppEventParameterName.Level, level }
                        });
                        Debug.Log("AppEventName.AchievedLevel " + level);
                    }
                }
            };

            // Overwrites the given dictionary with current balances, totals, the player class and
            // every UI counter, each read from SecurePrefs as text.
            Tracker.onUserPropertiesUpdated += (Dictionary<string, string> userProperties) =>
                {
                    userProperties["user.level"] = CurrentLevel.ToString();
                    userProperties["user.coinCurrent"] = Coins.ToString();
                    userProperties["user.coinSpend"] = SecurePrefs.GetLong(TkCoinSpend).ToString();
                    userProperties["user.coinFromIAP"] = SecurePrefs.GetLong(TkCoinFromIAP).ToString();
                    userProperties["user.coinFromSpin"] = SecurePrefs.GetLong(TkCoinFromSpin).ToString();
                    userProperties["user.coinFromVideoStore"] = SecurePrefs.GetLong(TkCoinFromVideoStore).ToString();
                    userProperties["user.hint"] = Hints.ToString();
                    userProperties["user.hintUsage"] = SecurePrefs.GetLong(TkHintUsage).ToString();
                    userProperties["user.hintFromIAP"] = SecurePrefs.GetLong(TkHintFromIAP).ToString();
                    userProperties["user.hintFromSpin"] = SecurePrefs.GetLong(TkHintFromSpin).ToString();
                    userProperties["user.totalStar"] = CurrentStars.ToString();
                    userProperties["user.clickNoAds"] = SecurePrefs.GetLong(TkClickNoAds).ToString();
                    userProperties["user.ui.openStore"] = SecurePrefs.GetLong(TkOpenStore).ToString();
                    userProperties["user.segmentClass"] = SecurePrefs.GetString(PlayerClassPrefsKey);
                    userProperties["user.ui.spinwheelsVideo.icon"] = SecurePrefs.GetLong(TkSpinWheelIcon).ToString();
                    userProperties["user.ui.spinwheelsVideo.pushIcon"] = SecurePrefs.GetLong(TkSpinWheelPush).ToString();
                    userProperties["user.ui.spinwheelsVideo.watchVideo"] = SecurePrefs.GetLong(TkSpinWheelWatch).ToString();
                    userProperties["user.ui.spinwheelsAgainVideo.pushIcon"] = SecurePrefs.GetLong(TkSpinWheelAgainPush).ToString();
                    userProperties["user.ui.spinwheelsAgainVideo.watchVideo"] = SecurePrefs.GetLong(TkSpinWheelAgainWatch).ToString();
                    userProperties["user.ui.gachaVideo.icon"] = SecurePrefs.GetLong(TkGachaIcon).ToString();
                    userProperties["user.ui.gachaVideo.pushIcon"] = SecurePrefs.GetLong(TkGachaPush).ToString();
                    userProperties["user.ui.gachaVideo.watchVideo"] = SecurePrefs.GetLong(TkGachaWatch).ToString();
                    userProperties["user.ui.gachaAgainVideo.pushIcon"] = SecurePrefs.GetLong(TkGachaAgainPush).ToString();
                    userProperties["user.ui.gachaAgainVideo.watchVideo"] = SecurePrefs.GetLong(TkGachaAgainWatch).ToString();
                    userProperties["user.ui.collectStarVideo.icon"] = SecurePrefs.GetLong(TkCollectStarIcon).ToString();
                    userProperties["user.ui.collectStarVideo.pushIcon"] = SecurePrefs.GetLong(TkCollectStarPush).ToString();
                    userProperties["user.ui.collectStarVideo.watchVideo"] = SecurePrefs.GetLong(TkCollectStarWatch).ToString();
                    userProperties["user.ui.pencilPrizeVideo.icon"] = SecurePrefs.GetLong(TkPencilPrizeIcon).ToString();
                    userProperties["user.ui.pencilPrizeVideo.pushIcon"] = SecurePrefs.GetLong(TkPencilPrizePush).ToString();
                    userProperties["user.ui.pencilPrizeVideo.watchVideo"] = SecurePrefs.GetLong(TkPencilPrizeWatch).ToString();
                    userProperties["user.ui.waterPrizeVideo.icon"] = SecurePrefs.GetLong(TkWaterPrizeIcon).ToString();
                    userProperties["user.ui.waterPrizeVideo.pushIcon"] = SecurePrefs.GetLong(TkWaterPrizePush).ToString();
                    userProperties["user.ui.waterPrizeVideo.watchVideo"] = SecurePrefs.GetLong(TkWaterPrizeWatch).ToString();
                    userProperties["user.ui.glassPrizeVideo.icon"] = SecurePrefs.GetLong(TkGlassPrizeIcon).ToString();
                    userProperties["user.ui.glassPrizeVideo.pushIcon"] = SecurePrefs.GetLong(TkGlassPrizePush).ToString();
                    userProperties["user.ui.glassPrizeVideo.watchVideo"] = SecurePrefs.GetLong(TkGlassPrizeWatch).ToString();
                    userProperties["user.ui.storeVideo.icon"] = SecurePrefs.GetLong(TkStoreVideoIcon).ToString();
                    userProperties["user.ui.storeVideo.pushIcon"] = SecurePrefs.GetLong(TkStoreVideoPush).ToString();
                    userProperties["user.ui.storeVideo.watchVideo"] = SecurePrefs.GetLong(TkStoreVideoWatch).ToString();
                    userProperties["user.ui.homePage"] = SecurePrefs.GetLong(TkHomePush).ToString();
                    userProperties["user.ui.collectionIcon"] = SecurePrefs.GetLong(TkCollectionPush).ToString();
                };

            // Every basic payload gets the current main level and total stars, which is how the
            // level events in CompleteLevel carry this context.
            Tracker.onPayloadBasicCreated += (Dictionary<string, object> payload) =>
                {
                    payload["level"] = CurrentLevel;
                    payload["currentTotalStar"] = CurrentStars;
                };

            // Adds the coin and hint amounts for a purchase to its payload, using the same id
            // rules and remote variables as OnReceiptValidated so analytics matches what was
            // credited.
            Tracker.onPayloadIAPCreated += (Dictionary<string, object> payload) =>
                {
                    object value;
                    if (payload.TryGetValue("iapID", out value))
                    {
                        string id = (string)value;
                        // Strips the application identifier prefix that IapId adds, turning
                        // "<identifier>.coins.2" back into "coins.2".
                        id = id.Replace(Application.identifier + ".", string.Empty);

                        // Ids other than coins packs and "bundle.1" report zero for both amounts.
                        int coin = 0, hint = 0;

                        if (id.StartsWith("coins."))
                        {
                            coin = RemoteVars.Get<int>("iap", id);
                        }
                        else if (id == "bundle.1")
                        {
                            coin = RemoteVars.Get<int>("iap", id + ".coins");
                            hint = RemoteVars.Get<int>("iap", id + ".hints");
                        }

                        payload["iapCoin"] = coin;
                        payload["iapHint"] = hint;
                    }
                };

            // Rechosen each time remote variables update: interstitial_mode 0 picks the counter
            // method, any other value the timer method; the registered default of 1 gives Timer.
            AlbezaController.Instance.onRemoteVarsUpdated.AddListener(() =>
                {
                    if (RemoteVars.Get<int>("ads", "interstitial_mode") == 0)
                    {
                        AlbezaController.Instance.interstitialMethod = AlbezaController.InterstitialMethod.Counter;
                    }
                    else
                    {
                        AlbezaController.Instance.interstitialMethod = AlbezaController.InterstitialMethod.Timer;
                    }
                });
        }

        private void Update()
        {
            // The back key opens a quit confirmation; "NO" does nothing and "YES" saves progress
            // before quitting.
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                MNPopup popup = new MNPopup("Quit", "Are you sure you want to quit?");
                popup.AddAction("NO", () =>
                {

                });
                popup.AddAction("YES", () =>
                {
                    AlbezaController.Instance.SaveProgress();
                    Application.Quit();
                });
                popup.Show();
            }

            if (Time.frameCount % 30 == 0)
            {
                System.GC.Collect();
            }
        }

        #region Actions

        /// <summary>
        /// Full store id of a product: application identifier, a dot, then the short id.
        /// </summary>
        private string IapId(string id)
        {
            return Application.identifier + "." + id;
        }

        /// <summary>
        /// Registers the five purchasable products, seeds first-run values, then adds
        /// remote-variable defaults and initializes Cosmetics; the defaults it adds are the ones
        /// later RemoteVars.Get calls in this class look up.
        /// </summary>
        public void OnSecurePrefsInitialized()
        {
            AlbezaController.Instance.iapItems = new AlbezaController.IAPItem[]
            {
                new AlbezaController.IAPItem(){
                    id = IapId("coins.1"),
                    type = AlbezaController.IAPType.Consumable
                },
                new AlbezaController.IAPItem(){
                    id = IapId("coins.2"),
                    type = AlbezaController.IAPType.Consumable
                },
                new AlbezaController.IAPItem(){
                    id = IapId("coins.3"),
                    type = AlbezaController.IAPType.Consumable
                },
                new AlbezaController.IAPItem(){
                    id = IapId("coins.4"),
                    type = AlbezaController.IAPType.Consumable
                },
                new AlbezaController.IAPItem(){
                    id = IapId("bundle.1"),
                    type = AlbezaController.IAPType.NonConsumable
                },
            };

            // A new store gets 200 starting coins; an existing balance, even zero, is left alone
            // because only the presence of the key is checked.
            if (!SecurePrefs.HasKey("coins"))
            {
                SecurePrefs.AddLong("coins", 200);
            }

            // The player class is chosen once and kept; the missing key also marks the first run
            // of this code for this store.
            if (!SecurePrefs.HasKey(PlayerClassPrefsKey))
            {
                // The integer overload excludes the maximum, so random is 0 to 4 and each of the
                // five classes is equally likely.
                int random = Random.Range(0, 5);
                string clazz = "class_a";
                switch (random)
                {
                    case 0:
                        clazz = "class_a";
                        break;
                    case 1:
                        clazz = "class_b";
                        break;
                    case 2:
                        clazz = "class_c";
                        break;
                    case 3:
                        clazz = "class_d";
                        break;
                    case 4:
                        clazz = "class_e";
                        break;
                }
                SecurePrefs.SetString(PlayerClassPrefsKey, clazz);


                // A player with a stored current level above 1 but no class yet already had
                // progress, so the next two free prizes are forced through isOldUser.
                if(CurrentLevel > 1)
                {
                    isOldUser = 1;
                }
            }

            // Remote vars
            RemoteVars.Add<int>("ads", "interstitial_mode", 1);
            // Defaults for ad and free prize behaviour; free_prize_duration is one day in seconds
            // (86400).
            RemoteVars.Add<int>("ads", "rewarded_video", 100);
            RemoteVars.Add<int>("ads", "free_prize_mode", 0);
            RemoteVars.Add<int>("ads", "free_prize_duration", 60 * 60 * 24);
            RemoteVars.Add<int>("ads", "free_prize_water_min_price", 0);
            RemoteVars.Add<int>("ads", "free_prize_glass_min_price", 2000);
            RemoteVars.Add<int>("ads", "free_prize_pencil_min_price", 1000);
            RemoteVars.Add<int>("ads", "complete_stars", 1);
            RemoteVars.Add<int>("ads", "double_up", 0);

            RemoteVars.Add<int>("hint", "price", 100);

            // Coins granted per pack, keyed by the short product id so OnReceiptValidated can use
            // the id as the key directly.
            RemoteVars.Add<int>("iap", "coins.1", 900);
            RemoteVars.Add<int>("iap", "coins.2", 5000);
            RemoteVars.Add<int>("iap", "coins.3", 11000);
            RemoteVars.Add<int>("iap", "coins.4", 24000);
            RemoteVars.Add<int>("iap", "bundle.1.coins", 3000);
            RemoteVars.Add<int>("iap", "bundle.1.hints", 15);

            // Rate prompt settings are grouped under RatePrefsKey.
            RemoteVars.Add<int>(RatePrefsKey, "level", 33);
            RemoteVars.Add<int>(RatePrefsKey, "iter", 20);

            RemoteVars.Add<int>("ui", "challenge_min_level", 31);
            // "_a" is treated as no postfix by LoadLevel and GetLevelPreview, so this default
            // loads the unsuffixed level files.
            RemoteVars.Add<string>("game", "level_postfix", "_a");
            RemoteVars.Add<float>("game", "sim_max_duration", 5f);
            RemoteVars.Add<float>("game", "sim_min_reset_duration", 3f);
            RemoteVars.Add<int>("game", "dont_drop_hint", 100);
            RemoteVars.Add<int>("game", "dont_drop_reward", 5);
            RemoteVars.Add<int>("game", "dont_drop_reward_video", 15);
            RemoteVars.Add<int>("game", "flip_revive", 100);

            // Runs after the defaults above are registered.
            Cosmetics.Init();
        }

        /// <summary>
        /// Credits a validated purchase; coin packs are consumable and credited every time, while
        /// the bundle grants its currency only once.
        /// </summary>
        private void OnReceiptValidated(string id)
        {
            // Same prefix stripping as the payload handler in Start, so both see "coins.N" or
            // "bundle.1".
            id = id.Replace(Application.identifier + ".", string.Empty);
            
            // Each "coins.*" id doubles as its remote-variable key, so "coins.2" grants 5000 with
            // the defaults.
            if (id.StartsWith("coins."))
            {
                int coins = RemoteVars.Get<int>("iap", id);
                AddCoins(coins, "iap");

                PanelCoins coinsPanel = PanelCoins.Instance;
                if (coinsPanel != null)
                {
                    CurrencyEffectController.Instance.SpawnCoins(coins, Input.mousePosition, coinsPanel);
                }
            }
            else if (id == "bundle.1")
            {
                // The bought flag is checked before granting and set after, so a repeated or
                // restored bundle receipt does not grant currency again.
                if (!SecurePrefs.GetBool(IAPBundle1Bought))
                {
                    int coins = RemoteVars.Get<int>("iap", id + ".coins");
                    int hints = RemoteVars.Get<int>("iap", id + ".hints");
                    AddCoins(coins, "iap");
                    AddHints(hints, "iap");

                    AlbezaController.Instance.SaveProgress();

                    PanelCoins coinsPanel = PanelCoins.Instance;
                    if (coinsPanel != null)
                    {
                        CurrencyEffectController.Instance.SpawnCoins(coins, Input.mousePosition, coinsPanel);
                    }

                    PanelHints hintsPanel = PanelHints.Instance;
                    if (hintsPanel != null)
                    {
                        CurrencyEffectController.Instance.SpawnHints(hints, Input.mousePosition, hintsPanel);
                    }

                    // Set only after the currency and the animations are handled.
                    SecurePrefs.SetBool(IAPBundle1Bought, true);
                }
                // Runs even when the bundle was already owned, so a restored purchase still turns
                // off ads.
                AlbezaController.Instance.ApplyRemoveAds();
                AlbezaController.Instance.SaveProgress();
            }

            AlbezaController.Instance.SaveProgress();
        }

        /// <summary>
        /// Plays a short shrinking punch on the pressed button and a click sound.
        /// </summary>
        public void OnButtonExClicked(Transform transform)
        {
            // Skips the tween while one is running on this transform, so rapid taps do not stack
            // scales; the sound still plays each time.
            if (!DOTween.IsTweening(transform, true))
            {
                transform.DOPunchScale(transform.localScale * -0.15f, 0.2f);
            }
            AudioManager.Instance.Play(soundClick);
        }

        /// <summary>
        /// Sets the stored current level for the main class, which CurrentLevel then reads.
        /// </summary>
        public void ChooseLevel(long level)
        {
            ChooseLevel("main", level);
        }

        public void ChooseLevel(string levelClass, long level)
        {
            SecurePrefs.SetLong(GetLevelPrefsKey(levelClass), level);
        }

        #endregion

        #region Levels

        /// <summary>
        /// A level is playable when its chapter has enough stars and either it opens the chapter or
        /// it is at most one past the highest starred level in that chapter.
        /// </summary>
        public bool IsLevelUnlocked(long level)
        {
            int chapter = GetLevelChapter(level);
            if (!IsChapterUnlocked(chapter))
            {
                // Locked because chapter is not unlocked
                return false;
            }

            // First level are always unlocked
            if (level % AppController.LevelsPerChapter == 1) return true;

            // Bounds of the level's chapter: level 14 is in chapter 2, so minLevel 11 and maxLevel
            // 20.
            int minLevel = (chapter - 1) * LevelsPerChapter + 1;
            int maxLevel = chapter * LevelsPerChapter;
            int minCheck = minLevel;
            
            // Hack, untuk first launch [current - 1]
            // untuk menghindari penambahan variabel last played
            if (GetLevelStars(minCheck) == 0) minCheck--;

            // minCheck becomes the highest starred level in the chapter, or one before minLevel
            // when the chapter's first level has no stars. With stars on 11, 12 and 13, minCheck
            // is 13 and levels up to 14 are unlocked; with none, minCheck is 10 and only 11 is.
            for(int i = minLevel; i <= maxLevel; i++)
            {
                if (GetLevelStars(i) > 0)
                {
                    minCheck = Mathf.Max(i, minCheck);
                }
            }

            // Unlock the rest of missions in the current chapter
            return level <= minCheck + 1;
        }

        /// <summary>
        /// Chapter 1 needs zero stars, chapter 2 needs 24, chapter 3 needs 48.
        /// </summary>
        public bool IsChapterUnlocked(int chapter)
        {
            return CurrentStars >= GetStarsNeededInChapter(chapter);
        }

        /// <summary>
        /// Checks for a saved preview at the same path that SaveLevelPreview writes.
        /// </summary>
        public bool HasCustomLevelPreview(long level, string filePrefix = DefaultThumbnailPrefix)
        {
            return File.Exists(Path.Combine(AlbezaController.Instance.PersistentDataPath, filePrefix + level + ".png"));
        }

        #endregion

        #region Prefs

        /// <summary>
        /// Reads the current level for a class; a stored 0 means nothing was set, so 1 is added and
        /// the value AddLong returns is used.
        /// </summary>
        public long GetLevelCurrent(string levelClass)
        {
            long level = SecurePrefs.GetLong(GetLevelPrefsKey(levelClass));
            if (level == 0)
            {
                level = SecurePrefs.AddLong(GetLevelPrefsKey(levelClass), 1);
            }
            return level;
        }

        /// <summary>
        /// Reads the "count" text asset under Levels/&lt;class&gt;/ and parses it; a missing asset
        /// or non-numeric text throws.
        /// </summary>
        public int GetLevelCount(string levelClass)
        {
            return int.Parse(Resources.Load<TextAsset>(Path.Combine(Path.Combine(ResourcesLevelsPath, levelClass), "count")).text);
        }

        /// <summary>
        /// Loads the level asset for the current remote postfix and falls back to the plain name,
        /// so a missing variant still plays the base level.
        /// </summary>
        public TextAsset LoadLevel(string levelClass, long level)
        {
            string postfix = RemoteVars.Get<string>("game", "level_postfix");
            // An empty postfix or "_a" both mean the base files.
            if (string.IsNullOrEmpty(postfix) || postfix == "_a")
            {
                postfix = string.Empty;
            }
            // With postfix "_b", level 12 of "main" looks for "Levels/main/level_12_b" first.
            TextAsset asset = Resources.Load<TextAsset>(Path.Combine(Path.Combine(ResourcesLevelsPath, levelClass), "level_" + level + postfix));
            // Resources.Load returns null for a missing asset, which triggers the fallback; null
            // is returned when neither exists.
            if (asset == null)
            {
                asset = Resources.Load<TextAsset>(Path.Combine(Path.Combine(ResourcesLevelsPath, levelClass), "level_" + level));
            }
            return asset;
        }

        /// <summary>
        /// Maps a level class name to its flow; an unknown name returns null, so callers must
        /// handle that.
        /// </summary>
        public Flows.BaseFlow LoadFlow(string levelClass)
        {
            switch (levelClass)
            {
                case "main":
                    return new Flows.MainFlow();
                case "dont_drop":
                    return new Flows.DontDropFlow();
                case "precise":
                    return new Flows.PreciseFlow();
                case "turn_on":
                    return new Flows.TurnOnFlow();
                case "flip":
                    return new Flows.FlipFlow();
            }
            return null;
        }

        /// <summary>
        /// Loads the view prefab named after the class from the Views folder.
        /// </summary>
        public Flows.Views.BaseFlowView LoadView(string levelClass)
        {
            return Resources.Load<Flows.Views.BaseFlowView>(Path.Combine(ResourcesViewsPath, levelClass));
        }

        /// <summary>
        /// A preview saved in persistent data wins; otherwise the bundled thumbnail is used with
        /// the same postfix fallback as LoadLevel.
        /// </summary>
        public Texture2D GetLevelPreview(long level, string filePrefix = DefaultThumbnailPrefix)
        {
            string path = Path.Combine(AlbezaController.Instance.PersistentDataPath, filePrefix + level + ".png");
            if (File.Exists(path))
            {
                byte[] fileData = File.ReadAllBytes(path);
                // Created small because LoadImage resizes the texture to the PNG's dimensions.
                Texture2D texture = new Texture2D(4, 4, TextureFormat.ARGB32, false);
                texture.LoadImage(fileData);
                return texture;
            }
            else
            {
                // Same postfix rule as LoadLevel: "_a" or empty mean the base thumbnail.
                string postfix = RemoteVars.Get<string>("game", "level_postfix");
                if (string.IsNullOrEmpty(postfix) || postfix == "_a")
                {
                    postfix = string.Empty;
                }
                Texture2D texture = Resources.Load<Texture2D>(ThumbnailPath + "level_" + level + postfix);
                if (texture == null)
                {
                    texture = Resources.Load<Texture2D>(ThumbnailPath + "level_" + level);
                }
                return texture;
            }
        }

        /// <summary>
        /// Writes the texture as PNG to the path GetLevelPreview and HasCustomLevelPreview read,
        /// replacing any earlier file.
        /// </summary>
        public void SaveLevelPreview(long level, Texture2D texture, string filePrefix = DefaultThumbnailPrefix)
        {
            File.WriteAllBytes(Path.Combine(AlbezaController.Instance.PersistentDataPath, filePrefix + level + ".png"), texture.EncodeToPNG());
        }

        /// <summary>
        /// Main class star count for a level; the stored key for level 7 is "legacy_level_7", and
        /// an unset key reads as 0.
        /// </summary>
        public int GetLevelStars(long level)
        {
            return GetLevelStars("main", level);
        }

        public int GetLevelStars(string levelClass, long level)
        {
            return SecurePrefs.GetInt(GetLevelPrefsKey(levelClass, level.ToString()));
        }

        /// <summary>
        /// Rounds up: level 10 is chapter 1, level 11 is chapter 2.
        /// </summary>
        public int GetLevelChapter(long level)
        {
            return Mathf.CeilToInt((float)level / AppController.LevelsPerChapter);
        }

        public void CompleteLevel(long level, int stars, float totalActivePlaytime)
        {
            CompleteLevel("main", level, stars, totalActivePlaytime);
        }

        /// <summary>
        /// Records a finished attempt: stores the best star count, adds any improvement to the main
        /// total, logs main-class events, and marks a challenge class complete after its last
        /// level.
        /// </summary>
        public void CompleteLevel(string levelClass, long level, int stars, float totalActivePlaytime)
        {
            int oldStars = GetLevelStars(levelClass, level);

            // Stars only ever increase; a worse result leaves the stored value untouched.
            if (stars > oldStars)
            {
                // Save new stars
                if (levelClass == "main")
                {
                    // Only the improvement is added: going from 1 to 3 stars adds 2 to the total
                    // used for chapter unlocking.
                    SecurePrefs.AddLong("star", Mathf.Max(0, stars - oldStars));
                }

                SecurePrefs.SetInt(GetLevelPrefsKey(levelClass, level.ToString()), stars);
            }

            if (levelClass == "main")
            {
                // oldStars is 0 on the first recorded finish, which is when the unlock events are
                // logged, whatever the new star count.
                if (oldStars == 0)
                {
                    // The level number is put into the event id; the handler in Start parses it
                    // back out for the AchievedLevel event.
                    Tracker.Instance.Log("unlockLevel." + level, new Dictionary<string, object>[] 
                    {
                        Tracker.PayloadBasic(),
                    });
                    Tracker.Instance.Log("player.unlockLevel", new Dictionary<string, object>[] 
                    {
                        PayloadUnlockLevel(level + 1), // Important, Level +1, the Next Level
                        Tracker.PayloadBasic(),
                    });
                }

                // Zero stars is not logged as a success.
                if (stars > 0)
                {
                    Tracker.Instance.Log("player.successLevel", new Dictionary<string, object>[] 
                    {
                        Tracker.PayloadBasic(),
                        PayloadLevel(stars, totalActivePlaytime)
                    });
                }
            }
            else
            {
                // Reaching the count from the class's count file, or beyond it, marks the whole
                // challenge class done.
                if (level >= GetLevelCount(levelClass))
                {
                    SetChallengeCompleted(levelClass, true);
                }
            }
        }

        /// <summary>
        /// Stored under "level_&lt;class&gt;_completed", for example "level_flip_completed".
        /// </summary>
        public void SetChallengeCompleted(string levelClass, bool completed)
        {
            SecurePrefs.SetBool(GetLevelPrefsKey(levelClass, "completed"), completed);
        }

        public bool IsChallengeCompleted(string levelClass)
        {
            return SecurePrefs.GetBool(GetLevelPrefsKey(levelClass, "completed"));
        }

        /// <summary>
        /// The event id includes the current game class, so each challenge type has its own event
        /// name.
        /// </summary>
        public void LogPlayChallengeEvent()
        {
            Tracker.Instance.Log("player.playChallenges." + GameController.Instance.CurrentGameClass, new Dictionary<string, object>[]
            {
                Tracker.PayloadBasic(),
                PayloadChallengeLevel(GameController.Instance.CurrentLevel)
            });
        }

        /// <summary>
        /// Builds SecurePrefs keys: "main" maps to "legacy_level", any other class to
        /// "level_&lt;class&gt;", and an optional sub key is appended after an underscore.
        /// </summary>
        private string GetLevelPrefsKey(string levelClass, string subKey = null)
        {
            StringBuilder builder = new StringBuilder();

            // "main" uses a different base than the other classes, so main data keys look like
            // "legacy_level_5" while "dont_drop" ones look like "level_dont_drop_5".
            switch (levelClass)
            {
                case "main":
                    builder.Append("legacy_level");
                    break;
                default:
                    builder.Append("level_" + levelClass);
                    break;
            }

            // Without a sub key the result is the current-level key for the class, as used by
            // GetLevelCurrent and ChooseLevel.
            if (!string.IsNullOrEmpty(subKey))
            {
                builder.Append("_");
                builder.Append(subKey);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Cumulative star threshold: chapter 1 needs 0 and each later chapter adds 24.
        /// </summary>
        public int GetStarsNeededInChapter(int chapter)
        {
            return (chapter - 1) * StarsNeededEachChapter;
        }

        /// <summary>
        /// Changes the coin balance by a signed amount and updates the tracking counters; returns
        /// the value the final AddLong gives back.
        /// </summary>
        public long AddCoins(long coins, string reason)
        {
            // Spending is passed in as a negative amount and recorded as a positive total, so
            // AddCoins(-100, "hint") adds 100 to the spend counter.
            if (coins < 0)
            {
                // Consume
                SecurePrefs.AddLong(TkCoinSpend, -coins);
            }

            // The source counter receives the amount as given; other reason strings only affect
            // the balance and spend counter.
            if (reason == "iap")
            {
                SecurePrefs.AddLong(TkCoinFromIAP, coins);
            }
            else if (reason == "spin")
            {
                SecurePrefs.AddLong(TkCoinFromSpin, coins);
            }
            else if(reason == "watch_video")
            {
                SecurePrefs.AddLong(TkCoinFromVideoStore, coins);
            }

            // No lower bound is applied here; callers decide whether the player can afford a
            // negative change.
            return SecurePrefs.AddLong("coins", coins);
        }

        /// <summary>
        /// Same pattern as AddCoins for hints, with usage recorded for negative amounts and only
        /// "iap" and "spin" as tracked sources.
        /// </summary>
        public long AddHints(long hints, string reason)
        {
            if (hints < 0)
            {
                // Consume
                SecurePrefs.AddLong(TkHintUsage, -hints);
            }

            if (reason == "iap")
            {
                SecurePrefs.AddLong(TkHintFromIAP, hints);
            }
            else if (reason == "spin")
            {
                SecurePrefs.AddLong(TkHintFromSpin, hints);
            }

            return SecurePrefs.AddLong("hints", hints);
        }
        
        /// <summary>
        /// Accumulates playtime per class and level under a key such as "legacy_level_4_playtime"
        /// and returns the value AddFloat gives back.
        /// </summary>
        public float IncrementLevelPlaytime(string levelClass, long level, float time)
        {
            return SecurePrefs.AddFloat(GetLevelPrefsKey(levelClass, level.ToString() + "_playtime"), time);
        }

        /// <summary>
        /// Writes zero to the same key IncrementLevelPlaytime adds to.
        /// </summary>
        public void ResetLevelPlaytime(string levelClass, long level)
        {
            SecurePrefs.SetFloat(GetLevelPrefsKey(levelClass, level.ToString() + "_playtime"), 0f);
        }

        #endregion
        
        #region Scenes

        /// <summary>
        /// Input is disabled during the fade and re-enabled just before the shop scene is added on
        /// top of the current one.
        /// </summary>
        public void OpenShop()
        {
            AlbezaController.Instance.DisableInput();
            PanelFade.Show(() =>
            {
                AlbezaController.Instance.EnableInput();
                SceneManager.LoadScene("Shop", LoadSceneMode.Additive);
            });
            // Counts store openings for the user properties; it is recorded when the fade starts,
            // before the scene loads.
            SecurePrefs.AddLong(TkOpenStore);
        }

        public void OpenCosmetic()
        {
            AlbezaController.Instance.DisableInput();
            PanelFade.Show(() =>
            {
                AlbezaController.Instance.EnableInput();
                SceneManager.LoadScene("Cosmetic", LoadSceneMode.Additive);
            });
        }

        /// <summary>
        /// Starts the coroutine on this object, so the callback is handed over only after the scene
        /// is loaded.
        /// </summary>
        public void ShowNotEnoughCoins(System.Action callback)
        {
            StartCoroutine(ShowNotEnoughCoinsCoroutine(callback));
        }

        /// <summary>
        /// LoadScene does not finish within the call, so the loop waits frame by frame until the
        /// scene reports loaded before its controller instance is used.
        /// </summary>
        private IEnumerator ShowNotEnoughCoinsCoroutine(System.Action callback)
        {
            SceneManager.LoadScene("NotEnoughCoins", LoadSceneMode.Additive);
            while (!SceneManager.GetSceneByName("NotEnoughCoins").isLoaded)
            {
                yield return null;
            }
            // The controller instance comes from the newly loaded scene.
            NotEnoughCoinsController.Instance.SetCallback(callback);
        }

        /// <summary>
        /// Any open Gacha scene is unloaded before a fresh one is added, so the gacha starts over.
        /// </summary>
        public void NewGacha()
        {
            if (SceneManager.GetSceneByName("Gacha").isLoaded)
            {
                SceneManager.UnloadSceneAsync("Gacha");
            }
            SceneManager.LoadScene("Gacha", LoadSceneMode.Additive);
        }

        public void NewGachaBall()
        {
            if (SceneManager.GetSceneByName("GachaBall").isLoaded)
            {
                SceneManager.UnloadSceneAsync("GachaBall");
            }
            SceneManager.LoadScene("GachaBall", LoadSceneMode.Additive);
        }

        /// <summary>
        /// Shows the rate dialog and reports through the optional callback whether the player
        /// rated.
        /// </summary>
        public void ShowRateUs(System.Action<bool> callback = null)
        {
            // The first two callbacks store true under RatePrefsKey and report true, the third
            // stores false and reports false, and the fourth reports false without touching the
            // stored flag.
            AlbezaController.Instance.ShowRateUs("com.example.app", "Enjoying Happy Glass?", "Please kindly leave a rate for us.", "RATE NOW!", "No, thanks", "Remind me later",
                () =>
                {
                    SecurePrefs.SetBool(RatePrefsKey, true);
                    if(callback != null)
                    {
                        callback.Invoke(true);
                    }
                },
                () =>
                {
                    SecurePrefs.SetBool(RatePrefsKey, true);
                    if (callback != null)
                    {
                        callback.Invoke(true);
                    }
                },
                () =>
                {
                    SecurePrefs.SetBool(RatePrefsKey, false);
                    if (callback != null)
                    {
                        callback.Invoke(false);
                    }
                },
                () =>
                {
                    if (callback != null)
                    {
                        callback.Invoke(false);
                    }
                });
        }

        public void OpenSettings()
        {
            AlbezaController.Instance.DisableInput();
            PanelFade.Show(() =>
            {
                AlbezaController.Instance.EnableInput();
                SceneManager.LoadScene("Settings", LoadSceneMode.Additive);
            });
        }

        #endregion

        #region Ads

        public void ShowInterstitialAd()
        {
            AlbezaController.Instance.ShowInterstitialAd();
            Debug.LogError("----- show full in appcontroller script");
        }

        /// <summary>
        /// Plays a rewarded ad and runs callback when the reward callback fires; source is passed
        /// through to the ad controller.
        /// </summary>
        public void ShowRewardedAd(Action callback, string source)
        {
            // When no ad is ready the no-ads click counter is increased, and the show call is
            // still made.
            if (!AlbezaController.Instance.IsRewardedAdAvailable)
            {
                SecurePrefs.AddLong(TkClickNoAds);
            }

            AlbezaController.Instance.ShowRewardedAd(() =>
            {
                // The reward time is stored before the caller's callback runs.
                lastRewardedAdWatched = Time.time;
                callback();
            }, source);
        }

        #endregion

        #region Save & Load

        /// <summary>
        /// Offers to restore progress from the cloud copy; nothing happens until SecurePrefs is
        /// initialized.
        /// </summary>
        public void LoadFromCloud()
        {
            if (!SecurePrefs.IsInitialized)
            {
                return;
            }
            byte[] data = CloudPrefs.GetBytes(CloudDataPrefsKey);
            // A null or empty blob is treated as no save.
            if (data != null && data.Length > 0)
            {
                MNPopup popup = new MNPopup("Load", "Data loaded successfully!");
                popup.AddAction("Ok", () =>
                {
                    try
                    {
                        // Consent choices made on this device are read before Deserialize replaces
                        // the store and written back afterwards, so a restore never changes them.
                        bool analyticsConsent = AlbezaController.Instance.AnalyticsConsent;
                        bool adsConsent = AlbezaController.Instance.AdsConsent;

                        // Replaces the whole store with the cloud bytes; a failure here skips the
                        // scene reload and shows the error popup instead.
                        SecurePrefs.Deserialize(data);

                        SecurePrefs.SetBool("gdpr_analytics", analyticsConsent);
                        SecurePrefs.SetBool("gdpr_ads", adsConsent);

                        // Reloads the Main scene after the fade so every screen reads the restored
                        // values.
                        PanelFade.Show(() =>
                        {
                            SceneManager.LoadScene("Main");
                        });
                    }
                    catch (Exception ex)
                    {
                        // The exception message is logged and the player only sees a generic
                        // message.
                        Debug.LogError("Error parsing save file: " + ex.Message);
                        MNPopup failed = new MNPopup("Error", "The saved data could not be loaded.");
                        failed.AddAction("Ok", () =>
                        {

                        });
                        failed.Show();
                    }
                });
                popup.Show();
            }
            else
            {
                // Shown when the cloud key holds nothing.
                MNPopup popup = new MNPopup("Load", "No save data was found.");
                popup.AddAction("Ok", () =>
                {

                });
                popup.Show();
            }
        }

        /// <summary>
        /// Uploads the whole serialized SecurePrefs store under the data key and tells the player
        /// whether synchronizing succeeded.
        /// </summary>
        public void SaveToCloud()
        {
            if (!SecurePrefs.IsInitialized)
            {
                return;
            }

            CloudPrefs.SetBytes(CloudDataPrefsKey, SecurePrefs.Serialize());
            // The popup depends only on the result of Synchronize.
            if (CloudPrefs.Synchronize())
            {
                MNPopup popup = new MNPopup("Save", "Save successful!");
                popup.AddAction("Ok", () =>
                {

                });
                popup.Show();
            }
            else
            {
                MNPopup popup = new MNPopup("Error", "iCloud is currently disabled. Please enable iCloud to save progress.");
                popup.AddAction("Ok", () =>
                {

                });
                popup.Show();
            }
        }

        #endregion
         
        #region Prize

        /// <summary>
        /// Builds a new prize order from the template, stores it as comma-separated enum numbers
        /// and returns that text.
        /// </summary>
        private string RenewFreePrizeCycle()
        {
            // Renew cycle
            List<FreePrizeType> list = new List<FreePrizeType>(freePrizeCycleTemplate);

            // Each position is swapped with a randomly chosen index anywhere in the list, so the
            // counts from the template are kept and only the order changes.
            for (int i = 0; i < list.Count; i++)
            {
                int indexA = Random.Range(0, list.Count);
                var temp = list[i];
                list[i] = list[indexA];
                list[indexA] = temp;
            }

            // Stored as enum integers, for example "0,0,1,3,...", which GetCurrentFreePrizeType
            // parses back.
            string[] cycles = new string[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                cycles[i] = ((int)list[i]).ToString();
            }

            string cyclePrefs = string.Join(",", cycles);
            SecurePrefs.SetString(FreePrizeCyclePrefsKey, cyclePrefs);
            return cyclePrefs;
        }

        /// <summary>
        /// Enum values are written to SecurePrefs as their integers, so reordering members would
        /// change what stored cycles mean.
        /// </summary>
        public enum FreePrizeType
        {
            Gacha,
            GachaBall,
            CosmeticWater,
            CosmeticGlass,
            CosmeticPen,
        }

        /// <summary>
        /// Picks the next free prize: old players first get one random cosmetic then one GachaBall,
        /// free_prize_mode 1 picks uniformly from the five types, and otherwise the stored cycle is
        /// followed.
        /// </summary>
        public FreePrizeType GetCurrentFreePrizeType()
        {
            // Moves the flag to 2, so the very next call returns GachaBall.
            if (isOldUser == 1)
            {
                isOldUser = 2;
                FreePrizeType[] availablePrizes = new FreePrizeType[]
                {
                    FreePrizeType.CosmeticWater,
                    FreePrizeType.CosmeticGlass,
                    FreePrizeType.CosmeticPen,
                };
                return availablePrizes[Random.Range(0, availablePrizes.Length)];
            }

            if (isOldUser == 2)
            {
                isOldUser = 0;
                return FreePrizeType.GachaBall;
            }

            // In this mode each of the five types has an equal chance and the stored cycle and
            // index are untouched.
            if (RemoteVars.Get<int>("ads", "free_prize_mode") == 1)
            {
                FreePrizeType[] availablePrizes = new FreePrizeType[]
                {
                    FreePrizeType.Gacha,
                    FreePrizeType.GachaBall,
                    FreePrizeType.CosmeticWater, FreePrizeType.CosmeticGlass, FreePrizeType.CosmeticPen,
                };
                return availablePrizes[Random.Range(0, availablePrizes.Length)];
            }

            // Cycle
            string cyclePrefs = SecurePrefs.GetString(FreePrizeCyclePrefsKey);
            // A new order is made only when the stored text is missing or empty; once it exists
            // the same order repeats after the index wraps.
            if (string.IsNullOrEmpty(cyclePrefs))
            {
                cyclePrefs = RenewFreePrizeCycle();
            }
            string[] cycles = cyclePrefs.Split(',');

            // Get cycle
            List<FreePrizeType> cycleList = new List<FreePrizeType>(cycles.Length);
            for (int i = 0; i < cycles.Length; i++)
            {
                int parsed = 0;
                // An entry that fails to parse becomes 0, which is Gacha.
                if (!int.TryParse(cycles[i], out parsed))
                {
                    parsed = 0;
                }

                cycleList.Add((FreePrizeType)parsed);
            }

            // Get off current
            int index = SecurePrefs.GetInt(FreePrizeCycleIndexPrefsKey);
            // The index is saved one past the item returned, so it reaches the list length after
            // the last item and wraps to 0 on the next call: with 18 items, index 18 returns the
            // first item again.
            if (index >= cycleList.Count)
            {
                index = 0;
            }
            var cycle = cycleList[index];

            // Next cycle
            ++index;
            // The advanced index is written before returning, so each call consumes one cycle
            // slot.
            SecurePrefs.SetInt(FreePrizeCycleIndexPrefsKey, index);

            return cycle;
        }

        /// <summary>
        /// If no GalriTraUtils exists, a "Singletons" object carrying one is built.
        /// </summary>
        private void OnEnable()
        {
            // FindObjectOfType only finds active objects and the check repeats each time this
            // component is enabled.
            if (FindObjectOfType<GalriTraUtils>() == null)
            {
                var singletons = new GameObject("Singletons");
                singletons.AddComponent<GalriTraUtils>();
            }
        }
        
        #endregion
    }
}
