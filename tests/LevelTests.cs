/*
 * Plays main levels and the level picker. HintSwipe turns a level's stored hint path into a swipe
 * command, so a test can draw the winning stroke. AtLevel opens a session, waits for the remote
 * values, picks a level and starts it. The tests then check stars, fail reloads, hint payment,
 * rewards for a video, the rate prompt, tutorials and locked chapters and levels.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Tests
{
    public class LevelTests
    {
        /// <summary>The swipe that draws a level's hint path.</summary>
        public static string HintSwipe(string levelClass, int level)
        {
            // Reads the level file copied beside the test binaries under
            // Resources/Levels/<class>/level_<n>.json.
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", "Levels", levelClass, $"level_{level}.json");
            var hint = JsonDocument.Parse(File.ReadAllText(file)).RootElement.GetProperty("metadata").GetProperty("hint");
            // Flattens the metadata.hint array of {x, y} points into one swipe: the points (2.45,
            // 0.8) and (-1.1, -1.2) give "swipe 2.45 0.8 -1.1 -1.2".
            return "swipe " + string.Join(" ", hint.EnumerateArray().Select(p => $"{p.GetProperty("x").GetSingle()} {p.GetProperty("y").GetSingle()}"));
        }

        static Session AtLevel(int level, string remote = null)
        {
            var game = new Session(remote: remote);
            // The 3.5 s wait comes before ChooseLevel, so the remote values are in place when the
            // level starts.
            game.Run("wait 3.5", $"tap AppController.ChooseLevel {level}", "tap MainController.LoadGame", "wait 1");
            return game;
        }

        [Fact]
        public void MainLevel_WaterFillsTheGlass_ResultShowsStarsFromInk_ProgressSavedAndTracked()
        {
            using var game = AtLevel(1);
            // Level 1 opens with the drawing tutorial.
            Assert.Contains("DrawController/Tutorial: sprite tutorial_draw", game.Screen());
            game.Run("swipe -2 -4 -1 -4", "wait 2.5");
            var screen = game.Screen();
            // Once the stroke is drawn, the tutorial is gone and the stroke no longer shows as a
            // line from its start point.
            Assert.DoesNotContain("Tutorial", screen);
            Assert.DoesNotContain("from (-2.00, -4.00)", screen);
            Assert.Contains("LevelController/Glass/Face: sprite face_happy", screen);
            Assert.Matches(@"Waters/drop\(Clone\) x\d+", screen);

            game.Do("wait 4");
            screen = game.Screen();
            // A short stroke uses little ink, which gives three stars: 3 of the 60 on the result.
            Assert.Contains("panelResult/starsText: \"3/60\"", screen);
            Assert.Contains("panelResult/stars2: image star", screen);
            // The reward button varies between gacha, gacha ball and the three free cosmetics, so
            // any of them is accepted.
            Assert.Matches(@"panelResult/button(Gacha|GachaBall|FreeWater|FreeGlass|FreePencil): button -> MainFlowView\.", screen);
            Assert.Equal(3, (int)game.Get("Water.AppController.Instance").GetLevelStars(1L));
            // Winning saves three stars for level 1, moves the current level to 2, and logs the
            // level events.
            Assert.Equal(2L, game.Get("Water.AppController.Instance.CurrentLevel"));
            Assert.Contains("[Swrve] NamedEvent player.successLevel", game.Log);
            Assert.Contains("[AppsFlyer] trackRichEvent unlockLevel.1 {}", game.Log);
            Assert.Contains("[FB] LogAppEvent fb_mobile_level_achieved 0 {\"fb_level\":\"1\"}", game.Log);
        }

        [Fact]
        public void Level_ReloadsWhenTheWaterIsGone_RetryAndHomeWork()
        {
            using var game = AtLevel(3);
            // At level 3 this stroke lets the water be lost, so the level fails and reloads with
            // full ink and no line.
            game.Run("swipe 1.0 1.6 2.6 0.6", "wait 8");
            var screen = game.Screen();
            Assert.Contains("[Swrve] NamedEvent player.failLevel", game.Log);
            Assert.Contains("panelGame/inkText: \"100%\"", screen);
            Assert.DoesNotContain("Spawner/line", screen);

            game.Run("tap MainFlowView.Retry", "wait 1");
            Assert.Contains("[Swrve] NamedEvent player.retryLevel", game.Log);
            game.Run("tap MainFlowView.Home", "wait 1");
            screen = game.Screen();
            Assert.Contains("scenes: Main\n", screen);
            // Leaving without winning keeps the menu on level 3.
            Assert.Contains("LevelText: \"LEVEL 3\"", screen);
        }

        [Fact]
        public void Level_ReloadsWhenTheTimerRunsOut_ShowingTheCountdown()
        {
            using var game = AtLevel(1);
            // A cup that falls onto the glass's rim holds the water: it never reaches the glass and never runs out.
            game.Run("swipe -0.8 0.8 -0.7 -1.0 0.7 -1.0 0.8 0.8", "wait 4.5");
            // The countdown shows 1, 2 or 3; four seconds later the level reloads with its ink
            // back at 100%.
            Assert.Matches("panelTimer/panelTimerText: \"[123]\"", game.Screen());
            game.Do("wait 4");
            Assert.Contains("panelGame/inkText: \"100%\"", game.Screen());
            Assert.Contains("[Swrve] NamedEvent player.failLevel", game.Log);
        }

        [Fact]
        public void Hint_IsPaidWithCoinsThenOpensTheShop_ThenWithHints_OncePerLevel()
        {
            // Remote config prices the hint at 150, so it is paid from the 200 starting coins,
            // leaving 50.
            using var game = AtLevel(3, "{\"hint\":{\"price\":150}}");
            game.Do("tap MainFlowView.ShowHint");
            Assert.Contains("DrawController/Hint(Clone): line of 3 points from (2.45, 0.80) to (-1.10, -1.20)", game.Screen());
            Assert.Equal(50L, game.Get("Water.AppController.Instance.Coins"));
            game.Do("tap MainFlowView.ShowHint");
            // A second hint on the same level is refused with a popup.
            Assert.Contains("popup: \"Hint\" \"No more hints available.\"", game.Screen());

            game.Run("popup Ok", "tap MainFlowView.Retry", "wait 1.5");
            // Retrying the same level shows the hint again without charging: the balance stays at
            // 50.
            Assert.Contains("DrawController/Hint(Clone)", game.Screen());
            Assert.Equal(50L, game.Get("Water.AppController.Instance.Coins"));

            // After winning level 3 with its hint path, a hint on level 4 costs more than the 50
            // left, so it opens the Shop.
            game.Run(HintSwipe("main", 3), "wait 8", "tap MainFlowView.NextLevel", "wait 1.5", "tap MainFlowView.ShowHint", "wait 1");
            Assert.Contains("Shop/Back: button -> ShopController.Back", game.Screen());

            game.Do("tap IAPItem#0.OnClick");
            game.Call("UnityEngine.Purchasing.StoreStandIn", "PayPending", "com.example.waterline.bundle.1");
            game.Run("wait 0.1", "popup Ok", "tap ShopController.Back", "wait 1", "tap MainFlowView.ShowHint");
            // After the bundle purchase, the next hint is taken from the hint count, which reads
            // 14 afterwards.
            Assert.Equal(14L, game.Get("Water.AppController.Instance.Hints"));
            Assert.Contains("DrawController/Hint(Clone)", game.Screen());
        }

        [Fact]
        public void TwoStars_OfferTheThird_ForAVideo()
        {
            using var game = AtLevel(1);
            // A long stroke uses more ink and earns only two stars, and the result then offers a
            // video for the third.
            game.Run("swipe -2.6 -4.5 -2.6 0.5", "wait 5");
            Assert.Contains("CompleteStars/buttonWatchVideo: button -> CompleteStarsController.WatchVideo", game.Screen());
            Assert.Equal(2, (int)game.Get("Water.AppController.Instance").GetLevelStars(1L));
            game.Run("tap CompleteStarsController.WatchVideo", "wait 4");
            // Watching the video raises level 1 to three stars and fills the third star image.
            Assert.Equal(3, (int)game.Get("Water.AppController.Instance").GetLevelStars(1L));
            Assert.Contains("panelResult/stars2: image star", game.Screen());
        }

        [Fact]
        public void RatePromptAtTheRemoteLevel_ThenTheNextChapterAsksForStars()
        {
            // Remote config puts the rate prompt at level 10, where the result shows the rate
            // button instead of the gacha.
            using var game = AtLevel(10, "{\"rate\":{\"level\":10}}");
            game.Run(HintSwipe("main", 10), "wait 8");
            var screen = game.Screen();
            Assert.Contains("panelResult/buttonRateUs: button -> MainFlowView.ShowRateUs", screen);
            Assert.DoesNotContain("buttonGacha", screen);

            game.Do("tap MainFlowView.NextLevel");
            Assert.Contains("[RATE NOW!] [No, thanks] [Remind me later]", game.Screen());
            game.Run("popup RATE NOW!", "tap MainFlowView.NextLevel");
            Assert.Contains("[OpenURL] https://play.google.com/store/apps/details?id=com.example.app", game.Log);
            // Level 11 starts a new chapter, which needs 24 stars, so the popup sends the player
            // to the Levels scene.
            Assert.Contains("popup: \"Locked\" \"Collect 24 stars to unlock more levels.\"", game.Screen());
            game.Run("popup Ok", "wait 1");
            Assert.Contains("scenes: Main, Levels", game.Screen());
        }

        [Fact]
        public void Tutorials_StarsOnceOnLevel2_ChallengesBeforeTheChallengeLevel()
        {
            // With challenge_min_level at 3, the stars tutorial opens on level 2.
            using var game = AtLevel(2, "{\"ui\":{\"challenge_min_level\":3}}");
            Assert.Contains("TutorialStars/Close: button -> TutorialStarsController.Close", game.Screen());
            game.Run("tap TutorialStarsController.Close", "wait 0.5", "tap MainFlowView.Retry", "wait 1.5");
            // The stars tutorial is shown once: a retry of level 2 does not bring it back.
            Assert.DoesNotContain("TutorialStars", game.Screen());

            game.Run(HintSwipe("main", 2), "wait 8", "tap MainFlowView.NextLevel", "wait 1");
            // Finishing level 2 shows the challenges tutorial before level 3 starts.
            Assert.Contains("TutorialChallenges/Skip: button -> TutorialChallengesController.Skip", game.Screen());
            game.Run("tap TutorialChallengesController.Skip", "wait 1.5");
            Assert.Contains("panelGame/levelText: \"Level 3\"", game.Screen());
        }

        [Fact]
        public void LevelPicker_ShowsChaptersLevelsAndLocks_AndPlaysTheChosenLevel()
        {
            using var game = AtLevel(1);
            game.Run("swipe -2 -4 -1 -4", "wait 7", "tap MainFlowView.ChooseLevels", "wait 1");
            var screen = game.Screen();
            // With only level 1 won, chapter 1 shows 3 of its 30 stars, and the 11-20 chapter is
            // locked.
            Assert.Contains("Chapter(Clone)/previewImage: texture 256x256", screen);
            Assert.Contains("Chapter(Clone)/starsText: \"3/30\"", screen);
            Assert.Contains("Chapter(Clone)/levelsText: \"11-20\"", screen);
            Assert.Contains("Chapter(Clone)/panelLocked/Lock: image lock", screen);
            game.Do("tap LevelsCategoryItem#1.OnClick");
            Assert.Contains("popup: \"Locked\" \"Collect 24 stars to unlock more levels.\"", game.Screen());

            game.Run("popup Ok", "tap LevelsCategoryItem#0.OnClick", "wait 1");
            screen = game.Screen();
            Assert.Contains("panelLevels/levelCompletedText: \"1/10\"", screen);
            // Chapter 1 has 10 levels; level 1 is done and level 2 is open, which leaves levels 3
            // to 10 locked: 8 locks.
            Assert.Equal(8, screen.Split('\n').Count(l => l.EndsWith("panelLocked/Lock: image lock")));
            // Item indexes start at 0, so #2 is level 3, which is locked.
            game.Do("tap LevelsItem#2.OnClick");
            Assert.Contains("popup: \"Locked\" \"Complete previous levels to unlock.\"", game.Screen());

            game.Run("popup Ok", "tap LevelsController.BackToChapter", "wait 1");
            Assert.Contains("Chapter(Clone)/levelsText: \"1-10\"", game.Screen());
            // Item #1 starts level 2, whose stars tutorial is closed before the level text is
            // checked.
            game.Run("tap LevelsCategoryItem#0.OnClick", "wait 1", "tap LevelsItem#1.OnClick", "wait 1.5", "tap TutorialStarsController.Close");
            Assert.Contains("panelGame/levelText: \"Level 2\"", game.Screen());
            game.Run("tap MainFlowView.Home", "wait 1", "tap MainController.ChooseLevels", "wait 1", "tap LevelsController.Home", "wait 1");
            Assert.Contains("scenes: Main\n", game.Screen());
        }
    }
}
