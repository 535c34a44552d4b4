// Engine stand-in: camera, the one raycast, sound, animation, particles, meshes, canvas groups and
// the plain assets (sprites, text, audio clips).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        /// <summary>The scene's first camera.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.All())
                    if (go.GetComponent<Camera>() is Camera c) return c;
                return null;
            }
        }

        /// <summary>
        /// Returns the position unchanged, whereas Unity projects it through the camera, so world
        /// and screen coordinates are the same here.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
        public Ray ScreenPointToRay(Vector3 position) => new Ray(new Vector3(position.x, position.y, 0), Vector3.forward);
    }

    public class Collider : Component { }

    public sealed class MeshCollider : Collider { }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector2 textureCoord { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>Hits the topmost active MeshCollider whose object's world rect holds the ray's point.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = default;
            var found = new List<MeshCollider>();
            foreach (GameObject go in Engine.All())
                if (go.activeInHierarchy && go.GetComponent<MeshCollider>() is MeshCollider mc && go.transform is RectTransform) found.Add(mc);
            // Unity tests mesh geometry, but here the last match in scene order wins. textureCoord
            // is the point's fraction of the rect: x 25 in a rect from 0 to 100 gives 0.25.
            for (int i = found.Count - 1; i >= 0; i--)
            {
                Rect r = ((RectTransform)found[i].transform).WorldRect;
                Vector2 p = ray.origin;
                if (!r.Contains(p)) continue;
                hit = new RaycastHit { collider = found[i], textureCoord = new Vector2((p.x - r.xMin) / r.width, (p.y - r.yMin) / r.height) };
                return true;
            }
            return false;
        }
    }

    public sealed class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1;
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Only sets the flag, unlike Unity: no sound plays and isPlaying never turns false.
        /// </summary>
        public void Play() => isPlaying = true;
    }

    /// <summary>Keeps the name of the state it was told to play; nothing animates.</summary>
    public sealed class Animator : Behaviour
    {
        internal string state;
        public void Play(string stateName) => state = stateName;
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];

        public void Clear()
        {
            vertices = new Vector3[0];
            uv = new Vector2[0];
            triangles = new int[0];
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh made;
        public Mesh mesh => made ??= new Mesh();
    }

    /// <summary>A blank placeholder sprite: the game has no art here.</summary>
    public sealed class Sprite : Object
    {
        static readonly Dictionary<string, Sprite> named = new Dictionary<string, Sprite>();
        internal static Sprite Named(string name) => named.TryGetValue(name, out Sprite s) ? s : named[name] = new Sprite { name = name };
    }

    public sealed class TextAsset : Object
    {
        public string text { get; internal set; }
    }
}
