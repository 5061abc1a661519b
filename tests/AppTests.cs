/*
 * Runs the app end to end through one Session per test. The constructor takes options such as
 * gdpr, a remote-config JSON string or a data folder. Commands such as wait, tap, popup, swipe,
 * key, pause and quit drive the app, and the checks read the screen dump, the log and values
 * fetched by dotted path with Get. Do and Run return what their own commands printed, so a test
 * can check a single tap, while Log keeps growing over the whole session. Call reaches a type's
 * member by name, and the tests use it to settle a pending store purchase and to rewrite a stored
 * pref.
 */
using System;
using System.IO;
using Xunit;

namespace Tests
{
    public class AppTests
    {
        /// <summary>
        /// With gdpr on, the GDPR panel opens over Main and the attribution SDK stays off until
        /// consent is given. Declining analytics in the first pass shows as OFF in the settings
        /// later, and turning it back on there starts tracking.
        /// </summary>
        [Fact]
        public void Gdpr_ConsentIsAskedFirst_AnalyticsStartOnlyWithIt_AndIsShownAgainInSettings()
        {
            using var game = new Session(gdpr: true);
            game.Do("wait 2");
            var screen = game.Screen();
            Assert.Contains("scenes: Main, GDPR", screen);
            Assert.Contains("[Main] Canvas/PanelGDPR/ButtonPrivacy: button -> MainController.FixGDPRSettings", screen);
            Assert.DoesNotContain("[AppsFlyer] startSDK", game.Log);

            // Goes through the consent screens and taps the first toggle, which the later settings
            // dump shows to be analytics switched off while ads stay on.
            game.Run("tap GDPRController.ShowSettingsIntro", "tap GDPRController.ShowSettings", "tap ToggleSetting#0.Toggle",
                     "tap GDPRController.AcceptNewSettings", "tap GDPRController.Understand", "wait 1");
            // Consent is now confirmed, but analytics was declined, so the SDK must still not have
            // started.
            Assert.DoesNotContain("[AppsFlyer] startSDK", game.Log);
            Assert.DoesNotContain("PanelGDPR", game.Screen());
            Assert.True(game.Get("Albeza.AlbezaController.Instance.IsGDPRConsentConfirmed"));

            game.Run("tap MainController.ShowSettings", "wait 1", "tap SettingsController.ShowGDPR", "wait 1");
            screen = game.Screen();
            Assert.Contains("toggleAnalytics/stateText: \"OFF\"", screen);
            Assert.Contains("toggleAds/stateText: \"ON\"", screen);

            // Tapping the same first toggle again turns analytics back on, and accepting it now
            // starts all three analytics services.
            game.Run("tap ToggleSetting#0.Toggle", "tap GDPRController.AcceptNewSettings", "wait 1");
            Assert.Contains("[AppsFlyer] startSDK", game.Log);
            Assert.Contains("[Swrve] NamedEvent ui.gameplayReady", game.Log);
            Assert.Contains("[UnityAnalytics] Analytics.enabled = True", game.Log);
        }

        /// <summary>
        /// Each command acts on the state left by the ones before it, so the order of these steps
        /// is part of what is tested.
        /// </summary>
        [Fact]
        public void Settings_SoundToggles_CloudSaveAndLoad_Links()
        {
            using var game = new Session();
            game.Run("wait 1", "tap MainController.ShowSettings", "wait 1", "tap SettingsController.ToggleMusic", "tap SettingsController.ToggleSFX");
            var screen = game.Screen();
            Assert.Contains("musicText: \"MUSIC : OFF\"", screen);
            Assert.Contains("sfxText: \"SFX : OFF\"", screen);
            Assert.Contains("AudioManager: audio bgm muted", screen);
            // With SFX muted, the tap's own output has no [Audio] line, so button clicks follow
            // the sound setting.
            Assert.DoesNotContain("[Audio]", game.Do("tap SettingsController.RateUs"));

            // Dismisses the rate prompt that RateUs opened, then saves to the cloud while the
            // balance is still 200.
            game.Run("popup No, thanks", "tap SettingsController.SaveProgress");
            Assert.Contains("popup: \"Save\" \"Save successful!\"", game.Screen());
            game.Run("popup Ok", "tap SettingsController.LikeUs", "tap SettingsController.FollowUs");
            Assert.Contains("[OpenURL] https://play.google.com/store/apps/details?id=com.example.waterline", game.Log);

            // The 500 test coins (200 + 500 = 700) are not in the cloud save, so loading it brings
            // the balance back to 200 and reloads Main alone; the newline in the check rules out
            // any other scene.
            game.Run("tap AppController.AddCoins 500 test", "tap SettingsController.LoadProgress", "popup Load", "popup Ok", "wait 2");
            screen = game.Screen();
            Assert.Contains("scenes: Main\n", screen);
            Assert.Contains("Canvas/PanelCoins/Value: \"200\"", screen);

            // Overwrites the cloud save in the session's data folder with a payload the app cannot
            // load, so the next load must show the error popup.
            File.WriteAllText(Path.Combine(game.Data, "cloud_prefs.json"), "{\"data\":\"" + Convert.ToBase64String(new byte[64]) + "\"}");
            game.Run("tap MainController.ShowSettings", "wait 1", "tap SettingsController.LoadProgress", "popup Load", "popup Ok");
            Assert.Contains("popup: \"Error\" \"The saved data could not be loaded.\"", game.Screen());
        }

