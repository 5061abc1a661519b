/*
 * Builds every scene in code under the name the game loads it by. Register maps names to builder
 * methods, and the builders create objects with the Build helpers, fill controller fields and
 * store clicks as persistent listeners, which is what Runner's taps look for. Page scenes add a
 * controller to a new canvas, run an optional setup and then let Fill make every reference still
 * empty; the builder then arranges parts with Into and wires them. MainScene also creates the
 * objects the others rely on, such as the Spawner pools, the camera and the event system, and
 * copies forceGDPR into AlbezaController.
 */
using System.Reflection;
using Albeza;
using Albeza.UI;
using Five;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStubs;
using Water;
using Water.Items;
using static Player.Build;
using static Player.Views;
using MainController = Water.MainController;

namespace Player
{
    /// <summary>
    /// Every scene the game loads, as the editor would have saved it.
    /// </summary>
    static class Scenes
    {
        /// <summary>
        /// Runner sets this before loading Main, and MainScene copies it into AlbezaController.
        /// </summary>
        public static bool forceGDPR;

        /// <summary>
        /// Each name is mapped to a builder; Runner loads Main by the first of these names.
        /// </summary>
        public static void Register()
        {
            Engine.RegisterScene("Main", MainScene);
            Engine.RegisterScene("Game", GameScene);
            Engine.RegisterScene("Levels", LevelsScene);
            Engine.RegisterScene("Challenges", ChallengesScene);
            Engine.RegisterScene("Shop", ShopScene);
            Engine.RegisterScene("Cosmetic", CosmeticScene);
            Engine.RegisterScene("Settings", SettingsScene);
            Engine.RegisterScene("GDPR", GDPRScene);
            Engine.RegisterScene("Gacha", GachaScene);
            Engine.RegisterScene("GachaBall", GachaBallScene);
            Engine.RegisterScene("NotEnoughCoins", NotEnoughCoinsScene);
            Engine.RegisterScene("CompleteStars", CompleteStarsScene);
            Engine.RegisterScene("TutorialStars", TutorialStarsScene);
            Engine.RegisterScene("TutorialChallenges", TutorialChallengesScene);
        }

        /// <summary>
        /// GetField with these flags sees non-public fields declared on the object's own type, not
        /// private ones of a base class; a missing field gives null, and SetValue then throws.
        /// </summary>
        static void SetPrivate(object target, string field, object value)
            => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        /// <summary>
        /// An Image carrying a blank sprite named as given, which the screen listing prints as
        /// "image" and that name.
        /// </summary>
        static Image Icon(Transform parent, string name, string sprite, float x = 0, float y = 0)
        {
            var image = Add<Image>(name, parent, x, y);
            image.sprite = Sprite(sprite);
            return image;
        }

