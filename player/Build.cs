/*
 * Assembles engine objects in code the way a saved scene or prefab would hold them. Go makes a
 * RectTransform object under an optional parent, and Add, Canvas and Text layer components onto
 * it. Button and Wire store each click as a persistent listener naming a target and a method, so
 * later code can find a button by that pair. Fill walks a component's serialized fields and hands
 * each empty reference of a component, GameObject, Sprite or AudioClip type to Part, which makes a
 * child object or a blank named asset.
 */
using System;
using System.Linq;
using Albeza.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStubs;
using Object = UnityEngine.Object;

namespace Player
{
    /// <summary>
    /// What the editor does when it saves a scene: objects, inspector values and button wiring.
    /// </summary>
    static class Build
    {
        public static GameObject Go(string name, Transform parent = null, float x = 0, float y = 0)
        {
            // Every object gets a RectTransform from the start, so callers such as Canvas can cast
            // transform without adding one.
            var go = new GameObject(name, typeof(RectTransform));
            // Passing false keeps the local values as they are rather than compensating for the
            // parent's pose; the next line then places the object relative to the parent.
            if (parent != null) go.transform.SetParent(parent, false);
            // With no parent, local and world position coincide, so x and y are scene coordinates
            // and z is always 0.
            go.transform.localPosition = new Vector3(x, y);
            return go;
        }

        public static T Add<T>(string name, Transform parent = null, float x = 0, float y = 0) where T : Component
            => Go(name, parent, x, y).AddComponent<T>();

        /// <summary>A screen-space canvas: its children's positions are pixels from the screen centre.</summary>
        public static Canvas Canvas(string name, Transform parent = null)
        {
            var canvas = Add<Canvas>(name, parent);
            var rt = (RectTransform)canvas.transform;
            // Centres the canvas on the screen in pixels: on a 1080x1920 screen the position is
            // (540, 960) and the size 1080x1920, so child offsets count from the screen centre.
            rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f);
            rt.sizeDelta = new Vector2(Screen.width, Screen.height);
            return canvas;
        }

        public static TextMeshProUGUI Text(Transform parent, string name, string text, float x = 0, float y = 0)
        {
            var t = Add<TextMeshProUGUI>(name, parent, x, y);
            t.text = text;
            return t;
        }

        /// <summary>A button whose click is saved as a call to target.method.</summary>
        public static Button Button(Transform parent, string name, Object target, string method, float x = 0, float y = 0)
            => Wire(Go(name, parent, x, y), target, method);

        /// <summary>
        /// Forwards to the GameObject overload and passes args on unchanged.
        /// </summary>
        public static Button Wire(Component part, Object target, string method, params object[] args) => Wire(part.gameObject, target, method, args);

        public static Button Wire(GameObject go, Object target, string method, params object[] args)
        {
            // An existing Button is reused and a ButtonEx is added only when there is none, so
            // wiring one object twice gives one button with two listeners.
            var button = go.GetComponent<Button>() ?? go.AddComponent<ButtonEx>();
            // Only an unset targetGraphic is filled: an existing Image is preferred over adding a
            // new one.
            if (button.targetGraphic == null) button.targetGraphic = go.GetComponent<Image>() ?? go.AddComponent<Image>();
            button.onClick.AddPersistentListener(target, method, args);
            return button;
        }

        /// <summary>Missing art: a blank named placeholder.</summary>
        public static Sprite Sprite(string name) => UnityEngine.Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        /// <summary>
        /// One second of mono audio at 44100 Hz, not streamed.
        /// </summary>
        public static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

        /// <summary>
        /// Gives each empty reference field of a game component a child object named after the field
        /// (arrays get three); sprites and clips get blank named assets.
        /// </summary>
        public static T Fill<T>(T component) where T : Component
        {
            foreach (var f in Engine.SerializedFields(component.GetType()))
            {
                // Fields declared by engine base classes are skipped, so only the game's own
                // fields are filled.
                if (f.DeclaringType.Assembly == typeof(Object).Assembly) continue;
                var type = f.FieldType;
                var value = f.GetValue(component);
                if (type.IsArray)
                {
                    // A non-empty array is left alone; a null or zero-length one is replaced.
                    if (value is Array a && a.Length > 0) continue;
                    var et = type.GetElementType();
                    if (!IsPart(et)) continue;
                    // Three elements named after the field plus the index: a field "stars" gives
                    // stars0, stars1 and stars2 at x = 0, 110 and 220.
                    var arr = Array.CreateInstance(et, 3);
                    for (int i = 0; i < 3; i++) arr.SetValue(Part(et, f.Name + i, component.transform, i), i);
                    f.SetValue(component, arr);
                }
                else if (IsPart(type) && (value as Object) == null)
                    f.SetValue(component, Part(type, f.Name, component.transform, 0));
            }
            return component;
        }

        /// <summary>
        /// Only these kinds can be made from nothing; strings, numbers and other reference types
        /// are left as they are.
        /// </summary>
        static bool IsPart(Type t) => typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject) || t == typeof(Sprite) || t == typeof(AudioClip);

        static object Part(Type type, string name, Transform parent, int index)
        {
            if (type == typeof(Sprite)) return Sprite(name);
            if (type == typeof(AudioClip)) return Clip(name);
            // index * 110 spreads array siblings along x; a single field passes index 0 and sits
            // at the parent's origin.
            var go = Go(name, parent, index * 110);
            if (type == typeof(GameObject)) return go;
            if (type == typeof(Transform) || type == typeof(RectTransform)) return go.transform;
            // A Button field gets a ButtonEx, as Wire adds; any other component type is added as
            // itself.
            return go.AddComponent(type == typeof(Button) ? typeof(ButtonEx) : type);
        }
    }
}
