/*
 * Builds the flow views in code. Register ties each resource path Views/<name> to a builder. Each
 * builder makes a canvas, adds the flow view component and fills it. It then moves the view's
 * parts under their panels, wires buttons to view methods by name and sets which parts start
 * hidden. Into and Hide are shared helpers, and Coins and Hints build the counter panels that
 * views add beside their own parts.
 */
using Albeza.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Water;
using Water.Flows.Views;
using static Player.Build;

namespace Player
{
    /// <summary>
    /// The flow views (Resources Views/&lt;class&gt;): one canvas each, parts filled from their fields.
    /// </summary>
    static class Views
    {
        /// <summary>
        /// Each path pairs with a builder that returns the view's root GameObject, and the name
        /// after Views/ matches the string that builder passes to Canvas.
        /// </summary>
        public static void Register()
        {
            Resources.Register("Views/main", MainView);
            Resources.Register("Views/dont_drop", DontDrop);
            Resources.Register("Views/flip", Flip);
            Resources.Register("Views/turn_on", TurnOn);
        }

        /// <summary>Moves parts under a panel.</summary>
        public static void Into(Component panel, params Component[] parts)
        {
            // Passing false keeps each part's local position, rotation and scale instead of its
            // world placement, so offsets set when the part was made stay relative to the new
            // panel.
            foreach (var part in parts) part.transform.SetParent(panel.transform, false);
        }

        /// <summary>
        /// Does the same as the Component overload, for parts held as GameObjects such as the star
        /// effects and confetti.
        /// </summary>
        public static void Into(Component panel, params GameObject[] parts)
        {
            foreach (var part in parts) part.transform.SetParent(panel.transform, false);
        }

        public static void Hide(params Component[] parts)
        {
            // Deactivates the whole GameObject, so the parts stay built and wired and can be shown
            // later by reactivating them.
            foreach (var part in parts) part.gameObject.SetActive(false);
        }

        /// <summary>The coins (and hints) counters a screen shows; coins open the shop.</summary>
        public static PanelCoins Coins(Transform parent)
        {
            // Sits at x -250 while Hints sits at x 250 on the same y of 580, so the two counters
            // mirror each other when a screen has both.
            var coins = Add<PanelCoins>("PanelCoins", parent, -250, 580);
            Add<Image>("Icon", coins.transform).sprite = Sprite("coin");
            coins.valueText = Text(coins.transform, "Value", "", 60);
            // The panel is wired to its own OnClick; Hints gets no click wiring.
            Wire(coins, coins, "OnClick");
            return coins;
        }

        public static PanelHints Hints(Transform parent)
        {
            // Only the main view adds this panel; the other views show coins alone.
            var hints = Add<PanelHints>("PanelHints", parent, 250, 580);
            Add<Image>("Icon", hints.transform).sprite = Sprite("hint");
            hints.valueText = Text(hints.transform, "Value", "", 60);
            return hints;
        }

        static GameObject MainView()
        {
            var canvas = Canvas("main");
            var view = canvas.gameObject.AddComponent<MainFlowView>();
            view.panelButtons = Go("panelButtons").GetComponent<RectTransform>();
            view.panelButtonsGrid = view.panelButtons.gameObject.AddComponent<GridLayoutGroup>();
            // Everything from here on works with the view's fields, so it must follow Fill.
            Fill(view);
            Coins(canvas.transform);
            Hints(canvas.transform);

            // Reparenting is nested: the hint button goes into panelGame first, and then its
            // inventory and buy variants, their texts and the timer text go under their own
            // parents.
            Into(view.panelGame, view.levelText, view.ink, view.inkText, view.buttonHint, view.panelTimer);
            Into(view.panelGame, view.inkStars);
            Into(view.buttonHint, view.buttonHintInventory, view.buttonHintBuy);
            Into(view.buttonHintInventory, view.hintQuantityText);
            Into(view.buttonHintBuy, view.buttonHintPriceText);
            Into(view.panelTimer, view.panelTimerText);
            Wire(view.buttonHint, view, "ShowHint");
            Button(view.panelGame, "Home", view, "Home", -250, 500);
            Button(view.panelGame, "Retry", view, "Retry", 250, 500);
            // inkStars are Images already, so only their sprite is set; the result stars below get
            // a new Image each.
            foreach (var star in view.inkStars) star.sprite = Sprite("star");

            Into(view.panelResult, view.resultLevelText, view.starsText, view.ribbonCompleted, view.buttonNextLevel, view.panelCrossPromo, view.panelButtons);
            Into(view.panelResult, view.stars);
            Into(view.panelResult, view.starEffects);
            Into(view.panelResult, view.confetti);
            Into(view.panelResult, view.animatedTransforms);
            foreach (var star in view.stars) star.gameObject.AddComponent<Image>().sprite = Sprite("star");
            // Effects and confetti start inactive, so the result panel opens without them.
            foreach (var effect in view.starEffects) effect.SetActive(false);
            foreach (var confetti in view.confetti) confetti.SetActive(false);
            Wire(view.buttonNextLevel, view, "NextLevel");
            // Wires by index into the array as Fill left it, so the array needs at least three
            // entries, and this must run before the line that replaces it.
            Wire(view.animatedTransforms[0], view, "ChooseLevels");
            Wire(view.animatedTransforms[1], view, "Retry");
            Wire(view.animatedTransforms[2], view, "Home");
            // After this, animatedTransforms holds five entries in this order: the three wired
            // buttons, then the cross-promo panel and the button grid.
            view.animatedTransforms = new[] { view.animatedTransforms[0], view.animatedTransforms[1], view.animatedTransforms[2], view.panelCrossPromo, view.panelButtons };
            CrossPromo(view.panelCrossPromo);
            Button(view.panelButtons, "Shop", view, "Shop");
            Button(view.panelButtons, "Cosmetic", view, "Cosmetic");

            Into(view.panelResult, view.buttonGacha, view.buttonGachaBall, view.buttonFreeWater, view.buttonFreeGlass, view.buttonFreePencil, view.buttonRateUs);
            Into(view.buttonFreeWater, view.buttonFreeWaterImage, view.buttonFreeWaterPriceText);
            Into(view.buttonFreeGlass, view.buttonFreeGlassImage, view.buttonFreeGlassFace, view.buttonFreeGlassPriceText);
            Into(view.buttonFreePencil, view.buttonFreePencilImage, view.buttonFreePencilPriceText);
            Wire(view.buttonGacha, view, "Gacha");
            Wire(view.buttonGachaBall, view, "GachaBall");
            Wire(view.buttonFreeWater, view, "GetFreePrize");
            Wire(view.buttonFreeGlass, view, "GetFreePrize");
            Wire(view.buttonFreePencil, view, "GetFreePrize");
            Wire(view.buttonRateUs, view, "ShowRateUs");
            // Each of these buttons is wired above and then hidden, so the view starts with none
            // of them shown.
            Hide(view.buttonGacha, view.buttonGachaBall, view.buttonFreeWater, view.buttonFreeGlass, view.buttonFreePencil, view.buttonRateUs);
            return canvas.gameObject;
        }