        static void MainScene()
        {
            // AppController comes first: its OnEnable makes the rewarded-video service AlbezaController's Awake uses.
            var app = Add<AppController>("AppController");
            // The click sound is a blank clip named click.
            app.soundClick = Clip("click");

            var albeza = Add<AlbezaController>("AlbezaController");
            albeza.securePrefsKey = "water-lines";
            albeza.securePrefsSerializeKey = "water-lines-save";
            albeza.interstitialMethod = AlbezaController.InterstitialMethod.Timer;
            albeza.forceGDPR = forceGDPR;
            // The InputBlocker Touchable sits under AlbezaController; Runner refuses button taps
            // while any Touchable is active.
            Add<Touchable>("InputBlocker", albeza.transform);
            // AlbezaController's events are routed by method name to AppController and to PushLog.
            albeza.onSecurePrefsInitialized.AddPersistentListener(app, "OnSecurePrefsInitialized");
            albeza.onButtonExClicked.AddPersistentListener(app, "OnButtonExClicked");
            var push = Add<PushLog>("PushLog", albeza.transform);
            albeza.onPushNotificationReceived.AddPersistentListener(push, "Received");
            albeza.onPushNotificationOpened.AddPersistentListener(push, "Opened");

            // Runner builds its pointer events from EventSystem.current.
            Add<EventSystem>("EventSystem");

            // The fade canvas has a CanvasGroup, and the screen listing hides its subtree while
            // its alpha is below 0.05.
            var fade = Canvas("PanelFade");
            var fadeGroup = fade.gameObject.AddComponent<CanvasGroup>();
            Icon(fade.transform, "Black", "black");
            // PanelFade's canvasGroup field is non-public, so it is set by reflection after the
            // component is added.
            SetPrivate(fade.gameObject.AddComponent<PanelFade>(), "canvasGroup", fadeGroup);

            var effects = Add<CurrencyEffectController>("CurrencyEffects");
            // Coin and hint icons become prefab assets through BuildAsset rather than objects in
            // the scene.
            effects.coinPrefab = Engine.BuildAsset(() => Icon(null, "coin", "coin"));
            effects.hintPrefab = Engine.BuildAsset(() => Icon(null, "hint", "hint"));

            var spawner = Add<Spawner>("Spawner");
            // Each pool pairs a name with a prefab built by Prefabs.
            spawner.pools = new[]
            {
                new Spawner.Pool { name = "drop", prefab = Prefabs.Drop() },
                new Spawner.Pool { name = "steam", prefab = Prefabs.Steam() },
                new Spawner.Pool { name = "line", prefab = Prefabs.Line() },
                new Spawner.Pool { name = "segment", prefab = Prefabs.Segment() },
            };

            // An orthographic size of 5 shows 10 units of height; on a 9:16 screen that is about
            // 5.6 units wide.
            var camera = Add<Camera>("Main Camera", null, 0, 0);
            camera.tag = "MainCamera";
            // The camera sits at z = -10, behind objects at z = 0.
            camera.transform.position = new Vector3(0, 0, -10);
            camera.orthographic = true;
            camera.orthographicSize = 5;
            camera.gameObject.AddComponent<CameraEx>();
            Add<WaterCamera>("WaterCamera");

            var background = Canvas("Background");
            Icon(background.transform, "Sky", "background");
            var canvas = Canvas("Canvas");
            var main = Add<MainController>("MainController");
            main.backgroundCanvas = background;
            main.canvas = canvas;
            main.mainObjects = Go("MainObjects").transform;
            // Pipe and glass are copies of the Items/ prefabs that Prefabs.Register added, renamed
            // so they list without a clone suffix.
            main.pipe = Object.Instantiate(Resources.Load<Pipe>("Items/Pipe"), main.mainObjects);
            main.pipe.name = "Pipe";
            // The pipe sits at y = 3.2, so its mouth child is at 3.2 - 0.35 = 2.85.
            main.pipe.transform.position = new Vector3(0, 3.2f);
            main.glass = Object.Instantiate(Resources.Load<Glass>("Items/Glass"), main.mainObjects);
            main.glass.name = "Glass";
            var table = Go("Table", main.mainObjects);
            table.AddComponent<SpriteRenderer>().sprite = Sprite("table");
            // The table collider is 2.4 by 0.5 units, wider than the 1-unit glass.
            table.AddComponent<BoxCollider2D>().size = new Vector2(2.4f, 0.5f);
            main.table = table.transform;

            // Canvas children are in pixels from the screen centre: the title is 420 above it and
            // the play button 250 below.
            main.titleImage = Icon(canvas.transform, "Title", "title", 0, 420);
            main.levelText = Text(canvas.transform, "LevelText", "", 0, -160);
            main.buttonPlay = Button(canvas.transform, "ButtonPlay", main, "LoadGame", 0, -250).transform;
            main.buttonChallenge = Button(canvas.transform, "ButtonChallenge", main, "ChooseChallenges", 0, -360).transform;
            main.buttonRateUs = Button(canvas.transform, "ButtonRateUs", main, "ShowRateUs", 260, 420).transform;
            // GetComponent finds a RectTransform because Go always adds one.
            main.panelGDPR = Go("PanelGDPR", canvas.transform, 0, 250).GetComponent<RectTransform>();
            Text(main.panelGDPR, "Text", "Privacy settings");
            Button(main.panelGDPR, "ButtonPrivacy", main, "FixGDPRSettings");
            main.panelCrossPromo = Go("PanelCrossPromo", canvas.transform, 0, -580).GetComponent<RectTransform>();
            CrossPromo(main.panelCrossPromo);
            main.panelButtons = Go("PanelButtons", canvas.transform, 0, -470).GetComponent<RectTransform>();
            // The grid lays out the four menu buttons and RemoveAds in it.
            main.panelButtonsGrid = main.panelButtons.gameObject.AddComponent<GridLayoutGroup>();
            Button(main.panelButtons, "Levels", main, "ChooseLevels");
            Button(main.panelButtons, "Shop", main, "GotoShop");
            Button(main.panelButtons, "Cosmetic", main, "GotoCosmetic");
            Button(main.panelButtons, "Settings", main, "ShowSettings");
            // RemoveAds wires its own OnClick rather than a MainController method.
            var removeAds = Add<ButtonRemoveAds>("RemoveAds", main.panelButtons);
            Wire(removeAds, removeAds, "OnClick");
            main.glassAnchor = Go("GlassAnchor", canvas.transform).GetComponent<RectTransform>();
            main.bgm = Clip("bgm");
            Coins(canvas.transform);
            // The GDPR consent event is routed to MainController.ShowGDPR.
            albeza.onShouldShowGDPRConsent.AddPersistentListener(main, "ShowGDPR");
        }

