/*
 * Covers cosmetics: a coin pack is bought, then water, pencil and glass items are paid with coins
 * or send the player to the shop. A free prize equips an item for a few seconds before it locks
 * again. The equipped water and pencil colours are checked where they show, on the water camera
 * and on a drawn line.
 */
using System.Threading;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class CosmeticTests
    {
        [Fact]
        public void Cosmetics_BuyWithCoinsOrOpenTheShop_Equip_AndTheMenuAndInkFollow()
        {
            using var game = new Session();
            game.Run("wait 1", "tap MainController.GotoShop", "wait 1", "tap IAPItem#1.OnClick");
            // Completes the coin-pack purchase, so the balance covers the 300 that water #1 costs.
            game.Call("UnityEngine.Purchasing.StoreStandIn", "PayPending", "com.example.waterline.coins.1");
            game.Run("wait 0.1", "popup Ok", "tap ShopController.Back", "wait 1", "tap MainController.GotoCosmetic", "wait 1");

            game.Do("tap CosmeticWaterItem#1.OnClick");
            var screen = game.Screen();
            Assert.Contains("[Main] WaterCamera: water #FF72B2", screen);
            Assert.Matches(@"Water\(Clone\)/textPrice: ""300""\n.*Water\(Clone\)/panelEquipped/Text: ""EQUIPPED""", screen);
            // The Shop scene over Cosmetic and the 300 coins left show that one of these taps sent
            // the player to the shop.
            game.Run("tap TabGroup.OpenTab 2", "tap CosmeticPencilItem#1.OnClick", "tap TabGroup.OpenTab 1", "tap CosmeticGlassItem#1.OnClick", "wait 1");
            Assert.Equal(300L, game.Get("Water.AppController.Instance.Coins"));
            Assert.Contains("scenes: Main, Cosmetic, Shop", game.Screen());

            game.Run("tap ShopController.Back", "wait 1", "tap CosmeticController.Back", "wait 1", "tap MainController.LoadGame", "wait 1", "swipe -2 -4 -1 -4");
            Assert.Contains("Spawner/line(Clone): line of 6 points from (-2.00, -4.00) to (-1.00, -4.00) #E53333", game.Screen());
        }

        [Fact]
        public void FreePrize_UnlocksACosmeticForAWhile_ThenItExpires()
        {
            using var game = new Session(remote: "{\"ads\":{\"free_prize_mode\":1,\"free_prize_duration\":6}}");
            game.Do("wait 3.5");
            Match prize = Match.Empty;
            // The prize button is offered only on some results, so levels are replayed from level
            // 1, up to 12 times, until one offers it.
            for (int i = 0; i < 12 && !prize.Success; i++)
            {
                game.Run("tap AppController.ChooseLevel 1", "tap MainController.LoadGame", "wait 1", "swipe -2 -4 -1 -4", "wait 7");
                prize = Regex.Match(game.Screen(), @"panelResult/buttonFree(Water|Glass|Pencil): button");
                if (!prize.Success) game.Run("tap MainFlowView.Home", "wait 1");
            }
            Assert.True(prize.Success);
            var type = prize.Groups[1].Value;
            game.Do("tap MainFlowView.GetFreePrize");
            // A 6-second duration shows as 0 hours.
            Assert.Contains($"\"You received a {(type == "Water" ? "water color" : type.ToLower())}!\nDuration: 0 hours\"", game.Screen());
            // The tab index comes from the type's position in the string: Water 0/5 = 0, Glass 5/5
            // = 1, Pencil 10/5 = 2.
            game.Run("popup Ok", "tap MainFlowView.Home", "wait 1", "tap MainController.GotoCosmetic", "wait 1", $"tap TabGroup.OpenTab {"WaterGlassPencil".IndexOf(type) / 5}", "wait 0.1");
            var screen = game.Screen();
            Assert.Matches($@"{type}\(Clone\)/panelTimer/panelTimerText: ""[1-6]s""", screen);
            Assert.Contains($"{type}(Clone)/panelEquipped/Text: \"EQUIPPED\"", screen);

            // Sleeps 6.2 s in real time, past the 6-second duration, before the next frame, after
            // which the timer panel must be gone.
            Thread.Sleep(6200);
            game.Do("wait 0.1");
            screen = game.Screen();
            Assert.DoesNotContain("panelTimer", screen);
            Assert.Equal(type == "Water" ? 3 : 2, Regex.Matches(screen, "LOCKED").Count);
        }
    }
}
