/*
 * Checks a fresh start after two seconds: the menu shows level 1 and 200 coins, drops fill the
 * menu glass, and the launch analytics events are logged.
 */
using Xunit;

namespace Tests
{
    public class LaunchTests
    {
        [Fact]
        public void Launch_ShowsTheMenuWithStartingCoinsAndTracksGameplayReady()
        {
            using var game = new Session();
            game.Do("wait 2");
            var screen = game.Screen();
            Assert.Contains("LevelText: \"LEVEL 1\"", screen);
            Assert.Contains("PanelCoins/Value: \"200\"", screen);
            Assert.Matches(@"Waters/drop\(Clone\) x\d+: sprite drop", screen);
            Assert.Contains("MainObjects/Glass/Face: sprite face_happy", screen);
            Assert.Contains("[Swrve] NamedEvent ui.gameplayReady", game.Log);
            Assert.Contains("[AppsFlyer] trackRichEvent sessionStart", game.Log);
        }
    }
}