        static void GameScene()
        {
            // The game controllers are added bare; only DrawController and LineCamera get fields
            // set here.
            Add<GameController>("GameController");
            Add<LevelController>("LevelController");
            var draw = Add<DrawController>("DrawController");
            // The hint prefab comes from Prefabs, with its trigger box and line renderer.
            draw.hintPrefab = Prefabs.Hint();
            draw.tutorial = Go("Tutorial", draw.transform, 0, -2);
            draw.tutorial.AddComponent<SpriteRenderer>().sprite = Sprite("tutorial_draw");
            // The draw tutorial starts inactive, so the screen listing skips it until something
            // turns it on.
            draw.tutorial.SetActive(false);
            var lineCamera = Add<LineCamera>("LineCamera");
            lineCamera.targetCamera = lineCamera.gameObject.AddComponent<Camera>();
            lineCamera.targetCamera.orthographic = true;
            // LineCamera's camera renders into a 256x256 texture with no depth buffer instead of
            // the screen.
            lineCamera.targetCamera.targetTexture = new RenderTexture(256, 256, 0);
        }

        /// <summary>A canvas with its controller; the fields the scene sets itself are set before the parts are filled.</summary>
        static T Page<T>(string name, System.Action<T> setup = null) where T : Component
        {
            // setup runs before Fill, so the fields it sets are no longer empty and Fill leaves
            // them; every other empty reference gets a generated child.
            var page = Canvas(name).gameObject.AddComponent<T>();
            setup?.Invoke(page);
            return Fill(page);
        }

        static void LevelsScene()
        {
            var levels = Page<LevelsController>("Levels", page =>
            {
                page.categoryPrefab = Engine.BuildAsset(() =>
                {
                    // Each prefab is filled, its Lock icon is passed to Into with the locked
                    // panel, and its own OnClick is wired.
                    var item = Fill(Add<LevelsCategoryItem>("Chapter"));
                    Into(item.panelLocked, Icon(item.transform, "Lock", "lock"));
                    Wire(item, item, "OnClick");
                    return item;
                });
                page.levelPrefab = Engine.BuildAsset(() =>
                {
                    var item = Fill(Add<LevelsItem>("Level"));
                    Into(item.panelLocked, Icon(item.transform, "Lock", "lock"));
                    Wire(item, item, "OnClick");
                    return item;
                });
            });
            Coins(levels.transform);
            // Into is given the panel first and then the parts that go with it.
            Into(levels.panelCategory, levels.categoryScrollRect, levels.comingSoon, levels.starText);
            Into(levels.categoryScrollRect, levels.categoryContent);
            // The scroll rects only get their content after both exist, since Fill made them
            // separately.
            levels.categoryScrollRect.content = levels.categoryContent;
            Text(levels.comingSoon, "Text", "Coming soon");
            Into(levels.panelLevels, levels.levelText, levels.levelStarText, levels.levelCompletedBar, levels.levelCompletedText, levels.levelScrollRect);
            Into(levels.levelScrollRect, levels.levelContent);
            levels.levelScrollRect.content = levels.levelContent;
            // Back returns from the level list to the chapters; Home is a separate handler on the
            // same controller.
            Button(levels.panelLevels, "Back", levels, "BackToChapter", -250, 500);
            Button(levels.transform, "Home", levels, "Home", 250, 500);
        }

