/*
 * Builds in code each item prefab the game loads by a Resources path, and the four objects the
 * Spawner pools. Register maps each path to a factory, some of them lambdas that adjust a shared
 * template, and then passes on to Views.Register. Sized and Ball share the sprite-plus-collider
 * set-up of boards and balls, and Hot gives the hot variants a steam AudioSource. Drops, and the
 * layer masks of Glass and PinwheelPower1, all rely on WaterLayer.
 */
using UnityEngine;
using UnityStubs;
using Water;
using Water.Items;
using static Player.Build;

namespace Player
{
    /// <summary>
    /// The prefabs the game loads from Resources (Items/, Views/) and the Spawner's pools, with the
    /// geometry the editor would have saved. Sizes are world units; the camera shows 5.6 x 10.
    /// </summary>
    static class Prefabs
    {
        /// <summary>
        /// Drops are put on this layer, and Glass and the pinwheel test against 1 &lt;&lt; 4 = 16
        /// as a layer mask, so all three must change together.
        /// </summary>
        public const int WaterLayer = 4;

        public static void Register()
        {
            // The factory method itself is passed, not an object built here.
            Resources.Register("Items/Pipe", Pipe);
            Resources.Register("Items/Glass", Glass);
            // Boards differ only in type, sprite and trigger flag; the lambda copies the renderer
            // and collider that Sized added into the item's own fields.
            Resources.Register("Items/BoardStatic", () => Sized<BoardStatic>("board", false, b => { b.spriteRenderer = b.GetComponent<SpriteRenderer>(); b.boxCollider = b.GetComponent<BoxCollider2D>(); }));
            Resources.Register("Items/HotBoardStatic", () => Sized<HotBoardStatic>("hot_board", false, b => { b.spriteRenderer = b.GetComponent<SpriteRenderer>(); b.boxCollider = b.GetComponent<BoxCollider2D>(); Hot(b); }));
            // The disabled zone's collider is a trigger, so it senses overlap without blocking;
            // the two boards above are solid.
            Resources.Register("Items/DisabledZone1", () => Sized<DisabledZone1>("disabled_zone", true, b => { b.spriteRenderer = b.GetComponent<SpriteRenderer>(); b.boxCollider = b.GetComponent<BoxCollider2D>(); }));
            Resources.Register("Items/BallStatic1", () => Ball<BallStatic1>("ball_static", false).gameObject);
            // Hot returns the item it was given, so .gameObject can follow once the audio is
            // attached.
            Resources.Register("Items/HotBallStatic1", () => Hot(Ball<HotBallStatic1>("hot_ball", false)).gameObject);
            // Only the plain ball is dynamic and gets a Rigidbody2D and a stopper; the static and
            // hot balls are bare colliders.
            Resources.Register("Items/Ball1", () => Ball<Ball1>("ball", true).gameObject);
            Resources.Register("Items/LidStatic", Lid);
            Resources.Register("Items/LightBulb", LightBulb);
            Resources.Register("Items/PinwheelPower1", Pinwheel);
            // The view prefabs are registered after the items.
            Views.Register();
        }

        /// <summary>
        /// Each call makes a new blank sprite with the given name, so two renderers never share a
        /// sprite asset.
        /// </summary>
        static SpriteRenderer Sprite(GameObject go, string sprite)
        {
            var r = go.AddComponent<SpriteRenderer>();
            r.sprite = Build.Sprite(sprite);
            return r;
        }

        static T Hot<T>(T item) where T : HotItem
        {
            // The steam clip is only assigned here, not played.
            item.audioSource = item.gameObject.AddComponent<AudioSource>();
            item.audioSource.clip = Clip("steam");
            return item;
        }

        static GameObject Sized<T>(string sprite, bool trigger, System.Action<T> setup) where T : Item
        {
            // The object is named after the item type, e.g. BoardStatic.
            var go = Go(typeof(T).Name);
            Sprite(go, sprite);
            go.AddComponent<BoxCollider2D>().isTrigger = trigger;
            // The item is added after its renderer and collider, so setup can fetch both with
            // GetComponent.
            setup(go.AddComponent<T>());
            return go;
        }

        static T Ball<T>(string sprite, bool dynamic) where T : Item
        {
            var go = Go(typeof(T).Name);
            Sprite(go, sprite);
            // A radius of 0.3 makes a ball 0.6 world units across.
            go.AddComponent<CircleCollider2D>().radius = 0.3f;
            if (dynamic)
            {
                go.AddComponent<Rigidbody2D>().mass = 0.5f;
                // The ball turns unSpawnOnDisabled off; the glass keeps the stopper's default.
                go.AddComponent<Rigidbody2DStopper>().unSpawnOnDisabled = false;
            }
            return go.AddComponent<T>();
        }

        static GameObject Pipe()
        {
            var go = Go("Pipe");
            Sprite(go, "pipe");
            var pipe = go.AddComponent<Pipe>();
            // The mouth is a child 0.35 units below the pipe's origin, so it moves with the pipe.
            pipe.mouth = Go("Mouth", go.transform, 0, -0.35f).transform;
            return go;
        }

