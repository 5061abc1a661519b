/*
 * Spins the gacha wheel and opens the gacha capsule through Session command lines, checking the
 * coins and hints each one pays with Wallet, which reads static members of the running program.
 * Both start from 200 coins and no hints, and the double_up remote setting makes the second action
 * pay the same prize again.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class PrizeTests
    {
        /// <summary>
        /// Segment prizes as (coins, hints), indexed by the formula that maps the wheel's rotation
        /// to a segment.
        /// </summary>
        static readonly (int coins, int hints)[] WheelPrizes = { (0, 1), (150, 0), (50, 0), (0, 3), (250, 0), (100, 0), (25, 0) };

        static (long coins, long hints) Wallet(Session game)
            => (game.Get("Water.AppController.Instance.Coins"), game.Get("Water.AppController.Instance.Hints"));

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Wheel_PaysThePrizeWhereItStopped_AfterItStops_AndTheVideoRespinsOrDoublesUp(bool doubleUp)
        {
            using var game = new Session(remote: doubleUp ? "{\"ads\":{\"double_up\":1}}" : null);
            game.Run("wait 4", "tap AppController.NewGacha", "wait 1", "tap GachaController.Spin", "wait 3");
            Assert.Equal((200L, 0L), Wallet(game));

            game.Do("wait 6");
            // No rotation suffix on the wheel line means an angle of 0.
            var rotated = Regex.Match(game.Screen(), @"wheel: image wheel(?: \(rotated (\d+)°\))?\n").Groups[1];
            var angle = rotated.Success ? int.Parse(rotated.Value) : 0;
            // Seven segments of about 51.43° each; e.g. 100° gives 260 / 51.43 = 5, so index 1
            // (150 coins), and 0° gives 0 through the modulo, so index 6 (25 coins).
            var prize = WheelPrizes[6 - (int)((360 - angle) % 360 / (360f / 7))];
            Assert.Equal((200L + prize.coins, (long)prize.hints), Wallet(game));

            game.Do("tap GachaController.SpinAgain");
            game.Do("wait 1");
            if (!doubleUp)
            {
                Assert.Contains("Gacha/buttonSpin: button -> GachaController.Spin", game.Screen());
                return;
            }
            // Double-up pays the prize a second time.
            Assert.Equal((200L + 2 * prize.coins, 2L * prize.hints), Wallet(game));
            game.Run("wait 3", "tap GachaController.Skip", "wait 0.5");
            Assert.Contains("scenes: Main\n", game.Screen());
        }

        [Fact]
        public void Capsule_PaysOneOfTheSevenPrizes_DoubleUpPaysItAgain_SkipCloses()
        {
            using var game = new Session(remote: "{\"ads\":{\"double_up\":1}}");
            game.Run("wait 4", "tap AppController.NewGachaBall", "wait 1", "tap GachaBallController.GetGacha", "wait 1");
            Assert.Equal((200L, 0L), Wallet(game));
            game.Do("wait 4");
            var (coins, hints) = Wallet(game);
            var prize = (coins - 200, hints);
            // The capsule pays from the same seven prizes as the wheel.
            Assert.Contains(prize, new[] { (25L, 0L), (50L, 0L), (100L, 0L), (150L, 0L), (250L, 0L), (0L, 1L), (0L, 3L) });

            game.Run("tap GachaBallController.RollAgain", "wait 1");
            Assert.Equal((200 + 2 * prize.Item1, 2 * prize.hints), Wallet(game));
            game.Run("wait 1", "tap GachaBallController.Skip", "wait 1");
            Assert.Contains("scenes: Main\n", game.Screen());
        }
    }
}