        [Fact]
        public void Progress_IsKeptAcrossStarts_AndACorruptSaveStartsFresh()
        {
            // A new temporary folder shared by three sessions, so what one session writes the next
            // one reads.
            var data = Path.Combine(Path.GetTempPath(), "wl-" + Guid.NewGuid().ToString("N"));
            using (var first = new Session(data))
            {
                // Wins level 1 with a short stroke under the spout, goes home and quits, which
                // writes the save to the folder.
                first.Run("wait 1", "tap MainController.LoadGame", "wait 1", "swipe -2 -4 -1 -4", "wait 6", "tap MainFlowView.Home", "wait 1", "quit");
            }
            using (var second = new Session(data))
            {
                second.Do("wait 1");
                Assert.Contains("LevelText: \"LEVEL 2\"", second.Screen());
                // Level 1 was kept with three stars, and the menu now offers level 2.
                Assert.Equal(3L, second.Get("Water.AppController.Instance.CurrentStars"));
            }
            // Nine arbitrary bytes in place of the save: the third start must log the parse error
            // and begin again at level 1.
            File.WriteAllBytes(Path.Combine(data, "save.dat"), new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 });
            using (var third = new Session(data))
            {
                third.Do("wait 1");
                Assert.Contains("[Error] Error parsing save file", third.Log);
                Assert.Contains("LevelText: \"LEVEL 1\"", third.Screen());
            }
            Directory.Delete(data, true);
        }

        [Fact]
        public void Escape_AsksToQuit_NoKeepsPlaying_YesSavesAndQuits()
        {
            using var game = new Session();
            game.Run("wait 1", "key Escape");
            Assert.Contains("popup: \"Quit\" \"Are you sure you want to quit?\" [NO] [YES]", game.Screen());
            game.Run("popup NO", "wait 1");
            Assert.Contains("LevelText", game.Screen());
            // Deleting the save first means the file found after YES was written by quitting.
            File.Delete(Path.Combine(game.Data, "save.dat"));
            game.Run("key Escape", "popup YES");
            Assert.Contains("[Application] Quit", game.Log);
            Assert.True(File.Exists(Path.Combine(game.Data, "save.dat")));
        }

        [Fact]
        public void ButtonExClick_PlaysTheClickAndPunchesTheButton()
        {
            using var game = new Session();
            game.Do("wait 1");
            // Trim drops the line ending, so the tap must print the click sound and nothing else.
            Assert.Equal("[Audio] play click", game.Do("tap MainController.LoadGame").Trim());
            // At 0.05 s into the punch animation, the button's scale reads 0.89.
            game.Do("wait 0.05");
            Assert.Contains("Canvas/ButtonPlay: button -> MainController.LoadGame (scaled 0.89)", game.Screen());
        }

