// The engine stand-in's player: its input and output. It reads the user's commands, one a line, and
// runs the game on for half a second of game time after each (STANDIN.md, "The player").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EngineStandIn
{
    public static class Player
    {
        const int FramesPerCommand = 15, Steps = 5;

        /// <summary>True once Application.Quit, `quit` or the end of the input has ended the run.</summary>
        public static bool Quitted { get; private set; }

        /// <summary>Clears the scene and the player's own state: time, input and the PlayerPrefs it read.</summary>
        public static void Reset()
        {
            Engine.Reset();
            Input.Reset();
            Time.time = 0;
            PlayerPrefs.Forget();
            Resources.Forget();
            Quitted = false;
        }

        public static void Run(TextReader input)
        {
            string line;
            while (!Quitted && (line = input.ReadLine()) != null) Do(line);
            if (!Quitted) Do("quit");
        }

        /// <summary>Runs one command, then half a second of game time; a command that can't be run says why and changes nothing.</summary>
        public static void Do(string line)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (Quitted || words.Length == 0) return;
            bool done;
            try { done = Command(words[0], words.Skip(1).ToArray()); }
            catch (Exception e)
            {
                Console.WriteLine($"{words[0]}: {e.Message}");
                done = false;
            }
            if (done) Frames(FramesPerCommand);
        }

        static void Frames(int count)
        {
            for (int i = 0; i < count && !Quitted; i++)
            {
                Engine.Frame();
                if (!Engine.quitRequested) continue;
                Engine.Quit();
                Quitted = true;
            }
        }

        static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>The object named first, the numbers after it; false when the command can't be run.</summary>
        static bool Command(string verb, string[] args)
        {
            int n = new Dictionary<string, int> { ["click"] = 0, ["tap"] = 2, ["drag"] = 4, ["pinch"] = 3 }.GetValueOrDefault(verb, -1);
            GameObject target = null;
            float[] at = null;
            if (n >= 0)
            {
                if (args.Length < n + 1) { Console.WriteLine($"{verb}: OBJ and {n} numbers, please"); return false; }
                target = Target(string.Join(" ", args.Take(args.Length - n)));
                if (target == null) return false;
                at = args.Skip(args.Length - n).Select(Number).ToArray();
            }
            switch (verb)
            {
                case "click":
                    if (!(target.GetComponent<Button>() is Button button)) { Console.WriteLine($"{target.name} has no Button"); return false; }
                    Handle(() => button.onClick.Invoke());
                    break;
                case "tap":
                    var tap = Pointer(target, new Vector2(at[0], at[1]), 0);
                    Send<IPointerDownHandler>(target, h => h.OnPointerDown(tap));
                    Send<IPointerUpHandler>(target, h => h.OnPointerUp(tap));
                    break;
                case "drag": Drag(target, new Vector2(at[0], at[1]), new Vector2(at[2], at[3])); break;
                case "pinch": Pinch(target, new Vector2(at[0], at[1]), at[2]); break;
                case "key":
                    if (!(args.Length == 1 && Enum.TryParse(args[0], out KeyCode key))) { Console.WriteLine("key: no such key"); return false; }
                    Input.pressed.Add(key);
                    break;
                case "wait": Frames((int)MathF.Round(Number(args[0]) / Time.deltaTime)); break;
                case "dump":
                    GameObject from = args.Length == 0 ? null : Target(string.Join(" ", args), false);
                    if (args.Length > 0 && from == null) return false;
                    foreach (GameObject root in from == null ? Engine.roots.ToArray() : new[] { from }) Dump(root.transform, 0);
                    break;
                case "screenshot":
                    File.WriteAllBytes(args[0], Texture2D.FromPixels(Framebuffer.Compose(), Screen.width, Screen.height).EncodeToPNG());
                    break;
                case "quit": Application.Quit(); break;
                default:
                    Console.WriteLine($"{verb}: no such command (click, tap, drag, pinch, key, wait, dump, screenshot, quit)");
                    return false;
            }
            return true;
        }

        /// <summary>An object by the number dump prints, or by its path from a scene root; null, said why, when it takes no input.</summary>
        static GameObject Target(string name, bool input = true)
        {
            GameObject go = int.TryParse(name, out int id) ? Engine.All().FirstOrDefault(g => g.id == id) : Find(name);
            string why = go == null ? "names no object" : !input ? null
                : !go.activeInHierarchy ? "is not active"
                : Blocked(go.transform) ? "lies under a CanvasGroup that takes no raycasts" : null;
            if (why == null) return go;
            Console.WriteLine($"{name} {why}");
            return null;
        }

        static GameObject Find(string path)
        {
            string first = path.Split('/')[0], rest = path.Contains('/') ? path.Substring(first.Length + 1) : null;
            foreach (GameObject root in Engine.roots.Where(r => r.name == first))
                if ((rest == null ? root.transform : root.transform.Find(rest)) is Transform t) return t.gameObject;
            return rest == null ? Engine.All().FirstOrDefault(g => g.name == path) : null;
        }

        static bool Blocked(Transform t) =>
            t != null && (t.gameObject.GetComponent<CanvasGroup>() is CanvasGroup g && !g.blocksRaycasts || Blocked(t.parent));

        static void Handle(Action action)
        {
            try { action(); }
            catch (Exception e) { Engine.Log(e); }
        }

        /// <summary>To the nearest component, on the target or its parents, that takes the event.</summary>
        static void Send<T>(GameObject target, Action<T> send) where T : class
        {
            for (Transform t = target.transform; t != null; t = t.parent)
                if (t.gameObject.components.OfType<T>().FirstOrDefault() is T handler) { Handle(() => send(handler)); return; }
        }

        static PointerEventData Pointer(GameObject target, Vector2 position, int id)
        {
            Input.mousePosition = position;
            return new PointerEventData { position = position, pointerId = id, pointerCurrentRaycast = new RaycastResult { gameObject = target } };
        }

        static void Drag(GameObject target, Vector2 from, Vector2 by)
        {
            var data = Pointer(target, from, 0);
            Send<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            for (int i = 1; i <= Steps; i++)
            {
                data.position = Input.mousePosition = from + by * ((float)i / Steps);
                data.delta = by / Steps;
                if (i == 1) Send<IBeginDragHandler>(target, h => h.OnBeginDrag(data));
                Send<IDragHandler>(target, h => h.OnDrag(data));
                Frames(1);
            }
            Send<IEndDragHandler>(target, h => h.OnEndDrag(data));
            Send<IPointerUpHandler>(target, h => h.OnPointerUp(data));
        }

        /// <summary>Two fingers 200 pixels apart around the point, moving distance further apart over a few frames.</summary>
        static void Pinch(GameObject target, Vector2 center, float distance)
        {
            var step = new Vector2(distance / Steps / 2, 0);
            var fingers = new[] { center - new Vector2(100, 0), center + new Vector2(100, 0) };
            Input.touches = fingers.Select(f => new Touch { position = f }).ToArray();
            var data = new[] { Pointer(target, fingers[0], 0), Pointer(target, fingers[1], 1) };
            foreach (var d in data) Send<IPointerDownHandler>(target, h => h.OnPointerDown(d));
            for (int i = 0; i < Steps; i++)
            {
                fingers[0] -= step;
                fingers[1] += step;
                Input.touches = new[] { new Touch { position = fingers[0], deltaPosition = -step }, new Touch { position = fingers[1], deltaPosition = step } };
                Frames(1);
            }
            Input.touches = new Touch[0];
            for (int i = 1; i >= 0; i--)
            {
                data[i].position = fingers[i];
                Send<IPointerUpHandler>(target, h => h.OnPointerUp(data[i]));
            }
        }

        static void Dump(Transform t, int depth)
        {
            GameObject go = t.gameObject;
            var line = new StringBuilder($"{new string(' ', depth * 2)}{go.id} {go.name}{(go.activeSelf ? "" : " (inactive)")} ");
            line.Append(t is RectTransform rt ? rt.WorldRect.ToString() : t.position.ToString());
            foreach (Component c in go.components)
            {
                string seen = Seen(c);
                if (seen != null) line.Append(' ').Append(c.GetType().Name).Append(seen.Length > 0 ? $"({seen})" : "");
            }
            Console.WriteLine(line);
            foreach (Transform c in t.children.ToArray()) Dump(c, depth + 1);
        }

        /// <summary>What a person would see of a component, or null for the transforms.</summary>
        static string Seen(Component c) => c switch
        {
            Transform _ => null,
            Text text => $"\"{text.text}\"",
            Image image => $"sprite={image.sprite?.name ?? "none"} color={image.color} fill={image.fillAmount:0.###}",
            RawImage raw => raw.texture == null ? "none" : $"{raw.texture.name} {raw.texture.width}x{raw.texture.height}",
            CanvasGroup group => $"alpha={group.alpha} raycasts={group.blocksRaycasts}",
            Animator animator => $"state={animator.state ?? "none"}",
            ParticleSystem particles => particles.isPlaying ? "playing" : "stopped",
            AudioSource audio => $"clip={audio.clip?.name ?? "none"} volume={audio.volume} {(audio.isPlaying ? "playing" : "stopped")}{(audio.loop ? " loop" : "")}",
            ScrollRect scroll => scroll.content == null ? "" : $"h={scroll.horizontalNormalizedPosition:0.###} v={scroll.verticalOffset:0.###}",
            MeshFilter filter => $"{filter.mesh.vertices.Length} vertices",
            _ => "",
        };
    }
}
