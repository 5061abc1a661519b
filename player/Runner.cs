/*
 * Drives the game from text commands. The constructor sets the Application values and the Debug
 * sink, registers prefabs and scenes, loads Main and steps one frame. After that, Execute parses
 * one line into fed input, frame steps or reflective calls, and reports through the output
 * callback. A tap looks up a live component by type name and presses the button wired to the
 * method, or calls the method directly when no button fits or arguments are given. The screen
 * command prints the visible object tree, folding identical neighbouring lines into one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Five;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStubs;
using Water;
using Object = UnityEngine.Object;

namespace Player
{
    /// <summary>
    /// The engine's part: sets the player settings, loads Main, then runs frames and delivers the
    /// user's commands (see README). One per process.
    /// </summary>
    public sealed class Runner
    {
        /// <summary>
        /// Receives both command replies and Debug output, which is pointed at it in the
        /// constructor.
        /// </summary>
        readonly Action<string> output;

        public Runner(string dataDir, bool gdpr, Action<string> output)
        {
            this.output = output;
            // CreateDirectory does nothing if the folder exists; GetFullPath makes
            // persistentDataPath absolute even when --data is relative.
            Directory.CreateDirectory(dataDir);
            Application.persistentDataPath = Path.GetFullPath(dataDir);
            Application.identifier = "com.example.waterline";
            Application.productName = "Water Lines";
            Application.version = "1.0";
            Debug.sink = output;
            Scenes.forceGDPR = gdpr;
            // Registration comes before LoadScene, so the scene names and the Resources paths that
            // Main's builder loads already exist.
            Prefabs.Register();
            Scenes.Register();
            SceneManager.LoadScene("Main");
            // A single frame runs before the first command is read.
            Engine.Frame();
        }

        /// <summary>Runs one command line; false once the app has quit.</summary>
        public bool Execute(string line)
        {
            // "swipe 0 0 1 2" gives command "swipe", rest "0 0 1 2" and four numbers; "quit" gives
            // an empty rest and no numbers.
            line = line.Trim();
            var space = line.IndexOf(' ');
            var command = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            var numbers = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (command)
                {
                    // Blank lines and lines whose first word is exactly # are ignored; "#note"
                    // with no space is an unknown command.
                    case "":
                    case "#":
                        break;
                    case "wait":
                        // With no number, numbers[0] throws, and the catch reports it as "wait:
                        // ...".
                        Wait(Number(numbers[0]));
                        break;
                    case "tap":
                        Tap(rest);
                        break;
                    case "down":
                    case "move":
                    case "up":
                        // down and move press and up releases; each feeds one point and steps one
                        // frame.
                        Touch(Point(numbers, 0), command != "up");
                        break;
                    case "swipe":
                        // Numbers are read in pairs and an odd last one is dropped; with fewer
                        // than two the list is empty, Swipe's points[0] throws, and the catch
                        // reports it.
                        Swipe(Enumerable.Range(0, numbers.Length / 2).Select(i => Point(numbers, i * 2)).ToList());
                        break;
                    case "key":
                        // Key names match KeyCode case-insensitively; the key is held for one
                        // frame, then released for one.
                        var key = (KeyCode)Enum.Parse(typeof(KeyCode), rest, true);
                        Input.FeedKey(key, true);
                        Engine.Frame();
                        Input.FeedKey(key, false);
                        Engine.Frame();
                        break;
                    case "popup":
                        // A missing popup button is reported, not thrown.
                        if (!NativePopups.Press(rest)) output($"popup: no open popup has a \"{rest}\" button");
                        break;
                    case "pause":
                        Engine.ApplicationPause(true);
                        break;
                    case "resume":
                        Engine.ApplicationPause(false);
                        break;
                    case "screen":
                        PrintScreen();
                        break;
                    case "quit":
                        // quit pauses the app and returns false at once, without looking at
                        // QuitRequested.
                        Engine.ApplicationPause(true);
                        return false;
                    default:
                        output($"unknown command: {command}");
                        break;
                }
            }
            catch (Exception e) when (!(e is TargetInvocationException))
            {
                // A parsing or engine error becomes one line prefixed with the command;
                // TargetInvocationException is excluded, so it leaves Execute uncaught.
                output($"{command}: {e.Message}");
            }
            // Any command can end the run: the result is false as soon as the engine has a quit
            // request.
            return !Engine.QuitRequested;
        }

        /// <summary>
        /// Invariant culture, so "0.5" parses the same under any locale.
        /// </summary>
        static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        static Vector2 Point(string[] n, int i) => new Vector2(Number(n[i]), Number(n[i + 1]));

        void Wait(float seconds)
        {
            // Seconds are rounded to whole frames: if FrameTime were 1/60, "wait 0.5" would run 30
            // frames and "wait 0.001" none; a quit request stops the loop early.
            for (int frames = Mathf.RoundToInt(seconds / Engine.FrameTime); frames > 0 && !Engine.QuitRequested; frames--)
                Engine.Frame();
        }

        // ---------------- touches ----------------

        void Touch(Vector2 world, bool pressed)
        {
            // Commands give world coordinates; the main camera turns them into the screen point
            // fed to Input.
            Input.Feed(Camera.main.WorldToScreenPoint(world), pressed);
            Engine.Frame();
        }

        void Swipe(List<Vector2> points)
        {
            // The first point is pressed, then each leg is walked pressed, and the last point is
            // fed again as the release.
            Touch(points[0], true);
            for (int i = 1; i < points.Count; i++)
            {
                // Each leg is cut into steps of at most 0.1 units, never fewer than one: a
                // 1.05-unit leg gives ceil(10.5) = 11 moves, and two equal points still give one.
                int steps = Mathf.Max(1, Mathf.CeilToInt(Vector2.Distance(points[i - 1], points[i]) / 0.1f));
                for (int s = 1; s <= steps; s++) Touch(Vector2.Lerp(points[i - 1], points[i], s / (float)steps), true);
            }
            Touch(points[points.Count - 1], false);
        }

        // ---------------- taps ----------------

        /// <summary>
        /// Presses the button wired to Type.Method on the live component (Type#N: the N-th, from 0).
        /// A handler no button is wired to is called the way its caller would, with the arguments given.
        /// </summary>
        void Tap(string rest)
        {
            // "tap LevelsItem#2.OnClick" finds the third live LevelsItem and the method OnClick;
            // text after the first space becomes args.
            var space = rest.IndexOf(' ');
            var target = space < 0 ? rest : rest.Substring(0, space);
            var args = space < 0 ? "" : rest.Substring(space + 1).Trim();
            // The last dot splits type from method, so a full name such as
            // Water.MainController.LoadGame keeps its namespace; a target with no dot makes
            // Substring throw, and the catch reports it.
            var dot = target.LastIndexOf('.');
            var typeName = target.Substring(0, dot);
            var method = target.Substring(dot + 1);
            int index = 0;
            if (typeName.Contains('#'))
            {
                index = int.Parse(typeName.Substring(typeName.IndexOf('#') + 1));
                typeName = typeName.Substring(0, typeName.IndexOf('#'));
            }

            // Only active objects count, matched by short or full type name; engine-assembly types
            // are left out, and #N indexes this list in the order AllComponents returns.
            var live = Engine.AllComponents<MonoBehaviour>()
                .Where(c => c.gameObject.activeInHierarchy && (c.GetType().Name == typeName || c.GetType().FullName == typeName) && c.GetType().Assembly != typeof(Object).Assembly)
                .ToList();
            if (live.Count <= index)
            {
                output($"tap: no live {typeName}" + (index > 0 ? $" #{index}" : ""));
                return;
            }
            var component = live[index];
            // Buttons whose persistent listeners name this exact component and method.
            var buttons = Engine.AllComponents<Button>().Where(b => IsWired(b, component, method)).ToList();
            // Arguments always bypass buttons and go to Call.
            if (buttons.Count > 0 && args == "")
            {
                // Among several wired buttons the first active one is pressed; if none is active
                // the tap is refused instead of calling the handler.
                var button = buttons.FirstOrDefault(b => b.gameObject.activeInHierarchy);
                if (button == null) output($"tap: the button for {typeName}.{method} is not shown");
                else if (InputBlocked) output("tap: input is blocked (a transition is running); wait and tap again");
                else button.OnPointerClick(new PointerEventData(EventSystem.current) { position = button.transform.position });
                return;
            }
            // Reached when no button is wired to the method or arguments were given.
            Call(component, method, args);
        }

        static bool IsWired(Button button, Object target, string method)
        {
            // Matches the target by reference and the method by exact name; listeners added at run
            // time are not persistent and are not counted.
            for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
                if (button.onClick.GetPersistentTarget(i) == target && button.onClick.GetPersistentMethodName(i) == method) return true;
            return false;
        }

        /// <summary>
        /// Any active Touchable blocks, such as the InputBlocker that MainScene puts under
        /// AlbezaController.
        /// </summary>
        static bool InputBlocked => Engine.AllComponents<Touchable>().Any(t => t.gameObject.activeInHierarchy);

        void Call(Component component, string name, string args)
        {
            // An argument starting with { is kept whole as one JSON word; otherwise words split on
            // spaces, so a string argument cannot contain a space.
            var words = args.StartsWith("{") ? new[] { args } : args.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Takes the first public instance method with this name whose count of non-given
            // parameters equals the word count; overloads with the same count are not told apart.
            var method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Count(p => !Given(p.ParameterType)) == words.Length);
            if (method == null)
            {
                output($"tap: {component.GetType().Name} has no public {name} taking {words.Length} argument(s)");
                return;
            }
            var parameters = method.GetParameters();
            var values = new object[parameters.Length];
            // w moves only on parameters that need a word: for Buy(string id, Action<bool> done)
            // the one word fills id, and done gets a printing callback.
            for (int i = 0, w = 0; i < parameters.Length; i++)
                values[i] = Parse(Given(parameters[i].ParameterType) ? null : words[w++], parameters[i].ParameterType, component);
            var result = method.Invoke(component, values);
            // An IEnumerator result is started as a coroutine on the component, and any other
            // result is dropped; the cast holds because Tap only passes MonoBehaviours.
            if (result is System.Collections.IEnumerator routine) ((MonoBehaviour)component).StartCoroutine(routine);
        }

        /// <summary>Arguments the player makes itself: callbacks, and the pointer event of a click on the component.</summary>
        static bool Given(Type type) => typeof(Delegate).IsAssignableFrom(type) || type == typeof(PointerEventData);

        object Parse(string word, Type type, Component component)
        {
            // word is null only for the given types, and those branches never read it.
            if (type == typeof(string)) return word;
            if (type == typeof(bool)) return bool.Parse(word);
            if (type.IsEnum) return Enum.Parse(type, word, true);
            if (type == typeof(PointerEventData))
            {
                // A pointer event first feeds an unpressed pointer at the component's position,
                // then carries that same position.
                Input.Feed(component.transform.position, false);
                return new PointerEventData(EventSystem.current) { position = component.transform.position };
            }
            // Callbacks print "callback", or "callback" and the value, so a script's output shows
            // when they ran and with what.
            if (type == typeof(Action)) return (Action)(() => output("callback"));
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Action<>))
                return typeof(Runner).GetMethod(nameof(Callback), BindingFlags.Instance | BindingFlags.NonPublic).MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(this, null);
            if (type == typeof(Dictionary<string, object>))
                return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(word).ToDictionary(p => p.Key, p => (object)p.Value.ToString());
            // Anything else goes through Convert with invariant culture, e.g. an int or a float.
            return Convert.ChangeType(word, type, CultureInfo.InvariantCulture);
        }

        Action<T> Callback<T>() => value => output("callback " + value);

        // ---------------- screen ----------------

        void PrintScreen()
        {
            // Game time with two decimals heads each listing.
            output($"== screen at {Time.time:0.00}s ==");
            output("scenes: " + string.Join(", ", Engine.LoadedSceneNames));
            var lines = new List<string>();
            // Distinct drops repeated scene names, and DontDestroyOnLoad is added so persistent
            // objects are listed too.
            foreach (var scene in Engine.LoadedSceneNames.Distinct().Concat(new[] { "DontDestroyOnLoad" }))
                foreach (var root in Engine.Roots(scene))
                    Describe(root.transform, $"[{scene}] ", lines);
            // Runs of identical consecutive lines fold into one, with the count before the colon:
            // three "x: image coin" lines print "x x3: image coin".
            for (int i = 0, run; i < lines.Count; i += run)
            {
                for (run = 1; i + run < lines.Count && lines[i + run] == lines[i]; run++) { }
                output(run > 1 ? lines[i].Insert(lines[i].IndexOf(": "), " x" + run) : lines[i]);
            }
            foreach (var popup in NativePopups.Open)
                output($"popup: \"{popup.Title}\" \"{popup.Message}\" " + string.Join(" ", popup.Labels.Select(l => $"[{l}]")));
        }

        static void Describe(Transform t, string path, List<string> lines)
        {
            // An inactive object, or one with zero x or y scale, is skipped along with its whole
            // subtree.
            if (!t.gameObject.activeInHierarchy || t.localScale.x == 0 || t.localScale.y == 0) return;
            var group = t.GetComponent<CanvasGroup>();
            // A canvas group with alpha below 0.05 hides its subtree too.
            if (group != null && group.alpha < 0.05f) return;
            path += t.name;
            var angle = t.CompareTag("Drop") ? 0 : Mathf.RoundToInt(t.eulerAngles.z); // a drop is round: its turn shows nothing
            // Scale is rounded to two decimals, so 0.999 reads as 1 and adds nothing.
            var scale = new Vector2((float)Math.Round(t.localScale.x, 2), (float)Math.Round(t.localScale.y, 2));
            // An angle of 90 with scale (2, 1) gives " (rotated 90°) (scaled 2x1)"; a uniform 1.5
            // gives " (scaled 1.5)"; an angle that rounds to 0 or 360 is left out.
            var pose = (angle % 360 != 0 ? $" (rotated {angle}°)" : "")
                + (scale != Vector2.one ? $" (scaled {scale.x:0.##}" + (scale.y != scale.x ? $"x{scale.y:0.##})" : ")") : "");
            foreach (var c in t.GetComponents<Component>())
            {
                var text = Show(c);
                // Each describable component gets its own line, so an object with a text and an
                // image yields two.
                if (text != null) lines.Add($"{path}: {text}{pose}");
            }
            // Children extend the path with a slash, e.g. [Main] Canvas/ButtonPlay.
            foreach (Transform child in t) Describe(child, path + "/", lines);
        }

        static string Show(Component c)
        {
            // The first matching case wins; null means the component is not printed. Text must be
            // non-empty, images need a sprite, a line needs two points or more, and audio must be
            // playing or muted.
            switch (c)
            {
                case TMP_Text text when !string.IsNullOrEmpty(text.text):
                    return $"\"{text.text}\"";
                case Slider slider:
                    return $"slider {slider.value:0.##}/{slider.maxValue:0.##}";
                case Button button when button.onClick.GetPersistentEventCount() > 0:
                    return "button -> " + string.Join(", ", Enumerable.Range(0, button.onClick.GetPersistentEventCount())
                        .Select(i => button.onClick.GetPersistentTarget(i).GetType().Name + "." + button.onClick.GetPersistentMethodName(i)));
                case Image image when image.sprite != null:
                    return $"image {image.sprite.name}" + Tint(image.color);
                case RawImage raw when raw.texture != null:
                    return $"texture {raw.texture.width}x{raw.texture.height}";
                case SpriteRenderer sprite when sprite.sprite != null:
                    return $"sprite {sprite.sprite.name}" + Tint(sprite.color);
                case LineRenderer line when line.positionCount > 1:
                    // Both ends are turned into world space, and the cast to Vector2 drops z.
                    return $"line of {line.positionCount} points from {(Vector2)line.transform.TransformPoint(line.GetPosition(0))} to {(Vector2)line.transform.TransformPoint(line.GetPosition(line.positionCount - 1))}" + Tint(line.startColor);
                case WaterCamera water:
                    return "water" + Tint(water.color);
                case AudioSource audio when audio.clip != null && (audio.isPlaying || audio.mute):
                    return $"audio {audio.clip.name}" + (audio.mute ? " muted" : " playing");
            }
            return null;
        }

        /// <summary>
        /// Pure white is left out; any other colour prints as hex RGB with alpha ignored, e.g. (1,
        /// 0.5, 0) gives #FF7F00, because 0.5 * 255 = 127.5 truncates to 127.
        /// </summary>
        static string Tint(Color c) => c == Color.white ? "" : $" #{(int)(c.r * 255):X2}{(int)(c.g * 255):X2}{(int)(c.b * 255):X2}";
    }
}
