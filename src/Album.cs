/*
 * Keeps one album's picture names and items, and shows or hides those items in two scroll lists:
 * the Main panel and the All panel. Each panel's scroll must be set through its setter before any
 * drag event for that panel, because the visibility test reads its viewport. AlbumShow only marks
 * a panel as shown; the items appear when AlbumChildrenScrollDragEvent next runs for that panel
 * and tests each item against the viewport. AlbumHide hides every item for the panel and clears
 * the mark, and drag events for that panel then do nothing until AlbumShow is called again.
 */
namespace DigitalColoring
{
    using System.Collections.Generic;
    using UnityEngine;

    public class Album
    {
        //相册类型
        public readonly AlbumCategory albumCategory;

        //相册名
        public readonly string albumName;

        //相册文件名
        public readonly string albumFolderName;

        /// <summary>
        /// Scroll list used when the album is shown in the Main panel; its viewport and scroll
        /// direction drive the visibility test for that panel.
        /// </summary>
        public VHScrollRect Main_Scroll_AlbumChildren { get; private set; }

        /// <summary>
        /// Same role as the Main scroll, for the All panel.
        /// </summary>
        public VHScrollRect All_Scroll_AlbumChildren { get; private set; }

        //相册子孩子
        public List<string> List_TextureInfoName { get; private set; }

        /// <summary>
        /// Only the values are walked here, so showing and hiding reach every item in it, whatever
        /// the names list holds.
        /// </summary>
        public Dictionary<string, TextureItem> Dict_TextureItem { get; private set; }

        /// <summary>
        /// The two shown marks are independent, so the album can be shown in one panel and hidden
        /// in the other.
        /// </summary>
        private bool isAlubmShow_Main;
        private bool isAlubmShow_All;

        /// <summary>
        /// Starts with an empty names list and an empty item dictionary; both scrolls stay null
        /// until their setters are called.
        /// </summary>
        public Album(AlbumCategory albumCategory, string albumName, string albumFolderName)
        {
            this.albumCategory = albumCategory;
            this.albumName = albumName;
            this.albumFolderName = albumFolderName;
            List_TextureInfoName = new List<string>();
            Dict_TextureItem = new Dictionary<string, TextureItem>();
        }

        public void SetPanel_Main_Scroll_AlbumChildren(VHScrollRect scroll_Children)
        {
            Main_Scroll_AlbumChildren = scroll_Children;
        }

        public void SetPanel_All_Scroll_AlbumChildren(VHScrollRect scroll_Children)
        {
            All_Scroll_AlbumChildren = scroll_Children;
        }

        /// <summary>
        /// 相册显示
        /// </summary>
        public void AlbumShow(SelectionPanelEnum panelEnum)
        {
            // A repeated call for a panel already shown changes nothing.
            if (panelEnum == SelectionPanelEnum.Main && !isAlubmShow_Main)
            {
                isAlubmShow_Main = true;
            }

            if (panelEnum == SelectionPanelEnum.All && !isAlubmShow_All)
            {
                isAlubmShow_All = true;
            }
        }

        /// <summary>
        /// 相册隐藏
        /// </summary>
        public void AlbumHide(SelectionPanelEnum panelEnum)
        {
            // Acts only when the panel is marked shown, so a second hide call does not touch the
            // items again.
            if (panelEnum == SelectionPanelEnum.Main && isAlubmShow_Main)
            {
                foreach (var item in Dict_TextureItem.Values)
                {
                    item.TextureItemHide(panelEnum);
                }
                isAlubmShow_Main = false;
            }

            if (panelEnum == SelectionPanelEnum.All && isAlubmShow_All)
            {
                foreach (var item in Dict_TextureItem.Values)
                {
                    item.TextureItemHide(panelEnum);
                }

                isAlubmShow_All = false;
            }
        }

        /// <summary>
        /// 相册的子孩子滚动条拉动事件
        /// </summary>
        public void AlbumChildrenScrollDragEvent(SelectionPanelEnum panelEnum)
        {
            // While a panel is not marked shown, scrolling it neither shows nor hides items.
            if (panelEnum == SelectionPanelEnum.Main && !isAlubmShow_Main) return;

            if (panelEnum == SelectionPanelEnum.All && !isAlubmShow_All) return;

            // Each item is tested on its own, so items show and hide one by one as they cross the
            // viewport.
            foreach (TextureItem item in Dict_TextureItem.Values)
            {
                RectTransform viewportRect = new RectTransform();
                Vector3 position3 = Vector3.zero;
                bool isHorizontal = false;
                Vector2 position2 = Vector2.zero;
                float rectXMin = 0f;
                float rectXMax = 0f;
                float rectYMin = 0f;
                float rectYMax = 0f;

                switch (panelEnum)
                {
                    case SelectionPanelEnum.Main:
                        viewportRect = Main_Scroll_AlbumChildren.viewport;
                        // The item's stored local position for this panel is turned into a world
                        // point through its parent for this panel.
                        position3 = item.main_Parent.TransformPoint(item.Main_LocalPosition);
                        isHorizontal = Main_Scroll_AlbumChildren.horizontal;
                        rectXMin = item.main_rectXMin;
                        rectXMax = item.main_rectXMax;
                        rectYMin = item.main_rectYMin;
                        rectYMax = item.main_rectYMax;
                        break;
                    case SelectionPanelEnum.All:
                        viewportRect = All_Scroll_AlbumChildren.viewport;
                        position3 = item.all_Parent.TransformPoint(item.All_LocalPosition);
                        isHorizontal = All_Scroll_AlbumChildren.horizontal;
                        rectXMin = item.all_rectXMin;
                        rectXMax = item.all_rectXMax;
                        rectYMin = item.all_rectYMin;
                        rectYMax = item.all_rectYMax;
                        break;
                    default:
                        break;
                }

                // No camera is given, so the world point is treated as a screen point and mapped
                // into the viewport's local space.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(viewportRect, position3, null, out position2);

                // Only the scroll's own axis is tested; the other coordinate of each test point is
                // fixed at 0.
                if (isHorizontal)
                {
                    // The item shows if either midpoint lies in the viewport rect: one between its
                    // mapped x and its min offset, the other between its mapped x and its max
                    // offset. For example, x 100 with offsets -250 and 250 tests -75 and 175.
                    if (viewportRect.rect.Contains(new Vector2((position2.x + rectXMin) / 2, 0))
                    || viewportRect.rect.Contains(new Vector2((position2.x + rectXMax) / 2, 0)))
                    {
                        item.TextureItemShow(panelEnum);
                    }
                    else
                    {
                        item.TextureItemHide(panelEnum);
                    }
                }
                else
                {
                    // Same test on y: a mapped y of -400 with offsets -250 and 250 tests -325 and
                    // -75.
                    if (viewportRect.rect.Contains(new Vector2(0, (position2.y + rectYMin) / 2))
                    || viewportRect.rect.Contains(new Vector2(0, (position2.y + rectYMax) / 2)))
                    {
                        item.TextureItemShow(panelEnum);
                    }
                    else
                    {
                        item.TextureItemHide(panelEnum);
                    }
                }
            }
        }
    }
}
