// Engine stand-in: Transform and RectTransform geometry in screen pixels (x right, y up), and
// RectTransformUtility.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 local;
        internal Vector3 angles;

        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent => parentTransform;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public virtual Vector3 localPosition { get => local; set => local = value; }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPosition + Vector3.Scale(localScale, point);
            return parent == null ? p : parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = (parent == null ? point : parent.InverseTransformPoint(point)) - localPosition;
            Vector3 s = localScale;
            return new Vector3(p.x / s.x, p.y / s.y, s.z == 0 ? p.z : p.z / s.z);
        }

        /// <summary>Adds to an angle that nothing reads back.</summary>
        public void Rotate(Vector3 eulers) => angles += eulers;

        public void SetAsFirstSibling()
        {
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Insert(0, this);
        }

        /// <summary>A path of child names below this transform, active or not.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.Find(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }

        /// <summary>Takes this object from its parent's children, or from the scene's roots.</summary>
        internal void Detach()
        {
            if (parent == null) Engine.roots.Remove(gameObject);
            else parent.children.Remove(this);
            parentTransform = null;
        }

        /// <summary>False keeps the local values, true the world position.</summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            GameObject go = gameObject;
            Detach();
            parentTransform = newParent;
            if (newParent == null) Engine.roots.Add(go);
            else newParent.children.Add(this);
            if (worldPositionStays) position = world;
            if (go.activeInHierarchy) Engine.AwakeTree(go);
        }
    }

    public sealed class RectTransform : Transform
    {
        static readonly Vector2 middle = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin { get; set; } = middle;
        public Vector2 anchorMax { get; set; } = middle;
        public Vector2 pivot { get; set; } = middle;
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchoredPosition { get; set; }
        float z;

        /// <summary>The parent RectTransform's rect, the screen for a root, an empty rect under a plain Transform.</summary>
        internal Rect ParentRect => parent is RectTransform p ? p.rect
            : parent == null ? new Rect(0, 0, Screen.width, Screen.height) : new Rect(0, 0, 0, 0);

        public Rect rect
        {
            get
            {
                Rect p = ParentRect;
                Vector2 size = Vector2.Scale(p.size, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                Rect p = ParentRect;
                Vector2 anchor = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
                Vector2 at = p.min + Vector2.Scale(p.size, anchor) + anchoredPosition;
                return new Vector3(at.x, at.y, z);
            }
            set
            {
                Vector3 now = localPosition;
                anchoredPosition += new Vector2(value.x - now.x, value.y - now.y);
                z = value.z;
            }
        }

        /// <summary>Bottom left, top left, top right, bottom right.</summary>
        public void GetLocalCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin, 0);
            corners[1] = new Vector3(r.xMin, r.yMax, 0);
            corners[2] = new Vector3(r.xMax, r.yMax, 0);
            corners[3] = new Vector3(r.xMax, r.yMin, 0);
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }

        /// <summary>The world rect, from the bottom left to the top right corner.</summary>
        internal Rect WorldRect
        {
            get
            {
                var c = new Vector3[4];
                GetWorldCorners(c);
                return new Rect(c[0].x, c[0].y, c[2].x - c[0].x, c[2].y - c[0].y);
            }
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>InverseTransformPoint of the screen point; the camera changes nothing here.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }
}
