/*
 * Builds analytics events and user properties, stamps them with play-time figures and per-key
 * order counters stored in SecurePrefs, and hands them to subscriber callbacks. Callers build
 * dictionaries with the Payload helpers and pass them to Log. Log flattens them to strings and
 * raises onEventLogged, or queues the event while IsReady is false. FlushLogQueue replays queued
 * events in order once ready. IsReady needs SecurePrefs initialized, Start to have run, and the
 * optional isReadyValidation to pass. InitializeSession anchors active time and records the
 * first-session timestamp and build version once per install.
 */
using System;
using System.Collections.Generic;
using Five;
using UnityEngine;

namespace Albeza
{
    public sealed class Tracker : Singleton<Tracker>
    {
        //cache
        public const string PrefsActiveTime = "TRB_PlayActiveTime";
        public const string PrefsFirstSessionTime = "TRB_FirstSessionTime";
        public const string PrefsFirstSessionBuildVersion = "TRB_FirstSessionBuildVersion";
        public const string PrefsFirstSessionPlayTime = "TRB_FirstSessionPlayTime";

        /// <summary>
        /// Namespaces the order counters in SecurePrefs, so the key "iapOrder" is stored as
        /// "TR_iapOrder".
        /// </summary>
        public const string TrackerPrefix = "TR_";

        /// <summary>
        /// An event logged before IsReady; the payload dictionaries are kept by reference, so
        /// changes made to them after Log returns appear when the queue is flushed.
        /// </summary>
        private struct LogQueue
        {
            public string name;
            public Dictionary<string, object>[] payloads;
        }
        private static List<LogQueue> logQueue = new List<LogQueue>();

        /// <summary>
        /// Set only in Start, so IsReady stays false until the Tracker component has started.
        /// </summary>
        private static bool isInstantiated;
        private static DateTime? instantiateTime;
        private static DateTime? lastTrackTime;

        /// <summary>
        /// Starts at 0, so an UpdateUserProperties call within the first 10 seconds of
        /// realtimeSinceStartup is ignored.
        /// </summary>
        private static float lastUserUpdate;
        private static bool isFirstSession;

        /// <summary>
        /// Null means no extra check; otherwise IsReady also requires this to return true.
        /// </summary>
        public static Func<bool> isReadyValidation;
        public static Action<string, Dictionary<string, string>> onEventLogged;
        public static Action<Dictionary<string, string>> onUserPropertiesUpdated;
        public static Action<Dictionary<string, string>> onUserPropertiesReady;

        public static Action<Dictionary<string, object>> onPayloadBasicCreated;
        public static Action<Dictionary<string, object>> onPayloadIAPCreated;

        #region Variable
        public static bool IsReady //For Provider - AppsFlyer, Tapjoy, ...
        {
            get
            {
                if (!SecurePrefs.IsInitialized)
                {
                    return false;
                }
                if (!isInstantiated)
                {
                    return false;
                }
                //When SDK was ready
                return isReadyValidation == null ||
                    isReadyValidation();
            }
        }

        /// <summary>
        /// Ticks (100 ns units) since instantiateTime; the first read sets the mark and returns 0,
        /// and ForceResetInstantiateTime restarts it.
        /// </summary>
        public static long CurrentPlayTimeActive
        {
            get
            {
                if (instantiateTime == null)
                {
                    instantiateTime = DateTime.UtcNow;
                }
                return DateTime.UtcNow.Ticks - instantiateTime.GetValueOrDefault().Ticks;
            }
        }
        /// <summary>
        /// Every read has a side effect: it adds the ticks elapsed since lastTrackTime to the
        /// persisted total, moves the mark to now, and returns the value from AddLong.
        /// </summary>
        public static long PlayTimeActive
        {
            get
            {
                // A read before InitializeSession runs it first, so the mark is never tick zero.
                InitializeSession();
                long add = SecurePrefs.AddLong(PrefsActiveTime, DateTime.UtcNow.Ticks - lastTrackTime.GetValueOrDefault().Ticks);
                lastTrackTime = DateTime.UtcNow;
                return add;
            }
        }
        /// <summary>
        /// Ticks since the first-session timestamp, never less than the active total; each
        /// PlayTimeActive read here also advances the persisted active time.
        /// </summary>
        public static long PlayTimeTotal
        {
            get
            {
                long total = DateTime.UtcNow.Ticks - SecurePrefs.GetLong(PrefsFirstSessionTime);
                if (total < PlayTimeActive)
                {
                    total = PlayTimeActive;
                }
                return total;
            }
        }
        #endregion