        /// <summary>
        /// Gives the panel its background sprite, then adds a PanelCrossPromo component and fills
        /// it.
        /// </summary>
        public static void CrossPromo(RectTransform panel)
        {
            panel.gameObject.AddComponent<Image>().sprite = Sprite("cross_promo");
            Fill(panel.gameObject.AddComponent<PanelCrossPromo>());
        }

        static GameObject DontDrop()
        {
            var canvas = Canvas("dont_drop");
            var view = Fill(canvas.gameObject.AddComponent<DontDropFlowView>());
            Coins(canvas.transform);
            Into(view.panelGame, view.levelText, view.panelTimer, view.tutorial);
            Into(view.panelTimer, view.panelTimerText);
            // The timer panel is built and parented but starts hidden.
            view.panelTimer.gameObject.SetActive(false);
            view.tutorial.gameObject.AddComponent<Image>().sprite = Sprite("tutorial_hand");
            Button(view.panelGame, "Hint", view, "ShowHint", 250, -550);
            // Looks up the child named Hint that the Button call just above adds, so these two
            // lines must keep their order.
            Into(view.panelGame.Find("Hint"), view.buttonHintPriceText);
            Button(view.panelGame, "Home", view, "Home", -250, 500);
            Button(view.panelGame, "Retry", view, "Retry", 250, 500);

            Into(view.panelResult, view.rewardText, view.panelReward, view.bonusRewardText, view.buttonWatchVideo, view.buttonSkip, view.buttonNextLevel);
            Into(view.panelResult, view.resultAnimatedTransforms);
            // The list as filled is moved under panelResult and then replaced by three entries:
            // panelReward, the watch-video button and the next-level button.
            view.resultAnimatedTransforms = new[] { view.panelReward, view.buttonWatchVideo, view.buttonNextLevel };
            Wire(view.buttonWatchVideo, view, "BonusReward");
            // Skip and next-level both call NextLevel, while the watch-video button calls
            // BonusReward.
            Wire(view.buttonSkip, view, "NextLevel");
            Wire(view.buttonNextLevel, view, "NextLevel");
            return canvas.gameObject;
        }

        static GameObject Flip()
        {
            var canvas = Canvas("flip");
            var view = Fill(canvas.gameObject.AddComponent<FlipFlowView>());
            Coins(canvas.transform);
            view.tutorial.gameObject.AddComponent<Image>().sprite = Sprite("tutorial_swipe");
            Into(view.panelRevive, view.panelReviveText);
            Button(view.panelRevive, "Revive", view, "Revive");
            Button(view.panelRevive, "Skip", view, "SkipRevive");
            // Home is placed directly on the canvas, not on a game panel as in the main and
            // dont_drop views.
            Button(canvas.transform, "Home", view, "Home", -250, 500);
            return canvas.gameObject;
        }

        static GameObject TurnOn()
        {
            var canvas = Canvas("turn_on");
            var view = Fill(canvas.gameObject.AddComponent<TurnOnFlowView>());
            Coins(canvas.transform);
            Into(view.panelTimer, view.panelTimerText);
            // As in DontDrop, the timer starts hidden.
            view.panelTimer.gameObject.SetActive(false);
            Button(canvas.transform, "Home", view, "Home", -250, 500);
            Button(canvas.transform, "Retry", view, "Retry", 250, 500);
            return canvas.gameObject;
        }
    }
}