        static void ChallengesScene()
        {
            var challenges = Page<ChallengesController>("Challenges");
            Coins(challenges.transform);
            challenges.dontDropCompleted.sprite = Sprite("completed");
            Button(challenges.transform, "DontDropMe", challenges, "PlayDontDropMe", 0, 200);
            Button(challenges.transform, "FlippyGlass", challenges, "PlayFlippyGlass", 0, 0);
            Button(challenges.transform, "TurnMeOn", challenges, "PlayTurnMeOn", 0, -200);
            Button(challenges.transform, "Home", challenges, "Home", -250, 500);
        }

        static IAPItem Product(Transform parent, string name, string id, bool amount, float y)
        {
            var item = Add<IAPItem>(name, parent, 0, y);
            // The id is the app identifier plus a suffix, e.g. the identifier followed by
            // ".coins.2".
            item.id = Application.identifier + "." + id;
            item.priceText = Text(item.transform, "Price", "", 150);
            // The price sits 150 pixels to the right; an amount text is made only for packs that
            // show one.
            if (amount) item.valueText = Text(item.transform, "Amount", "");
            Wire(item, item, "OnClick");
            return item;
        }

        static void ShopScene()
        {
            // The bundle is built in setup, so Fill finds buttonBundle1 set and makes no second
            // one.
            var shop = Page<ShopController>("Shop", page => page.buttonBundle1 = Product(page.transform, "Bundle", "bundle.1", false, -280).GetComponent<Button>());
            Coins(shop.transform);
            Hints(shop.transform);
            // Four coin packs at y = 270, 140, 10 and -120, from 400 - 130i.
            for (int i = 1; i <= 4; i++) Product(shop.transform, "Coins" + i, "coins." + i, true, 400 - i * 130);
            Into(shop.buttonWatchVideo, shop.watchVideoRewardText);
            Wire(shop.buttonWatchVideo, shop, "WatchVideo");
            var removeAds = Add<ButtonRemoveAds>("RemoveAds", shop.transform, -150, -420);
            Wire(removeAds, removeAds, "OnClick");
            var restore = Add<ButtonRestore>("Restore", shop.transform, 150, -420);
            // forceEnabled is set on the restore button before it is wired.
            restore.forceEnabled = true;
            Wire(restore, restore, "OnClick");
            Button(shop.transform, "Back", shop, "Back", -250, 500);
        }

        /// <summary>
        /// Each cosmetic tile is filled, then its state panels are labelled from their field names:
        /// panelUnlocked gives UNLOCKED, panelLocked LOCKED, panelEquipped EQUIPPED. The fields are
        /// read by reflection, so T must have public fields with these names, of GameObject type
        /// except panelTimerText.
        /// </summary>
        static T Tile<T>(string name) where T : Component => Engine.BuildAsset(() =>
        {
            var tile = Fill(Add<T>(name));
            foreach (var part in new[] { "panelUnlocked", "panelLocked", "panelEquipped" })
            {
                var panel = (GameObject)typeof(T).GetField(part).GetValue(tile);
                Text(panel.transform, "Text", part.Substring(5).ToUpper());
            }
            var timer = (GameObject)typeof(T).GetField("panelTimer").GetValue(tile);
            Into(timer.transform, (Component)typeof(T).GetField("panelTimerText").GetValue(tile));
            // The timer panel starts hidden.
            timer.SetActive(false);
            Wire(tile, tile, "OnClick");
            return tile;
        });

