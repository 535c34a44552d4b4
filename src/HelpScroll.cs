/*
 * Turns a horizontal ScrollRect into a pager with one page per content child. A drag records its
 * start position. When the drag ends, a move of at least a fifth of one page's normalized width
 * steps the page by one, clamped to the first and last page. LateUpdate then eases the scroll
 * toward that page and snaps onto it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DigitalColoring
{
    /// <summary>
    /// 帮助滚轮
    /// </summary>
    public class HelpScroll : ScrollRect
    {
        /// <summary>
        /// Cleared when a drag begins and set when it ends, so the easing never fights an active
        /// drag.
        /// </summary>
        bool isSlide;//是否滑动
        float lastHorizontalNormalizedPosition;
        public int CurrentPage { get; private set; }

        public void Show()
        {
            CurrentPage = 0;
            horizontalNormalizedPosition = 0;
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            base.OnBeginDrag(eventData);
            isSlide = false;
            lastHorizontalNormalizedPosition = horizontalNormalizedPosition;
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            base.OnEndDrag(eventData);
            float dragHorizontalNormalizedPosition = horizontalNormalizedPosition - lastHorizontalNormalizedPosition;

            // With 5 children a page spans 1/4 = 0.25, so the drag must move at least 0.05; a
            // larger x position means a later page.
            if (dragHorizontalNormalizedPosition > 0 && Mathf.Abs(dragHorizontalNormalizedPosition) >= (1.00f / (content.childCount - 1) * 1 / 5))
            {
                CurrentPage = Mathf.Min(CurrentPage + 1, content.childCount - 1);
            }
            else if (dragHorizontalNormalizedPosition < 0 && Mathf.Abs(dragHorizontalNormalizedPosition) >= (1.00f / (content.childCount - 1) * 1 / 5))
            {
                CurrentPage = Mathf.Max(CurrentPage - 1, 0);
            }

            isSlide = true;
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();

            if (isSlide)
            {
                // For example, the target for page 2 of 5 children is 2/4 = 0.5.
                float position = (float)CurrentPage / (content.childCount - 1);
                // Covers a tenth of the remaining distance each frame, so the speed depends on the
                // frame rate.
                horizontalNormalizedPosition = Mathf.Lerp(horizontalNormalizedPosition, position, 0.1f);

                // Snaps once within a tenth of a page, which is 0.025 for 5 children, and stops
                // the easing.
                if (Mathf.Abs(horizontalNormalizedPosition - position) < 1.00f / (content.childCount - 1) / 10)
                {
                    horizontalNormalizedPosition = position;
                    isSlide = false;
                }
            }
        }
    }
}
