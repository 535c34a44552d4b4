// Engine stand-in: objects, game objects, components and behaviours with their coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; } = "";

        /// <summary>Takes a game object out of the scene; on anything else, such as a texture, it does nothing.</summary>
        public static void Destroy(Object obj)
        {
            // Removes the object at once and sends no OnDestroy, whereas Unity delays destruction
            // until after the current Update loop.
            if (obj is GameObject go) Engine.Destroy(go);
        }

        /// <summary>Builds a fresh copy in the scene of a view that Resources loaded (its root, or a component of it).</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject asset = original as GameObject ?? (original as Component)?.gameObject;
            // Unity can clone any object, but here anything else throws ArgumentException.
            if (asset?.view == null) throw new ArgumentException("Instantiate takes a view that Resources loaded");
            GameObject copy = View.Build(asset.view, true, asset.name + "(Clone)");
            return original is GameObject ? (T)(Object)copy : (T)(Object)copy.GetComponent(original.GetType());
        }

        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly int id;
        internal bool inScene;
        internal View view;
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name) : this(name, true, false)
        {
            Engine.roots.Add(this);
        }

        internal GameObject(string name, bool inScene, bool rect)
        {
            this.name = name;
            this.inScene = inScene;
            id = ++Engine.lastId;
            transform = rect ? new RectTransform() : new Transform();
            Attach(transform);
        }

        public bool activeInHierarchy => inScene && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Unlike Unity, no OnEnable or OnDisable is sent: turning an object on only wakes
        /// behaviours that are not yet awoken.
        /// </summary>
        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            if (activeInHierarchy) Engine.AwakeTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T), true);

        internal Component AddComponent(Type type, bool awake)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour b && inScene)
            {
                Engine.behaviours.Add(b);
                if (awake && activeInHierarchy) Engine.Awake(b);
            }
            return c;
        }

        void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T GetComponent<T>() where T : class => GetComponent(typeof(T)) as T;

        internal Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);

        /// <summary>A path from a root ("Canvas/SelectionPanel(Clone)"), or an active object of that name anywhere.</summary>
        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                int slash = name.IndexOf('/');
                foreach (GameObject root in Engine.roots)
                {
                    if (root.name != name.Substring(0, slash)) continue;
                    Transform t = root.transform.Find(name.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject go in Engine.All())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform ?? this as Transform;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
    }

    /// <summary>
    /// Only Awake, Start, Update, LateUpdate and OnApplicationQuit are ever sent to these
    /// behaviours, so OnEnable, OnDestroy and Unity's other messages never arrive.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { routine = routine, owner = this };
            Engine.Step(co);
            if (!co.done) Engine.coroutines.Add(co);
            return co;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = Engine.Message(GetType(), methodName);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.done = true;
            Engine.coroutines.Remove(routine);
        }
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool done;
        internal int frame;
        internal float resumeAt;
    }

    public sealed class WaitForEndOfFrame { }

    public sealed class WaitForFixedUpdate { }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class ScriptableObject : Object { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }
}