        #region Helper
        public static long GetOrder(string key)
        {
            return SecurePrefs.GetLong(TrackerPrefix + key);
        }

        /// <summary>
        /// Counters persist across sessions under TrackerPrefix + key.
        /// </summary>
        public static long AddOrder(string key, long amount = 1)
        {
            return SecurePrefs.AddLong(TrackerPrefix + key, amount);
        }

        /// <summary>
        /// Uses the current culture, so the decimal separator can differ by device; 1.236 gives
        /// "1.24" with a period separator.
        /// </summary>
        public static string Decimal(double v)
        {
            return string.Format("{0:0.00}", v);
        }

        public static string Decimal3(double v)
        {
            return string.Format("{0:0.000}", v);
        }

        public static Dictionary<string, object> PayloadBasic()
        {
            // 3.6e10 ticks make one hour (1e7 ticks per second times 3600), so 5.4e10 ticks
            // becomes 1.5 and is sent as "1.50".
            float playtimeActive = PlayTimeActive / 3.6e10f;
            float playtimeTotal = PlayTimeTotal / 3.6e10f;
            Dictionary<string, object> payload = new Dictionary<string, object>
            {
                { "playtimeActive", Decimal(playtimeActive) },
                { "playtimeTotal", Decimal(playtimeTotal) },
                { "sendTrackEventOrder", AddOrder("sendTrackEventOrder", 1) }
            };

            // Subscribers can add or change fields before the dictionary is returned to the
            // caller.
            if (onPayloadBasicCreated != null)
            {
                onPayloadBasicCreated(payload);
            }
            return payload;

        }
        /// <summary>
        /// With addOrder false, AddOrder gets an amount of 0 instead of 1, so the purchase is
        /// reported without counting toward iapOrder.
        /// </summary>
        public static Dictionary<string, object> PayloadIAP(string id, string iapCurrency, decimal iapPrice, bool addOrder)
        {
            Dictionary<string, object> payload = new Dictionary<string, object>
            {
                { "iapID", id },
                { "iapCurrency", iapCurrency },
                { "iapPrice", iapPrice },
                { "iapOrder", AddOrder("iapOrder", addOrder ? 1 : 0) }//Must add order for certain event
            };

            if (onPayloadIAPCreated != null)
            {
                onPayloadIAPCreated(payload);
            }
            return payload;
        }

        public static Dictionary<string, object> PayloadWatchVideo(string source)
        {
            Dictionary<string, object> payload = new Dictionary<string, object>
            {
                { "watchVideoSource", source },
                { "watchVideoOrder", AddOrder("watchVideoOrder", 1) }//Must add order for certain event
            };

            return payload;
        }

        public static Dictionary<string, object> PayloadRequestInterstitial()
        {
            Dictionary<string, object> payload = new Dictionary<string, object>
            {
                { "interstitialRequestOrder", AddOrder("interstitialRequestOrder", 1) }
            };
            return payload;
        }

        public static Dictionary<string, object> PayloadInterstitial()
        {
            Dictionary<string, object> payload = new Dictionary<string, object>
            {
                { "interstitialOrder", AddOrder("interstitialOrder", 1) }//Must add order for certain event
            };

            return payload;
        }
        #endregion

