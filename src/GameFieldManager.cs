/*
 * Holds the in-game selection state shared across screens: the album dictionary, the chosen
 * texture info, its history record, the line draft, the list item, the watch-video popup and the
 * loading indicator. Other code reaches it through GlobalControl's pass-through methods, setting a
 * value on one screen and reading it on another. It stores references only and does no validation,
 * so each selection getter returns null until its setter has run.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DigitalColoring
{
    /// <summary>
    /// 游戏数据管理器
    /// </summary>
    public class GameFieldManager : BaseManager
    {
        private Dictionary<string, Album> dict_Album;
        private TextureInfo selectedTextureInfo;
        private HistoricalObject selectedHistoricalObject;
        private Texture2D selectedLineDraft;
        private TextureItem selectedTextureItem;
        private WatchVideoPopup watchVideoPopup;
        private LoadingItem item_Loading;
        public GameFieldManager(GlobalControl globalControl) : base(globalControl)
        {
            // This runs inside GlobalControl.Awake, so a GamePanelCanvas object with an
            // item_Loading child carrying LoadingItem must already exist in the scene at that
            // point.
            item_Loading = GameObject.Find("GamePanelCanvas").transform.Find("item_Loading").GetComponent<LoadingItem>();
        }

        public override void Awake()
        {
        }

        public override void Start()
        {
        }

        public override void Update()
        {
        }
        /// <summary>
        /// Created lazily, then the same instance is returned on every call. Callers therefore fill
        /// and read one shared dictionary; for example, ParseAlbumData adds albums into it.
        /// </summary>
        public Dictionary<string, Album> GetAlbumDict()
        {
            if (dict_Album == null)
            {
                dict_Album = new Dictionary<string, Album>();
            }
            return dict_Album;
        }
        public TextureInfo GetSelectedTextureInfo()
        {
            return selectedTextureInfo;
        }
        public void SetSelectedTextureInfo(TextureInfo textureInfo)
        {
            selectedTextureInfo = textureInfo;
        }
        public HistoricalObject GetSelectedHistoricalObject()
        {
            return selectedHistoricalObject;
        }
        public void SetSelectedHistoricalObject(HistoricalObject historicalObject)
        {
            selectedHistoricalObject = historicalObject;
        }
        public Texture2D GetSelectedLineDarft()
        {
            return selectedLineDraft;
        }
        public void SetSelectedLineDarft(Texture2D selectedLineDraft)
        {
            this.selectedLineDraft = selectedLineDraft;
        }
        /// <summary>
        /// Resets only the three drawing selections. The selected texture item and the popup
        /// reference stay set.
        /// </summary>
        public void GameFieldManagerClear()
        {
            selectedTextureInfo = null;
            selectedHistoricalObject = null;
            selectedLineDraft = null;
        }
        public TextureItem GetselectedTextureItem()
        {
            return selectedTextureItem;
        }
        public void SetselectedTextureItem(TextureItem textureItem)
        {
            selectedTextureItem = textureItem;
        }
        public WatchVideoPopup GetWatchVideoPopup()
        {
            return watchVideoPopup;
        }
        public void SetWatchVideoPopup(WatchVideoPopup watchVideoPopup)
        {
            this.watchVideoPopup = watchVideoPopup;
        }
        public LoadingItem GetLoadingItem()
        {
            return item_Loading;
        }
    }

}
