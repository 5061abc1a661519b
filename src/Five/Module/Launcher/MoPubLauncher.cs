/*
 * Gathers ad unit ids per format, mediation settings and a GDPR flag through chained calls, then
 * on Launch initializes the Android MoPub SDK and loads the plugins for each format. The SDK
 * configuration carries a single ad unit, so the per-format lists matter mainly for the plugin
 * loading that follows.
 */
using System.Collections.Generic;

namespace Five.Module.Launcher
{
    /// <summary>Starts MoPub with its ad units and mediation settings.</summary>
    public class MoPubLauncher : ILauncher
    {
        /// <summary>
        /// Empty by default, so Launch can read Length and pass the arrays on even when a format is
        /// never configured.
        /// </summary>
        private string[] interstitialAdUnits = new string[0];
        private string[] rewardedVideoAdUnits = new string[0];
        private string[] bannerAdUnits = new string[0];
        private readonly List<MoPub.MediationSetting> mediationSettings = new List<MoPub.MediationSetting>();
        private bool forceGdprApplicable;

        public MoPubLauncher LoadInterstitialAdUnits(string[] adUnits)
        {
            interstitialAdUnits = adUnits;
            return this;
        }

        public MoPubLauncher LoadRewardedVideoAdUnits(string[] adUnits)
        {
            rewardedVideoAdUnits = adUnits;
            return this;
        }

        public MoPubLauncher LoadBannerAdUnits(string[] adUnits)
        {
            bannerAdUnits = adUnits;
            return this;
        }

        public MoPubLauncher AddMediationSetting(MoPub.MediationSetting setting)
        {
            mediationSettings.Add(setting);
            return this;
        }

        /// <summary>Treats the user as under GDPR whatever the location (testing consent).</summary>
        public MoPubLauncher ForceGdprApplicable()
        {
            forceGdprApplicable = true;
            return this;
        }

        public void Launch()
        {
            string anyAdUnit = string.Empty;
            // Picks the first unit of the first non-empty list, checking rewarded, then
            // interstitial, then banner. With rewarded empty and interstitial holding two units,
            // the interstitial's first unit is used; with all three lists empty the id stays
            // empty.
            foreach (string[] units in new[] { rewardedVideoAdUnits, interstitialAdUnits, bannerAdUnits })
            {
                if (units.Length > 0)
                {
                    anyAdUnit = units[0];
                    break;
                }
            }

            MoPubAndroid.InitializeSdk(new MoPub.SdkConfiguration
            {
                AdUnitId = anyAdUnit,
                MediationSettings = mediationSettings.ToArray()
            });
            // Applied only after InitializeSdk has been called.
            if (forceGdprApplicable)
            {
                MoPubAndroid.ForceGdprApplicable();
            }

            MoPubAndroid.LoadInterstitialPluginsForAdUnits(interstitialAdUnits);
            MoPubAndroid.LoadRewardedVideoPluginsForAdUnits(rewardedVideoAdUnits);
            MoPubAndroid.LoadBannerPluginsForAdUnits(bannerAdUnits);
        }
    }
}
