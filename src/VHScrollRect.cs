/*
 * A ScrollRect that acts either as the outer parent or as a nested child scroller in a two-level
 * album view. A child scrolls on the axis opposite its parent's. At drag start the child keeps the
 * drag if the motion runs mainly along its own axis; otherwise it forwards that drag and every
 * later event of it to the parent. On the All panel the parent snaps page by page: OnEndDrag picks
 * a page from the drag distance, LateUpdate eases toward it, and a separate button ScrollRect is
 * kept in step. Each frame LateUpdate also reports to the injected drag events.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DigitalColoring
{
    public class VHScrollRect : ScrollRect
    {
        /// <summary>
        /// Set by SetAsParent or SetAsChildren, which, with the matching Inject call, must run
        /// before the first LateUpdate because the events are invoked without null checks.
        /// </summary>
        private SelectionPanelEnum panelEnum;
        private bool isParent = false;
        private System.Action<SelectionPanelEnum> scroll_AlbumParentDragEvent;
        private bool isDrag = false;
        private bool isSlide = false;
        /// <summary>
        /// horizontalNormalizedPosition at drag start, used to measure how far an All-panel drag
        /// moved.
        /// </summary>
        private float lastHorizontalNormalizedPosition;
        /// <summary>
        /// A second ScrollRect of page buttons kept in step with the page position; the All branch
        /// needs it set through SetBtn_Scroll.
        /// </summary>
        private ScrollRect btnScroll;

        private bool isHorizontal;
        private VHScrollRect scroll_Parent;
        private System.Action<SelectionPanelEnum> scroll_AlbumChildrenDragEvent;
        /// <summary>
        /// Decided once in OnBeginDrag and held until the drag ends, so one gesture is never split
        /// between child and parent.
        /// </summary>
        private bool isSelf;

        public int CurrentPage { get; private set; } = 0;

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();

            if (isParent)
            {
                switch (panelEnum)
                {
                    case SelectionPanelEnum.Main:
                        if (!isDrag)
                        {
                            scroll_AlbumParentDragEvent(panelEnum);
                        }
                        break;
                    case SelectionPanelEnum.All:
                        if (isSlide)
                        {
                            // With 5 pages, page 2 targets 2/4 = 0.5. Each frame closes 10% of the
                            // gap, and the position snaps once it is within 1/4/10 = 0.025.
                            float hNormal = CurrentPage * 1f / (this.content.childCount - 1);
                            horizontalNormalizedPosition = Mathf.Lerp(horizontalNormalizedPosition, hNormal, 0.1f);
                            if (Mathf.Abs(horizontalNormalizedPosition - hNormal) < 1f / (this.content.childCount - 1) / 10f)
                            {
                                horizontalNormalizedPosition = hNormal;
                                isSlide = false;
                            }
                            btnScroll.horizontalNormalizedPosition = horizontalNormalizedPosition;
                        }
                        else if (!isDrag)
                        {
                            scroll_AlbumParentDragEvent(panelEnum);
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                scroll_AlbumChildrenDragEvent(panelEnum);
            }
        }

        public void SetAsParent(SelectionPanelEnum panelEnum, bool isHorizontal)
        {
            this.isParent = true;
            this.panelEnum = panelEnum;
            this.isHorizontal = isHorizontal;
            this.horizontal = isHorizontal;
            this.vertical = !isHorizontal;
        }

        public void InjectScroll_ParentDragEvent(System.Action<SelectionPanelEnum> action)
        {
            this.scroll_AlbumParentDragEvent = action;
        }

        public void SlideToPage(VHScrollRect children, bool slide = true)
        {
            for (int i = 0; i < this.content.childCount; i++)
            {
                // Finds the child's index among the content children; if none matches, CurrentPage
                // keeps its old value.
                if (this.content.GetChild(i).GetComponent<VHScrollRect>().Equals(children))
                {
                    CurrentPage = i;
                    break;
                }
            }

            if (slide)
            {
                isSlide = true;
            }
            else
            {
                // Without sliding, the page is set at once and its button clicked, so the button
                // list reacts as it does after a drag.
                float hNormal = CurrentPage * 1f / (this.content.childCount - 1);
                horizontalNormalizedPosition = hNormal;
                btnScroll.horizontalNormalizedPosition = horizontalNormalizedPosition;
                isSlide = false;
                btnScroll.content.GetChild(CurrentPage).GetComponent<Button>().onClick.Invoke();
            }
        }

        public void SetBtn_Scroll(ScrollRect scrollRect)
        {
            btnScroll = scrollRect;
        }

        public void SetAsChildren(SelectionPanelEnum panelEnum, VHScrollRect scroll_Parent)
        {
            isParent = false;
            this.panelEnum = panelEnum;
            this.scroll_Parent = scroll_Parent;
            this.isHorizontal = !scroll_Parent.isHorizontal;
            this.horizontal = this.isHorizontal;
            this.vertical = !isHorizontal;
        }

        public void InjectScroll_ChildrenDragEvent(System.Action<SelectionPanelEnum> action)
        {
            this.scroll_AlbumChildrenDragEvent = action;
        }


        public override void OnBeginDrag(PointerEventData eventData)
        {
            if (isParent)
            {
                base.OnBeginDrag(eventData);
                if (panelEnum == SelectionPanelEnum.All)
                {
                    isSlide = false;
                    lastHorizontalNormalizedPosition = horizontalNormalizedPosition;
                }
                isDrag = true;
            }
            else
            {
                // A horizontal child keeps the drag when |dx| > |dy|, e.g. delta (8, 3); delta (3,
                // 8) goes to the vertical parent. Equal components also go to the parent.
                isSelf = isHorizontal ? (Mathf.Abs(eventData.delta.x) > Mathf.Abs(eventData.delta.y)) : ((Mathf.Abs(eventData.delta.x) < Mathf.Abs(eventData.delta.y)));
                if (isSelf)
                {
                    base.OnBeginDrag(eventData);
                }
                else
                {
                    scroll_Parent.OnBeginDrag(eventData);
                }
            }
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (isParent)
            {
                base.OnDrag(eventData);
            }
            else
            {
                if (isSelf)
                {
                    base.OnDrag(eventData);
                }
                else
                {
                    scroll_Parent.OnDrag(eventData);
                }
            }
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            if (isParent)
            {
                base.OnEndDrag(eventData);
                if (panelEnum == SelectionPanelEnum.All)
                {
                    // Pages are spaced 1/(n-1) apart, and a drag of at least a fifth of that turns
                    // the page. With 5 pages the step is 0.25, so a move of 0.05 or more changes
                    // the page by one and smaller drags keep the current page.
                    float valueDelta = horizontalNormalizedPosition - lastHorizontalNormalizedPosition;
                    if(valueDelta>0f && Mathf.Abs(valueDelta) >= 1f / (this.content.childCount - 1) / 5f)
                    {
                        CurrentPage = Mathf.Min(++this.CurrentPage, this.content.childCount - 1);
                    }
                    else if(valueDelta<0f && Mathf.Abs(valueDelta) >= 1f / (this.content.childCount - 1) / 5f)
                    {
                        CurrentPage = Mathf.Max((--this.CurrentPage), 0);
                    }
                    // The page change is passed on through the button's onClick; this method
                    // itself leaves isSlide off.
                    btnScroll.content.GetChild(CurrentPage).GetComponent<Button>().onClick.Invoke();
                }
                isDrag = false;
            }
            else
            {
                if (isSelf)
                {
                    base.OnEndDrag(eventData);
                }
                else
                {
                    scroll_Parent.OnEndDrag(eventData);
                }
            }
        }
    }
}