        static void CosmeticScene()
        {
            var cosmetic = Page<CosmeticController>("Cosmetic", page =>
            {
                // The tiles are made inside setup, so Fill leaves these prefab fields alone.
                page.waterPrefab = Tile<CosmeticWaterItem>("Water").gameObject;
                page.glassPrefab = Tile<CosmeticGlassItem>("Glass").gameObject;
                page.pencilPrefab = Tile<CosmeticPencilItem>("Pencil").gameObject;
            });
            Coins(cosmetic.transform);
            // Tabs sit 450 pixels above centre; an active tab is white and an inactive one grey at
            // 0.6.
            var tabs = Add<TabGroup>("Tabs", cosmetic.transform, 0, 450);
            tabs.activeColor = Color.white;
            tabs.inactiveColor = new Color(0.6f, 0.6f, 0.6f);
            tabs.pages = new[]
            {
                new TabGroup.TabbedPage { tab = Add<ButtonEx>("TabWater", tabs.transform), page = cosmetic.panelWater },
                new TabGroup.TabbedPage { tab = Add<ButtonEx>("TabGlass", tabs.transform), page = cosmetic.panelGlass },
                new TabGroup.TabbedPage { tab = Add<ButtonEx>("TabPencil", tabs.transform), page = cosmetic.panelPencil },
            };
            // Each tab gets an Image as its target graphic and a sprite named after it, e.g.
            // TabWater.
            foreach (var page in tabs.pages)
            {
                page.tab.targetGraphic = page.tab.gameObject.AddComponent<Image>();
                page.tab.image.sprite = Sprite(page.tab.name);
            }
            Button(cosmetic.transform, "Back", cosmetic, "Back", -250, 500);
        }

        static void SettingsScene()
        {
            var settings = Page<SettingsController>("Settings");
            // The privacy button is one that Fill made, so it is wired only after Page returns.
            Wire(settings.buttonPrivacy, settings, "ShowGDPR");
            // Into is called with the new button and the matching text field.
            Into(Button(settings.transform, "Music", settings, "ToggleMusic", 0, 300), settings.musicText);
            Into(Button(settings.transform, "SFX", settings, "ToggleSFX", 0, 200), settings.sfxText);
            Button(settings.transform, "RateUs", settings, "RateUs", 0, 100);
            Button(settings.transform, "Save", settings, "SaveProgress", -150, 0);
            Button(settings.transform, "Load", settings, "LoadProgress", 150, 0);
            Button(settings.transform, "LikeUs", settings, "LikeUs", -150, -100);
            Button(settings.transform, "FollowUs", settings, "FollowUs", 150, -100);
            Button(settings.transform, "Back", settings, "Back", -250, 500);
        }

        static void GDPRScene()
        {
            var gdpr = Page<GDPRController>("GDPR");
            Into(gdpr.panelSettings, gdpr.toggleAnalytics, gdpr.toggleAds);
            // Fill on the page covers only the controller's own fields, so each toggle is filled
            // here and wired to its own Toggle method.
            foreach (var toggle in new[] { gdpr.toggleAnalytics, gdpr.toggleAds })
            {
                Fill(toggle);
                Wire(toggle, toggle, "Toggle");
            }
            // The text carries a link tag; the rect is widened to 600x60 and TextMeshProLink is
            // added.
            var link = Text(gdpr.panelIntro, "Policy", "Read our <link=\"https://www.example.com/privacy\">privacy policy</link>", 0, 100);
            ((RectTransform)link.transform).sizeDelta = new Vector2(600, 60);
            link.gameObject.AddComponent<TextMeshProLink>();
            Button(gdpr.panelIntro, "AcceptAll", gdpr, "AcceptAll", 0, -100);
            Button(gdpr.panelIntro, "Manage", gdpr, "ShowSettingsIntro", 0, -200);
            Button(gdpr.panelSettingsIntro, "Settings", gdpr, "ShowSettings");
            Button(gdpr.panelSettings, "Accept", gdpr, "AcceptNewSettings", 0, -200);
            Button(gdpr.panelSad, "Understand", gdpr, "Understand", 0, -100);
            Button(gdpr.panelSad, "Back", gdpr, "ShowSettings", 0, -200);
            // HideAll runs while the scene is built, once every panel is wired.
            gdpr.HideAll();
        }