        #region API
        /// <summary>
        /// Runs its body only while lastTrackTime is null, so later calls do nothing. The
        /// first-session check depends on whether PrefsFirstSessionTime already exists, and
        /// isFirstSession stays true for the rest of that run.
        /// </summary>
        public static void InitializeSession()
        {
            if (lastTrackTime == null)
            {
                lastTrackTime = DateTime.UtcNow;

                //check first session
                isFirstSession = !SecurePrefs.HasKey(PrefsFirstSessionTime);
                if (isFirstSession)
                {
                    SecurePrefs.SetLong(PrefsFirstSessionTime, DateTime.UtcNow.Ticks);
                    SecurePrefs.SetString(PrefsFirstSessionBuildVersion, Application.version);
                }
            }
        }

        /// <summary>
        /// Marks the tracker as instantiated; this is one of the IsReady conditions, so queued
        /// events can be flushed only after Start.
        /// </summary>
        private void Start()
        {
            isInstantiated = true;
            if (instantiateTime == null)
            {
                instantiateTime = DateTime.UtcNow;
            }
            InitializeSession();
        }

        public void ForceResetInstantiateTime()
        {
            instantiateTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Replays queued events in the order they were logged; each item is removed before Log
        /// runs, and Log checks IsReady again.
        /// </summary>
        public void FlushLogQueue()
        {
            if (!IsReady)
            {
                return;
            }

            while (logQueue.Count > 0)
            {
                LogQueue item = logQueue[0];
                logQueue.RemoveAt(0);
                Singleton<Tracker>.Instance.Log(item.name, item.payloads);
            }
        }

        /// <summary>
        /// Payload dictionaries are merged left to right into one string map.
        /// </summary>
        public void Log(string name, params Dictionary<string, object>[] payloads)
        { //dynamic payloads
            if (!IsReady)
            {
                logQueue.Add(new LogQueue
                {
                    name = name,
                    payloads = payloads
                });
                return;
            }

            Dictionary<string, string> eventPayload = new Dictionary<string, string>();
            for (int i = 0; i < payloads.Length; i++)
            {
                foreach (KeyValuePair<string, object> kv in payloads[i])
                {
                    // On a duplicate key, the value from a later payload overwrites an earlier
                    // one.
                    eventPayload[kv.Key] = kv.Value.ToString();
                }
            }

            // Without an onEventLogged subscriber, the flattened event is discarded.
            if (onEventLogged != null)
            {
                onEventLogged(name, eventPayload);
            }
        }

        public void UpdateUserProperties()
        {
            if (IsReady == false)
            {
                return;
            }

            // Throttle: lastUserUpdate is set only after a completed update, so ignored calls do
            // not push the 10 s window forward.
            if (Time.realtimeSinceStartup - lastUserUpdate < 10.0f)
            {
                return;// sooner than 10s, ignore this change
            }

            Dictionary<string, string> payload = new Dictionary<string, string>();
            payload["user.installBuildVersion"] = SecurePrefs.GetString(PrefsFirstSessionBuildVersion);
            payload["user.currentBuildVersion"] = Application.version;
            if (isFirstSession)
            {
                // Whole minutes since the first launch, by integer division: 150 s is 1.5e9 ticks,
                // divided by 6e8 ticks per minute gives 1. The value is saved so later sessions
                // report it.
                long first = (DateTime.UtcNow.Ticks - SecurePrefs.GetLong(PrefsFirstSessionTime)) / TimeSpan.TicksPerMinute;
                payload["user.playtimeFirstSession"] = first.ToString();
                SecurePrefs.SetLong(PrefsFirstSessionPlayTime, first);
            }
            else
            {
                payload["user.playtimeFirstSession"] = SecurePrefs.GetLong(PrefsFirstSessionPlayTime).ToString();
            }

            if (onUserPropertiesUpdated != null)
            {
                onUserPropertiesUpdated(payload);
            }

            // Both callbacks receive the same dictionary instance, so changes the first subscriber
            // makes are visible to the second.
            if (onUserPropertiesReady != null)
            {
                onUserPropertiesReady(payload);
            }

            lastUserUpdate = Time.realtimeSinceStartup;
        }
        #endregion
    }
}
