// Engine stand-in: UnityEngine.UI, UnityEngine.Events and UnityEngine.EventSystems, as the game's
// scripts and views use them.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class RectOffset
    {
        public int left, right, top, bottom;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class PointerEventData
    {
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public int pointerId { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
    }

    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Button : Component
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class Image : Component
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        float fill = 1;
        public float fillAmount { get => fill; set => fill = Math.Clamp(value, 0, 1); }
        public bool raycastTarget { get; set; } = true;
    }

    public class RawImage : Component
    {
        public Texture texture { get; set; }
        public bool raycastTarget { get; set; } = true;
    }

    public class Text : Component
    {
        public string text { get; set; } = "";
        public bool raycastTarget { get; set; } = true;
    }

    public abstract class LayoutGroup : Component
    {
        public float spacing { get; set; }
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public sealed class HorizontalLayoutGroup : LayoutGroup { }

    public sealed class VerticalLayoutGroup : LayoutGroup { }

    public sealed class ContentSizeFitter : Component
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    /// <summary>
    /// Drags move the content by their delta along the enabled axes, kept from leaving the viewport
    /// uncovered. horizontalNormalizedPosition is (viewport left - content left) / (content width -
    /// viewport width), 0 where the content is no wider.
    /// </summary>
    public class ScrollRect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        RectTransform view;
        public RectTransform content { get; set; }
        public RectTransform viewport { get => view ?? transform as RectTransform; set => view = value; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;

        protected virtual void Awake() { }
        protected virtual void Start() { }
        protected virtual void LateUpdate() { }

        public float horizontalNormalizedPosition
        {
            get
            {
                Rect c = content.WorldRect, v = viewport.WorldRect;
                return c.width <= v.width ? 0 : (v.xMin - c.xMin) / (c.width - v.width);
            }
            set
            {
                Rect c = content.WorldRect, v = viewport.WorldRect;
                if (c.width <= v.width) return;
                content.position += new Vector3(v.xMin - value * (c.width - v.width) - c.xMin, 0, 0);
            }
        }

        /// <summary>How far the content's top has moved up past the viewport's, 0 to 1.</summary>
        internal float verticalOffset
        {
            get
            {
                Rect c = content.WorldRect, v = viewport.WorldRect;
                return c.height <= v.height ? 0 : (c.yMax - v.yMax) / (c.height - v.height);
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData) { }

        public virtual void OnDrag(PointerEventData eventData)
        {
            content.position += new Vector3(horizontal ? eventData.delta.x : 0, vertical ? eventData.delta.y : 0, 0);
            Rect c = content.WorldRect, v = viewport.WorldRect;
            float dx = 0, dy = 0;
            if (horizontal) dx = (c.width <= v.width ? v.xMin : Mathf.Clamp(c.xMin, v.xMax - c.width, v.xMin)) - c.xMin;
            if (vertical) dy = (c.height <= v.height ? v.yMax : Mathf.Clamp(c.yMax, v.yMax, v.yMin + c.height)) - c.yMax;
            content.position += new Vector3(dx, dy, 0);
        }

        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
