/*
 * A scene MonoBehaviour singleton that builds every manager in Awake and forwards calls to them,
 * so the rest of the game talks to one object through Instance. Each manager receives this object,
 * which lets the coroutine-based managers run their coroutines on it and reach other managers
 * through it. It also stores the unlocked-image list in PlayerPrefs as one separator-joined
 * string. It ties the watch-video flow together by closing the popup and unlocking the selected
 * item.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace DigitalColoring
{
    public class GlobalControl : MonoBehaviour
    {
        /// <summary>
        /// Holds the newest instance; Awake overwrites it, replacing any earlier one.
        /// </summary>
        private static GlobalControl _instance;
        private PoolManager poolManager;
        private JsonParserManager jsonParserManager;
        private GameFieldManager gameFieldManager;
        private HistoricalManager historicalManager;
        private ResourceLoaderManager resourceLoaderManager;
        private UIManager uIManager;
        public UMManger uMManger;
        private AudioManager audioManager;
        private AdsManager adsManager;
        public static GlobalControl Instance
        {
            get => _instance; set => _instance = value;
        }

        private void Awake()
        {
            // When a second GlobalControl wakes, it destroys the earlier instance's GameObject
            // (Unity does this at the end of the frame), so Instance points only at the newest set
            // of managers.
            if (_instance != null)
            {
                Destroy(_instance.gameObject);
            }
            _instance = this;

            // Order matters here: each manager's constructor and Awake finish before the next
            // manager is made. GameFieldManager's constructor searches the scene, and UIManager is
            // created last, after every other manager exists.
            poolManager = new PoolManager(this);
            poolManager.Awake();
            jsonParserManager = new JsonParserManager(this);
            jsonParserManager.Awake();
            gameFieldManager = new GameFieldManager(this);
            gameFieldManager.Awake();
            historicalManager = new HistoricalManager(this);
            historicalManager.Awake();
            resourceLoaderManager = new ResourceLoaderManager(this);
            resourceLoaderManager.Awake();
            uMManger = new UMManger(this);
            uMManger.Awake();
            audioManager = new AudioManager(this);
            audioManager.Awake();
            adsManager = new AdsManager(this);
            adsManager.Awake();
            uIManager = new UIManager(this);
            uIManager.Awake();
        }


        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        #region 对象池管理器
        /// <summary>
        /// fullName is the key of a per-name pool, which PoolManager creates on the first request
        /// for that name.
        /// </summary>
        public GameObject Spawn(string fullName, Transform parent = null)
        {
            return poolManager.Spawn(fullName, parent);
        }
        public void UnSpawn(GameObject go)
        {
            poolManager.UnSpawn(go);
        }
        public void UnSpawnAll()
        {
            poolManager.UnSpawnAll();
        }
        /// <summary>
        /// Only names that have been spawned at least once have a pool; any other name fails the
        /// dictionary lookup.
        /// </summary>
        public void UnSpawnAll(string fullName)
        {
            poolManager.UnSpawnAll(fullName);
        }
        #endregion

        #region 数据解析管理器
        /// <summary>
        /// Adds albums from the server JSON into the given dictionary, skipping names that are
        /// already present.
        /// </summary>
        public void ParseAlbumData(string json, Dictionary<string, Album> dict_Album)
        {
            jsonParserManager.ParseAlbumData(json, dict_Album);
        }
        public void ParseImagesData(string json, Album album)
        {
            jsonParserManager.ParseImagesData(json, album);
        }
        public TextureInfo ParseTextureInfo(string json)
        {
            return jsonParserManager.ParseTextureInfo(json);
        }
        /// <summary>
        /// The callback runs at the end of the current frame, not immediately.
        /// </summary>
        public void ParseTextureInfoAsyn(string json, Action<TextureInfo> callBack)
        {
            jsonParserManager.ParseTextureInfoAsyn(json, callBack);
        }
        public HistoricalObject ParseHistoricalObject(string json)
        {
            return jsonParserManager.ParseHistoricalObject(json);
        }
        #endregion

        #region 游戏数据管理器
        public Dictionary<string, Album> GetAlbumDict()
        {
            return gameFieldManager.GetAlbumDict();
        }
        public TextureInfo GetSelectedTextureInfo()
        {
            return gameFieldManager.GetSelectedTextureInfo();
        }
        public void SetSelectedTextureInfo(TextureInfo textureInfo)
        {
            gameFieldManager.SetSelectedTextureInfo(textureInfo);
        }
        public HistoricalObject GetSelectedHistoricalObject()
        {
            return gameFieldManager.GetSelectedHistoricalObject();
        }
        public void SetSelectedHistoricalObject(HistoricalObject historicalObject)
        {
            gameFieldManager.SetSelectedHistoricalObject(historicalObject);
        }
        public Texture2D GetSelectedLineDarft()
        {
            return gameFieldManager.GetSelectedLineDarft();
        }
        public void SetSelectedLineDarft(Texture2D selectedLineDraft)
        {
            gameFieldManager.SetSelectedLineDarft(selectedLineDraft);
        }
        public void GameFieldManagerClear()
        {
            gameFieldManager.GameFieldManagerClear();
        }
        public TextureItem GetselectedTextureItem()
        {
            return gameFieldManager.GetselectedTextureItem();
        }
        public void SetselectedTextureItem(TextureItem textureItem)
        {
            gameFieldManager.SetselectedTextureItem(textureItem);
        }
        public WatchVideoPopup GetWatchVideoPopup()
        {
            return gameFieldManager.GetWatchVideoPopup();
        }
        public void SetWatchVideoPopup(WatchVideoPopup watchVideoPopup)
        {
            gameFieldManager.SetWatchVideoPopup(watchVideoPopup);
        }
        public LoadingItem GetLoadingItem()
        {
            return gameFieldManager.GetLoadingItem();
        }
        #endregion

        #region 游戏历史记录管理器
        public void SaveHistoricalObject(string textureInfoName, string json)
        {
            historicalManager.SaveHistoricalObject(textureInfoName, json);
        }
        /// <summary>
        /// Asynchronous. The callback receives the saved JSON text, or null when no save exists or
        /// the read fails.
        /// </summary>
        public void LoadHistoricalObject(string textureInfoName, Action<string> callBack)
        {
            historicalManager.LoadHistoricalObject(textureInfoName, callBack);
        }
        /// <summary>
        /// The callback receives one entry per name, with null for any name that has no readable
        /// save.
        /// </summary>
        public void LoadAlbumAllTextureItemHistoricalObject(string[] textureInfoNames, Action<Dictionary<string, string>> callBack)
        {
            historicalManager.LoadAlbumAllTextureItemHistoricalObject(textureInfoNames, callBack);
        }
        /// <summary>
        /// Stores a half-size PNG copy of the texture; the texture passed in is left unchanged.
        /// </summary>
        public void SaveHistoricalColoring(string textureInfoName, Texture2D texture2D)
        {
            historicalManager.SaveHistoricalColoring(textureInfoName, texture2D);
        }
        public void LoadHistoricalColoring(string textureInfoName, Action<Texture2D> callBack)
        {
            historicalManager.LoadHistoricalColoring(textureInfoName, callBack);
        }
        /// <summary>
        /// If no save folder exists yet, the callback gets an empty list.
        /// </summary>
        public void LoadAllHistorical(Action<List<HistoricalObject>> callBack)
        {
            historicalManager.LoadAllHistorical(callBack);
        }
        /// <summary>
        /// Removes both the JSON record and the coloring picture for this name, ignoring whichever
        /// one is absent.
        /// </summary>
        public void DeleteHistoricalObject(string textureInfoName)
        {
            historicalManager.DeleteHistoricalObject(textureInfoName);
        }
        #endregion

        #region 资源加载器管理器
        public void LoadServerAlbumData(string path, Action<string, string> callBack)
        {
            resourceLoaderManager.LoadServerAlbumData(path, callBack);
        }
        public void LoadServerTextureItem(string path, Album album, Action<string, string, Album> callBack)
        {
            resourceLoaderManager.LoadServerTextureItem(path, album, callBack);
        }
        public void LoadTextureInfo(string path_local, string path_Server, Action<string, string> callBack)
        {
            resourceLoaderManager.LoadTextureInfo(path_local, path_Server, callBack);
        }
        public void LoadLineDarft(string path_local, string path_Server, Action<string, Texture2D> callBack)
        {
            resourceLoaderManager.LoadLineDarft(path_local, path_Server, callBack);
        }
        #endregion

        #region 已解锁图片存储
        /// <summary>
        /// Each get builds a new list from PlayerPrefs, so edits to a returned list persist only
        /// when the list is assigned back through the setter. Example: assigning a, b stores "a",
        /// separator, "b", separator.
        /// </summary>
        public static List<string> UnlockedImages
        {
            get => GetStringList(s_unlockedImages); set => SetStringList(s_unlockedImages, value);
        }
        public static List<string> GetStringList(string key)
        {
            string storageString = GetString(key);
            // An unset key reads as an empty string, which gives an empty list.
            if (string.IsNullOrEmpty(storageString)) return new List<string>();
            // RemoveEmptyEntries drops the trailing separator and any empty items, so a stored
            // list of a, "", b reads back as a, b. An item that contains the separator splits into
            // two entries.
            return new List<string>(storageString.Split(new string[] { s_listSeparator }, StringSplitOptions.RemoveEmptyEntries));
        }
        public static void SetStringList(string key, List<string> list)
        {
            // A null list leaves the stored value untouched; it does not clear it.
            if (list == null)
                return;
            var stringBuilder = new StringBuilder();
            // Every item, including the last, is followed by the separator.
            foreach (var item in list)
                stringBuilder.Append(item).Append(s_listSeparator);
            SetString(key, stringBuilder.ToString());
        }
        public static string GetString(string key)
        {
            return PlayerPrefs.GetString(key);
        }
        public static void SetString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
        }

        /// <summary>
        /// PlayerPrefs key under which the unlocked-image list is stored.
        /// </summary>
        private static string s_unlockedImages = "unlocked_images";
        private static string s_listSeparator = "\n";
        #endregion

        #region UI管理器
        public void PushPanel(PanelType panelType)
        {
            uIManager.PushPanel(panelType);
        }
        public void PopPanel()
        {
            uIManager.PopPanel();
        }
        #endregion

        #region 音频管理器
        public void PlayBackgroundSound(string clipName)
        {
            audioManager.PlayBackgroundSound(clipName);
        }
        public void SetAudioSwitch()
        {
            audioManager.SetAudioSwitch();
        }
        public bool GetIsAudioOn()
        {
            return audioManager.GetIsAudioOn();
        }
        #endregion

        #region 广告管理器
        public void AddBannerAds()
        {
            adsManager.AddBannerAds();
        }
        public void RemoveBannerAds()
        {
            adsManager.RemoveBannerAds();
        }
        public void InitIntAds()
        {
            adsManager.InitIntAds();
        }
        public void ShowInt(int type)
        {
            adsManager.ShowInt(type);
        }
        public void InitRewardVideo()
        {
            adsManager.InitRewardVideo();
        }
        public void ShowRewardVideo()
        {
            adsManager.ShowRewardVideo();
        }
        /// <summary>
        /// True only on Android within one day of the first launch, and false everywhere else.
        /// </summary>
        public bool IsFirstDay()
        {
            return adsManager.isFirstDay;
        }
        /// <summary>
        /// Expects both the selected texture item and the watch-video popup to have been set. It
        /// reads the item first, closes the popup, then unlocks that item.
        /// </summary>
        public void UnlockItem()
        {
            TextureItem selectedTextureItem = GetselectedTextureItem();
            Instance.GetWatchVideoPopup().CloseButtonClick();
            selectedTextureItem.UnlockItem();

        }

        #endregion

    }
}
