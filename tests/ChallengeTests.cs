/*
 * Plays the three challenge modes with challenge_min_level set to 1 by remote config, so that
 * challenges open from the first level. The menu reads that value only when it is shown again, so
 * InChallenges and the menu test visit Levels and come back before the challenges button appears.
 * Flip makes one swipe and waits out the flight, then returns the glass face, the score and the
 * coin balance, so a test can compare all three as one tuple. Coin checks start from the 200 a new
 * session has.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class ChallengeTests
    {
        /// <summary>With the challenges opened by the remote values; the menu reads them when it shows again.</summary>
        static Session InChallenges()
        {
            var game = new Session(remote: "{\"ui\":{\"challenge_min_level\":1}}");
            // The first 3.5 s let the remote values arrive before the menu is shown again.
            game.Run("wait 3.5", "tap MainController.ChooseLevels", "wait 1", "tap LevelsController.Home", "wait 1", "tap MainController.ChooseChallenges", "wait 1");
            return game;
        }

        [Fact]
        public void ChallengesMenu_ShowsProgress_StartsEachMode_AndGoesHome()
        {
            using var game = new Session(remote: "{\"ui\":{\"challenge_min_level\":1}}");
            game.Do("wait 1");
            // One second in, the menu has not re-read the remote values, so the challenges button
            // is not shown and the tap reports that.
            Assert.Contains("the button for MainController.ChooseChallenges is not shown", game.Do("tap MainController.ChooseChallenges"));
            game.Run("wait 2.5", "tap MainController.ChooseLevels", "wait 1", "tap LevelsController.Home", "wait 1", "tap MainController.ChooseChallenges", "wait 1");
            var screen = game.Screen();
            // Fresh progress: Dont Drop shows 0 of 3 levels, Flippy Glass a best score of 0, and
            // Turn Me On 0 of 2.
            Assert.Contains("Challenges/dontDropText: \"0/3\"", screen);
            Assert.Contains("Challenges/flipText: \"0\"", screen);
            Assert.Contains("Challenges/turnOnText: \"0/2\"", screen);

            // Each tuple names the challenge button, the flow view whose Home button leads back,
            // and a text that only that mode's first screen shows.
            foreach (var (mode, view, shows) in new[] { ("PlayDontDropMe", "DontDropFlowView", "levelText: \"1/3\""), ("PlayFlippyGlass", "FlipFlowView", "bestScoreText: \"0\""), ("PlayTurnMeOn", "TurnOnFlowView", "levelText: \"1/2\"") })
            {
                game.Run($"tap ChallengesController.{mode}", "wait 1");
                Assert.Contains(shows, game.Screen());
                game.Run($"tap {view}.Home", "wait 1", "tap MainController.ChooseChallenges", "wait 1");
            }
            game.Run("tap ChallengesController.Home", "wait 1");
            Assert.Contains("scenes: Main\n", game.Screen());
        }

        [Fact]
        public void DontDrop_FailsWhenABallFalls_PaysForSurviving_HintAndBonus_AndCompletesTheSet()
        {
            using var game = InChallenges();
            // A short stroke that does not save the balls; half a second later the countdown shows
            // 4 or 5.
            game.Run("tap ChallengesController.PlayDontDropMe", "wait 1", "swipe -2 3 -1.5 3", "wait 0.5");
            Assert.DoesNotContain("tutorial", game.Screen());
            Assert.Matches("panelTimer/panelTimerText: \"[45]\"", game.Screen());
            game.Do("wait 3");
            // After three more idle seconds the tutorial hand appears.
            Assert.Contains("dont_drop(Clone)/panelGame/tutorial: image tutorial_hand", game.Screen());

            // The hint costs 100 coins, which takes the balance from 200 to 100.
            game.Do("tap DontDropFlowView.ShowHint");
            Assert.Contains("DrawController/Hint(Clone)", game.Screen());
            Assert.Equal(100L, game.Get("Water.AppController.Instance.Coins"));
            // Drawing the stored hint path wins level 1 and pays a reward of 5.
            game.Run(LevelTests.HintSwipe("dont_drop", 1), "wait 7");
            Assert.Contains("panelResult/rewardText: \"5\"", game.Screen());
            game.Run("tap DontDropFlowView.BonusReward", "wait 3");
            // Taking the bonus reward leaves the balance at 120.
            Assert.Equal(120L, game.Get("Water.AppController.Instance.Coins"));

            for (int level = 2; level <= 3; level++)
            {
                Assert.Contains($"levelText: \"{level}/3\"", game.Screen());
                // Levels 2 and 3 are won with their hint paths, and this takes the balance from
                // 120 to 130.
                game.Run(LevelTests.HintSwipe("dont_drop", level), "wait 7", "tap DontDropFlowView.NextLevel", "wait 3");
            }
            var screen = game.Screen();
            // All three levels done gives 3/3 and the completed badge on the challenges menu.
            Assert.Contains("Challenges/dontDropText: \"3/3\"", screen);
            Assert.Contains("Challenges/dontDropCompleted: image completed", screen);
            Assert.Equal(130L, game.Get("Water.AppController.Instance.Coins"));
        }

        /// <summary>
        /// Checks the flight and the landing on the way: a rotation shows 0.3 s after the swipe,
        /// and 2.7 s later the body sprite line ends with no rotation.
        /// </summary>
        static (string face, int score, long coins) Flip(Session game, string swipe)
        {
            game.Run(swipe, "wait 0.3");
            Assert.Matches(@"Glass/Body: sprite \w+ \(rotated \d+°\)", game.Screen());
            game.Do("wait 2.7");
            var screen = game.Screen();
            Assert.Matches(@"Glass/Body: sprite \w+\r?\n", screen);
            var face = Regex.Match(screen, @"Glass/Face: sprite (\w+)").Groups[1].Value;
            var score = int.Parse(Regex.Match(screen, @"scoreText: ""(\d+)""").Groups[1].Value);
            return (face, score, game.Get("Water.AppController.Instance.Coins"));
        }

        [Fact]
        public void FlippyGlass_UprightLandingsScoreAndPay_ABadOneOffersARevive()
        {
            using var game = InChallenges();
            game.Run("tap ChallengesController.PlayFlippyGlass", "wait 1.5");
            // Each upright landing adds 1 to the score and pays 2 coins: 200 → 202 → 204.
            Assert.Equal(("face_happy", 1, 202L), Flip(game, "swipe 0 -3 0.3 1"));
            Assert.Equal(("face_happy", 2, 204L), Flip(game, "swipe 0 -3 -0.3 1"));

            // A weak swipe that does not land upright ends the run and offers a revive for 100
            // coins, with the best score at 2.
            game.Run("swipe 0 -3 0.1 -1.5", "wait 4");
            var screen = game.Screen();
            Assert.Contains("panelRevive/Revive: button -> FlipFlowView.Revive", screen);
            Assert.Contains("panelRevive/panelReviveText: \"100\"", screen);
            Assert.Contains("bestScoreText: \"2\"", screen);

            game.Run("tap FlipFlowView.Revive", "wait 2");
            // The revive costs 100 (204 − 100 = 104) and keeps the score at 2, which is also saved
            // as two stars for flip level 1.
            Assert.Equal(104L, game.Get("Water.AppController.Instance.Coins"));
            Assert.Contains("scoreText: \"2\"", game.Screen());
            Assert.Equal(2, (int)game.Get("Water.AppController.Instance").GetLevelStars("flip", 1L));

            // A second failure, this time skipping the revive, resets the score to 0 but keeps the
            // best score of 2.
            game.Run("swipe 0 -3 0.1 -1.5", "wait 4", "tap FlipFlowView.SkipRevive", "wait 2");
            Assert.Contains("scoreText: \"0\"", game.Screen());
            Assert.Contains("bestScoreText: \"2\"", game.Screen());
        }

        [Fact]
        public void TurnMeOn_TheWaterTurnsThePinwheel_BulbsLightUp_AndThePrizeWheelOpens()
        {
            using var game = InChallenges();
            game.Run("tap ChallengesController.PlayTurnMeOn", "wait 1");
            Assert.Contains("LightBulb/Face: sprite bulb_sad", game.Screen());
            game.Do(LevelTests.HintSwipe("turn_on", 1));
            var faces = new System.Collections.Generic.List<string>();
            // Samples the bulb face every 0.2 s, up to 20 times (4 s), and records each change
            // until it is happy.
            for (int i = 0; i < 20 && !faces.Contains("bulb_happy"); i++)
            {
                var face = Regex.Match(game.Run("wait 0.2", "screen"), @"LightBulb/Face: sprite (\w+)").Groups[1].Value;
                if (faces.LastOrDefault() != face) faces.Add(face);
            }
            // The bulb must pass from sad through excited to happy, with no other face in between.
            Assert.Equal(new[] { "bulb_sad", "bulb_excited", "bulb_happy" }, faces);
            Assert.Contains("powerBar: slider 100/100", game.Screen());
            game.Do("swipe 2 -4 2.5 -4");
            // A second stroke after the bulb lights up adds no line, so only one line stays on the
            // spawner.
            Assert.Single(Regex.Matches(game.Screen(), "Spawner/line"));
            game.Do("wait 6");
            Assert.Contains("scenes: Main, Game, Gacha", game.Screen());
            // Winning opens the Gacha prize wheel over the game and moves turn_on to level 2.
            Assert.Equal(2L, game.Get("Water.AppController.Instance").GetLevelCurrent("turn_on"));
        }
    }
}