        [Fact]
        public void PushNotifications_RaiseTheirEventsWithThePayload()
        {
            using var game = new Session();
            game.Do("wait 1");
            // The text after the method name is passed as the payload and comes back unchanged in
            // each push event line.
            Assert.Contains("[Push] received {\"campaign\":\"spring\"}", game.Do("tap AlbezaController.OnNotificationReceived {\"campaign\":\"spring\"}"));
            Assert.Contains("[Push] opened {\"campaign\":\"fall\"}", game.Do("tap AlbezaController.OnOpenedFromPushNotification {\"campaign\":\"fall\"}"));
        }

        [Fact]
        public void Interstitials_FollowTheRemoteMode_AndStopWithRemoveAds()
        {
            // Remote config sets interstitial mode 0 and a repeat of 2.
            using var game = new Session(remote: "{\"ads\":{\"interstitial_mode\":0,\"interstitial_repeat\":2}}");
            game.Run("wait 1", "tap MainController.LoadGame", "wait 1");
            ((Action<string>)game.Get("MoPubManager.OnInterstitialLoadedEvent"))("");
            game.Run("swipe -2 -4 -1 -4", "wait 7");
            // Mode 0 reads back as the Counter method, and the first finished level shows no ad.
            Assert.Equal("Counter", game.Get("Albeza.AlbezaController.Instance.interstitialMethod").ToString());
            Assert.DoesNotContain("ShowInterstitialAd", game.Log);
            // The second finished level shows one, matching the repeat of 2.
            game.Run("tap MainFlowView.Retry", "wait 1.5", "swipe -2 -4 -1 -4", "wait 7");
            Assert.Contains("[MoPub] ShowInterstitialAd", game.Log);

            game.Run("tap MainFlowView.Shop", "wait 1", "tap ButtonRemoveAds.OnClick");
            // Completes the pending remove-ads purchase that the shop tap started.
            game.Call("UnityEngine.Purchasing.StoreStandIn", "PayPending", "com.example.waterline.ads.remove");
            game.Run("wait 0.1", "popup Ok", "tap ShopController.Back", "wait 1");
            // Marks the log length, so the last check covers only output written after remove-ads
            // was bought.
            var before = game.Log.Length;
            game.Run("tap MainFlowView.Retry", "wait 1.5", "swipe -2 -4 -1 -4", "wait 7");
            Assert.Contains("panelResult/starsText", game.Screen());
            Assert.DoesNotContain("ShowInterstitialAd", game.Log.Substring(before));
        }

        [Fact]
        public void CrossPromo_IsHiddenWhileTheMenuFadesIn_AndRefreshesOnResume()
        {
            using var game = new Session();
            game.Do("wait 1");
            // One second after launch the menu is still fading in, so the cross-promo panel is not
            // shown yet.
            Assert.DoesNotContain("PanelCrossPromo", game.Screen());
            // Pausing and resuming must ask the Android ad service for the next ad, which shows in
            // Run's returned output.
            Assert.Contains("[Android] com.applovin.sdk.AppLovinSdk.getInstance().getAdService().loadNextAdForZoneId", game.Run("pause", "resume"));
        }

        [Fact]
        public void RetentionDays_AreReportedOnceTheFirstSessionIsThatOld()
        {
            using var game = new Session();
            game.Do("wait 1");
            foreach (var (days, expected) in new[] { (1, "retained.1day"), (3, "retained.3day"), (7, "retained.7day") })
            {
                // Moves the stored first-session time back by the given days plus one minute; for
                // 3 days that is now − 3 days − 1 minute, so the threshold has just passed when
                // the next level starts.
                game.Call("Five.SecurePrefs", "SetLong", "TRB_FirstSessionTime", DateTime.UtcNow.Ticks - days * TimeSpan.TicksPerDay - TimeSpan.TicksPerMinute);
                Assert.Contains($"[AppsFlyer] trackRichEvent {expected}", game.Run("tap MainController.LoadGame", "wait 1", "tap MainFlowView.Home", "wait 1"));
            }
            // Passing the three-day mark reports retained.3day only and never a two-day event.
            Assert.DoesNotContain("retained.2day", game.Log);
        }

        [Fact]
        public void PolicyLink_OpensItsAddress()
        {
            using var game = new Session(gdpr: true);
            // The policy link is reachable on the GDPR panel one second after launch.
            game.Run("wait 1", "tap TextMeshProLink.OnPointerClick");
            Assert.Contains("[OpenURL] https://www.example.com/privacy", game.Log);
        }
    }
}
