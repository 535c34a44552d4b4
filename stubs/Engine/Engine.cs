// Engine stand-in: the scene, the messages it sends to behaviours by name, coroutines and the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.UI;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int lastId, frame;
        internal static bool quitRequested;
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static void Reset()
        {
            foreach (GameObject root in roots) MarkOut(root.transform);
            roots.Clear();
            behaviours.Clear();
            coroutines.Clear();
            frame = 0;
            quitRequested = false;
        }

        /// <summary>Every object of the scene, roots in creation order, children depth first.</summary>
        internal static IEnumerable<GameObject> All()
        {
            var stack = new Stack<Transform>();
            for (int i = roots.Count - 1; i >= 0; i--) stack.Push(roots[i].transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                yield return t.gameObject;
                for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
            }
        }

        internal static void Destroy(GameObject go)
        {
            if (!go.inScene) return;
            go.transform.Detach();
            MarkOut(go.transform);
        }

        static void MarkOut(Transform t)
        {
            t.gameObject.inScene = false;
            foreach (Transform c in t.children) MarkOut(c);
        }

        /// <summary>The method of that name, whatever its access or declaring class, or null.</summary>
        internal static MethodInfo Message(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return messages[(type, name)] = found;
        }

        internal static void Send(MonoBehaviour b, string name)
        {
            MethodInfo m = Message(b.GetType(), name);
            if (m == null) return;
            try { m.Invoke(b, null); }
            catch (TargetInvocationException e) { Log(e.InnerException); }
        }

        /// <summary>An exception is printed as the engine logs it, and the frame goes on.</summary>
        internal static void Log(Exception e) => Console.Error.WriteLine(e.ToString());

        internal static void Awake(MonoBehaviour b)
        {
            b.awoken = true;
            Send(b, "Awake");
        }

        /// <summary>Awake for the behaviours under go that are now active in the hierarchy for the first time.</summary>
        internal static void AwakeTree(GameObject go)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.awoken || !b.gameObject.activeInHierarchy) continue;
                for (Transform t = b.transform; t != null; t = t.parent)
                    if (t == go.transform) { Awake(b); break; }
            }
        }

        static bool Active(MonoBehaviour b) => b.gameObject.activeInHierarchy;

        internal static void Step(Coroutine co)
        {
            co.frame = frame;
            try
            {
                if (!co.routine.MoveNext()) co.done = true;
                else if (co.routine.Current is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
            }
            catch (Exception e)
            {
                co.done = true;
                Log(e);
            }
        }

        static void Resume(Func<Coroutine, bool> due)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (!co.owner.gameObject.activeInHierarchy) co.done = true;
                else if (due(co)) Step(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void Frame()
        {
            Input.BeginFrame();
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.awoken && !b.started && Active(b)) { b.started = true; Send(b, "Start"); }
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.started && Active(b)) Send(b, "Update");
            // Coroutines that yield null, a WaitForFixedUpdate or another Coroutine all resume on
            // the next frame after Update. Unity resumes WaitForFixedUpdate after the physics step
            // and waits for a yielded Coroutine to finish.
            Resume(co => co.frame < frame && (co.routine.Current is WaitForSeconds ? Time.time >= co.resumeAt : !(co.routine.Current is WaitForEndOfFrame)));
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.started && Active(b)) Send(b, "LateUpdate");
            foreach (GameObject root in roots.ToArray()) Layout(root.transform);
            Resume(co => co.routine.Current is WaitForEndOfFrame);
            // Time advances by a fixed 1/30 second each frame, not by real time as in Unity, so
            // WaitForSeconds(1) resumes after about 30 frames.
            Time.time += Time.deltaTime;
            frame++;
            Input.EndFrame();
        }

        /// <summary>Layout groups place the active children of their object; a size fitter sizes it along the group's axis.</summary>
        static void Layout(Transform t)
        {
            foreach (Transform c in t.children.ToArray()) Layout(c);
            if (!(t is RectTransform rt)) return;
            var group = rt.gameObject.GetComponent<LayoutGroup>();
            if (group == null) return;
            bool horizontal = group is HorizontalLayoutGroup;
            RectOffset pad = group.padding ?? new RectOffset();
            var items = t.children.Where(c => c.gameObject.activeSelf).OfType<RectTransform>().ToList();
            float length = (horizontal ? pad.left + pad.right : pad.top + pad.bottom) + group.spacing * Math.Max(0, items.Count - 1)
                + items.Sum(c => horizontal ? c.rect.width : c.rect.height);
            var fitter = rt.gameObject.GetComponent<ContentSizeFitter>();
            Vector2 parentSize = rt.ParentRect.size;
            if (fitter != null && horizontal && fitter.horizontalFit == ContentSizeFitter.FitMode.PreferredSize)
                rt.sizeDelta = new Vector2(length - parentSize.x * (rt.anchorMax.x - rt.anchorMin.x), rt.sizeDelta.y);
            if (fitter != null && !horizontal && fitter.verticalFit == ContentSizeFitter.FitMode.PreferredSize)
                rt.sizeDelta = new Vector2(rt.sizeDelta.x, length - parentSize.y * (rt.anchorMax.y - rt.anchorMin.y));
            float cursor = horizontal ? pad.left : pad.top;
            foreach (RectTransform c in items)
            {
                Vector2 size = c.rect.size;
                c.anchorMin = c.anchorMax = new Vector2(0, 1);
                c.sizeDelta = size;
                c.anchoredPosition = horizontal
                    ? new Vector2(cursor + c.pivot.x * size.x, -(pad.top + (1 - c.pivot.y) * size.y))
                    : new Vector2(pad.left + c.pivot.x * size.x, -(cursor + (1 - c.pivot.y) * size.y));
                cursor += (horizontal ? size.x : size.y) + group.spacing;
            }
        }

        /// <summary>After Application.Quit: OnApplicationQuit on every behaviour.</summary>
        internal static void Quit()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.gameObject.inScene) Send(b, "OnApplicationQuit");
        }
    }
}
