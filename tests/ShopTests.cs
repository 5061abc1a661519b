using Xunit;

namespace Tests
{
    public class ShopTests
    {
        /// <summary>
        /// Prefix of every product id passed to the store.
        /// </summary>
        const string Id = "com.example.waterline.";

        /// <summary>
        /// The caller owns the returned session and disposes it, which also fails the test on any
        /// logged exception.
        /// </summary>
        static Session InShop()
        {
            var game = new Session();
            game.Run("wait 4", "tap MainController.GotoShop", "wait 1");
            return game;
        }

        [Fact]
        public void Shop_ShowsPricesAndAmounts_PurchaseAnswersUnpaid_VideoGivesCoins()
        {
            using var game = InShop();
            var screen = game.Screen();
            Assert.Contains("Shop/Coins1/Price: \"$0.99\"", screen);
            Assert.Contains("Shop/Coins2/Amount: \"5000\"", screen);
            Assert.Contains("Shop/Bundle/Price: \"$4.99\"", screen);

            // With no payment made the purchase fails and the balance stays at 200.
            game.Run("tap IAPItem#1.OnClick", "wait 0.1");
            Assert.Contains("popup: \"Purchase\" \"Purchase failed... Please try again later!\"", game.Screen());
            Assert.Equal(200L, game.Get("Water.AppController.Instance.Coins"));

            game.Run("popup Ok", "tap ShopController.WatchVideo");
            Assert.Contains("popup: \"Reward\" \"You received 100 coins!\"", game.Screen());
            game.Run("popup Ok", "wait 1");
            // The video's 100 coins bring the panel to 300.
            Assert.Contains("Shop/PanelCoins/Value: \"300\"", game.Screen());
            Assert.Contains("[AppsFlyer] trackRichEvent watchVideo {}", game.Log);
        }

        [Fact]
        public void PaidPurchases_GrantCoins_AndTheBundleOnlyOnce()
        {
            using var game = InShop();
            game.Run("tap IAPItem#1.OnClick");
            // The tap leaves the purchase pending; PayPending pays it, and the wait lets the
            // result popup appear.
            Assert.True((bool)game.Call("UnityEngine.Purchasing.StoreStandIn", "PayPending", Id + "coins.1"));
            game.Do("wait 0.1");
            Assert.Contains("popup: \"Purchase\" \"Thank you for the purchase!\"", game.Screen());
            // 200 starting coins plus 900 from coins.1.
            Assert.Equal(1100L, game.Get("Water.AppController.Instance.Coins"));

            game.Run("popup Ok", "tap IAPItem#0.OnClick");
            Assert.True((bool)game.Call("UnityEngine.Purchasing.StoreStandIn", "PayPending", Id + "bundle.1"));
            game.Run("wait 1", "popup Ok");
            // The bundle adds 3000 coins and 15 hints and also turns on HasRemoveAds.
            Assert.Equal(4100L, game.Get("Water.AppController.Instance.Coins"));
            Assert.Equal(15L, game.Get("Water.AppController.Instance.Hints"));
            Assert.DoesNotContain("Shop/Bundle", game.Screen());
            Assert.True(game.Get("Albeza.AlbezaController.Instance.HasRemoveAds"));

            // Its button is hidden now; a second bundle, bought the way that button buys it, grants nothing.
            game.Do($"tap IAPManager.Purchase {Id}bundle.1");
            Assert.True((bool)game.Call("UnityEngine.Purchasing.StoreStandIn", "PayPending", Id + "bundle.1"));
            // The store still reports Success, yet the balances below stay unchanged.
            Assert.Contains("callback Success", game.Do("wait 1"));
            Assert.Equal(4100L, game.Get("Water.AppController.Instance.Coins"));
            Assert.Equal(15L, game.Get("Water.AppController.Instance.Hints"));
        }

        [Fact]
        public void RemoveAds_FailsUnpaid_RestoreFindsNothing_PaidHidesItsButtonsAndTheCrossPromo()
        {
            using var game = InShop();
            game.Run("tap ButtonRemoveAds#1.OnClick", "wait 0.1");
            Assert.Contains("Purchase failed", game.Screen());
            game.Run("popup Ok", "tap ButtonRestore.OnClick", "wait 0.1");
            // Restore reports success even though nothing was bought, and remove-ads stays off.
            Assert.Contains("popup: \"Restore\" \"Transactions restored successfully!\"", game.Screen());
            Assert.False(game.Get("Albeza.AlbezaController.Instance.HasRemoveAds"));

            game.Run("popup Ok", "tap ButtonRemoveAds#1.OnClick");
            game.Call("UnityEngine.Purchasing.StoreStandIn", "PayPending", Id + "ads.remove");
            game.Run("wait 0.1", "popup Ok", "tap ShopController.Back", "wait 1");
            var screen = game.Screen();
            // After the paid ads.remove, neither its buttons nor the cross-promo panel appear
            // anywhere on screen.
            Assert.DoesNotContain("RemoveAds", screen);
            Assert.DoesNotContain("PanelCrossPromo", screen);
        }

        [Fact]
        public void RewardedVideo_IsNotAvailableRightAfterAnother_AndRewardsOnlyWhenWatched()
        {
            using var game = new Session();
            game.Run("wait 0.5", "tap AppController.ShowNotEnoughCoins", "wait 1", "tap NotEnoughCoinsController.WatchVideo");
            // Half a second in, the video is refused and no callback has been logged.
            Assert.Contains("popup: \"Sorry!\" \"Ads is not available, try again later.\"", game.Screen());
            Assert.DoesNotContain("callback", game.Log);

            game.Run("popup Ok", "wait 3");
            var output = game.Do("tap NotEnoughCoinsController.WatchVideo");
            // Three seconds later the same tap reaches the ad callback.
            Assert.Contains("callback", output);
            game.Do("wait 1");
            Assert.DoesNotContain("NotEnoughCoins", game.Screen());

            game.Run("tap AppController.ShowNotEnoughCoins", "wait 1", "tap NotEnoughCoinsController.GotoShop", "wait 1");
            // Going to the shop from the popup keeps both earlier scenes loaded beneath it.
            Assert.Contains("scenes: Main, NotEnoughCoins, Shop", game.Screen());
        }
    }
}