        static void GachaScene()
        {
            var gacha = Page<GachaController>("Gacha");
            Coins(gacha.transform);
            Hints(gacha.transform);
            // The wheel gets a sprite and a 500x500 size.
            gacha.wheel.gameObject.AddComponent<Image>().sprite = Sprite("wheel");
            gacha.wheel.sizeDelta = new Vector2(500, 500);
            Wire(gacha.buttonSpin, gacha, "Spin");
            Wire(gacha.buttonSpinAgain, gacha, "SpinAgain");
            // Double-up reuses SpinAgain, so a tap on GachaController.SpinAgain presses the first
            // active of the two buttons.
            Wire(gacha.buttonDoubleUp, gacha, "SpinAgain");
            Wire(gacha.buttonSkip, gacha, "Skip");
        }

        static void GachaBallScene()
        {
            // The CanvasGroup is made in setup, so Fill does not create a child for that field.
            var gacha = Page<GachaBallController>("GachaBall", page => page.canvasGroup = page.gameObject.AddComponent<CanvasGroup>());
            Coins(gacha.transform);
            Hints(gacha.transform);
            gacha.gachaBox.gameObject.AddComponent<Image>().sprite = Sprite("capsule_machine");
            Into(gacha.gachaBox, gacha.gachaBalls);
            Into(gacha.rewardedGachaBall, gacha.rewardedGachaBallImage);
            // The reward image starts hidden.
            gacha.rewardedGachaBallImage.gameObject.SetActive(false);
            Wire(gacha.buttonGet, gacha, "GetGacha");
            Wire(gacha.buttonRollAgain, gacha, "RollAgain");
            // Double-up reuses RollAgain, as in the wheel scene.
            Wire(gacha.buttonDoubleUp, gacha, "RollAgain");
            Wire(gacha.buttonSkip, gacha, "Skip");
        }

        static void NotEnoughCoinsScene()
        {
            var dialog = Page<NotEnoughCoinsController>("NotEnoughCoins", page => page.canvasGroup = page.gameObject.AddComponent<CanvasGroup>());
            // The title is text set on a part that Fill made.
            dialog.titleText.text = "NOT ENOUGH COINS";
            Wire(dialog.buttonWatchVideo, dialog, "WatchVideo");
            Wire(dialog.buttonShop, dialog, "GotoShop");
            Button(dialog.transform, "Back", dialog, "Back", -250, 500);
        }

        static void CompleteStarsScene()
        {
            var dialog = Page<CompleteStarsController>("CompleteStars", page => page.canvasGroup = page.gameObject.AddComponent<CanvasGroup>());
            // Each of the three stars gets an Image with the star sprite.
            foreach (var star in new[] { dialog.star1, dialog.star2, dialog.star3 }) star.gameObject.AddComponent<Image>().sprite = Sprite("star");
            dialog.titleText.text = "GET 3 STARS?";
            Wire(dialog.buttonWatchVideo, dialog, "WatchVideo");
            // Skip is wired to Back.
            Wire(dialog.buttonSkip, dialog, "Back");
        }

        static void TutorialStarsScene()
        {
            // Tutorial scenes skip Page and Fill: the controller goes on the canvas, and only one
            // text and one button are made.
            var canvas = Canvas("TutorialStars");
            var tutorial = canvas.gameObject.AddComponent<TutorialStarsController>();
            Text(canvas.transform, "Text", "The less ink you use, the more stars you get!");
            Button(canvas.transform, "Close", tutorial, "Close", 0, -300);
        }

        static void TutorialChallengesScene()
        {
            var canvas = Canvas("TutorialChallenges");
            var tutorial = canvas.gameObject.AddComponent<TutorialChallengesController>();
            Text(canvas.transform, "Text", "Challenges are open: find them in the main menu!");
            Button(canvas.transform, "Skip", tutorial, "Skip", 0, -300);
        }
    }

    /// <summary>Prints the pushes AlbezaController passes on, with their payloads.</summary>
    sealed class PushLog : MonoBehaviour
    {
        /// <summary>
        /// Payloads are serialized to JSON and written with Debug.Log, whose sink Runner points at
        /// its output.
        /// </summary>
        public void Received(object payload) => Debug.Log("[Push] received " + System.Text.Json.JsonSerializer.Serialize(payload));
        public void Opened(object payload) => Debug.Log("[Push] opened " + System.Text.Json.JsonSerializer.Serialize(payload));
    }
}