        static GameObject Glass()
        {
            var go = Go("Glass");
            var rb = go.AddComponent<Rigidbody2D>();
            rb.mass = 1.15f;
            go.AddComponent<Rigidbody2DStopper>();
            var glass = go.AddComponent<Glass>();
            glass.rb = rb;
            glass.glass = Sprite(Go("Body", go.transform), "glass_1");
            glass.face = Sprite(Go("Face", go.transform), "face_sad");
            glass.particle = Go("Particle", go.transform);
            Sprite(glass.particle, "sparkles");
            glass.soundSmile = Clip("smile");
            glass.waterLayerMask = 1 << WaterLayer;
            // Side walls 0.1 wide and 1.2 tall at x = ±0.45 span y from -0.6 to 0.6, and the
            // 1-wide bottom at y = -0.55 fills y from -0.6 to -0.5, closing their lower ends into
            // a cup open at the top.
            Wall(go, "WallLeft", -0.45f, 0, 0.1f, 1.2f);
            Wall(go, "WallRight", 0.45f, 0, 0.1f, 1.2f);
            Wall(go, "Bottom", 0, -0.55f, 1f, 0.1f);
            // Three trigger circles stacked inside the cup at y = -0.32, -0.05 and 0.2; the array
            // keeps them ordered bottom to top.
            glass.triggers = new[] { Trigger(go, -0.32f), Trigger(go, -0.05f), Trigger(go, 0.2f) };
            return go;
        }

        static void Wall(GameObject parent, string name, float x, float y, float w, float h)
            => Go(name, parent.transform, x, y).AddComponent<BoxCollider2D>().size = new Vector2(w, h);

        static CircleCollider2D Trigger(GameObject glass, float y)
        {
            // Radius 0.12 makes each trigger 0.24 units across, well inside the 0.8-unit gap
            // between the walls.
            var c = Go("Trigger", glass.transform, 0, y).AddComponent<CircleCollider2D>();
            c.isTrigger = true;
            c.radius = 0.12f;
            return c;
        }

        static GameObject Lid()
        {
            var go = Go("LidStatic");
            Sprite(go, "lid");
            // The lid is 1 unit wide, the same as the glass bottom.
            go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 0.1f);
            go.AddComponent<LidStatic>();
            return go;
        }

        static GameObject LightBulb()
        {
            var go = Go("LightBulb");
            Sprite(go, "bulb");
            var bulb = go.AddComponent<LightBulb>();
            bulb.face = Sprite(Go("Face", go.transform), "bulb_sad");
            // The starting sprite and faceSad are the same asset.
            bulb.faceSad = bulb.face.sprite;
            // The other faces are loose sprites with no object of their own.
            bulb.faceExcited = Build.Sprite("bulb_excited");
            bulb.faceHappy = Build.Sprite("bulb_happy");
            return go;
        }

        static GameObject Pinwheel()
        {
            var go = Go("PinwheelPower1");
            var wheel = go.AddComponent<PinwheelPower1>();
            // The pinwheel's own collider is a trigger circle of radius 0.5, so it senses water
            // without deflecting it.
            wheel.wheel = go.AddComponent<CircleCollider2D>();
            wheel.wheel.isTrigger = true;
            wheel.wheel.radius = 0.5f;
            wheel.blades = Go("Blades", go.transform).transform;
            Sprite(wheel.blades.gameObject, "pinwheel");
            wheel.waterLayerMask = 1 << WaterLayer;
            return go;
        }

        // ---------------- the Spawner's pools ----------------

        public static GameObject Drop() => Engine.BuildAsset(() =>
        {
            // The Drop tag is what Runner's screen listing uses to ignore a drop's rotation.
            var go = Go("drop");
            go.tag = "Drop";
            go.layer = WaterLayer;
            Sprite(go, "drop");
            go.AddComponent<CircleCollider2D>().radius = 0.1f;
            // At 0.01 a drop weighs a hundredth of a unit mass, against 1.15 for the glass.
            go.AddComponent<Rigidbody2D>().mass = 0.01f;
            go.AddComponent<WaterDrop>();
            return go;
        });

        public static GameObject Steam() => Engine.BuildAsset(() =>
        {
            var go = Go("steam");
            Sprite(go, "steam");
            // Half-second duration for the steam effect.
            go.AddComponent<ParticleTimer>().duration = 0.5f;
            return go;
        });

        public static GameObject Line() => Engine.BuildAsset(() =>
        {
            var go = Go("line");
            var line = go.AddComponent<Line>();
            line.rb = go.AddComponent<Rigidbody2D>();
            line.lineRenderer = go.AddComponent<LineRenderer>();
            // The same width at both ends gives a uniform stroke 0.1 units wide.
            line.lineRenderer.startWidth = line.lineRenderer.endWidth = 0.1f;
            return go;
        });

        public static GameObject Segment() => Engine.BuildAsset(() =>
        {
            var go = Go("segment");
            // A segment is only a box collider at its default size.
            go.AddComponent<BoxCollider2D>();
            return go;
        });

        public static Hint Hint() => Engine.BuildAsset(() =>
        {
            var go = Go("Hint");
            var hint = go.AddComponent<Hint>();
            hint.lineRenderer = go.AddComponent<LineRenderer>();
            hint.boxCollider = go.AddComponent<BoxCollider2D>();
            // The hint's box collider is a trigger, so it senses overlap without blocking.
            hint.boxCollider.isTrigger = true;
            return hint;
        });
    }
}
