/*
 * One picture tile in the selection panels, whose UI object exists only while the tile is shown.
 * TextureItemShow spawns the item_Texture prefab under the Main or All parent and requests the
 * line draft. It then either fetches the saved coloring record or, if the record is already held,
 * loads the coloring image and shows progress. The load callbacks fill the tile and set flags.
 * TextureItemHide clears textures, listeners and flags, then hands the object back through
 * GlobalControl.UnSpawn. A click acts only after the line draft, the record and the coloring have
 * all loaded. It then loads the picture's TextureInfo if needed, raises playGame or
 * showCompletedPanel, and drops the cached record.
 */
using LitJson;

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DigitalColoring
{
    public class TextureItem
    {
        /// <summary>
        /// Static hooks shared by every item and invoked without a null check, so they must be
        /// assigned before any click reaches PlayGame or ShowCompletedPanel.
        /// </summary>
        public static Action<TextureInfo, HistoricalObject, Texture2D> playGame;
        public static Action<TextureInfo, HistoricalObject, Texture2D> showCompletedPanel;

        #region Main_Panel
        /// <summary>
        /// Main-panel tile size, spacing and padding in UI units; within this class only main_Size
        /// is read, for sizeDelta and the rect bounds.
        /// </summary>
        public const int main_Size = 400;
        public const int main_Spacing = 30;
        public const int main_Padding = 20;
        public static readonly Vector2 main_anchors = new Vector2(0f, 0.5f);
        public readonly Transform main_Parent;
        public readonly float main_rectXMin;
        public readonly float main_rectXMax;
        public readonly float main_rectYMin;
        public readonly float main_rectYMax;

        /// <summary>
        /// Tracks which panel currently shows this item; together with textureItemGameObject it
        /// makes Show and Hide repeat-safe for each panel.
        /// </summary>
        private bool main_IsTextureItemShow = false;

        #endregion

        #region All_Panel
        public const int all_Size = 500;
        public const int all_Spacing = 20;
        public const int all_Padding = 30;
        public static readonly Vector2 all_anchors = new Vector2(0f, 1f);

        public readonly Transform all_Parent;
        public readonly float all_rectXMin;
        public readonly float all_rectXMax;
        public readonly float all_rectYMin;
        public readonly float all_rectYMax;

        private bool all_IsTextureItemShow = false;
        #endregion

        public readonly string albumName;
        public readonly string textureInfoName;
        public readonly string textureInfoFolderName;
        public readonly bool isLock;
        public readonly bool isNew;
        public readonly bool isShowNewImg;
        /// <summary>
        /// isShowNewImg is decided once, at construction. A new picture gets a first-seen timestamp
        /// in PlayerPrefs the first time it is constructed, and it keeps the New badge while fewer
        /// than three whole days have passed since then.
        /// </summary>
        public TextureItem(string albumName, string textureInfoFolderName, string textureInfoName, bool islock, bool isNew, Transform main_Parent, Transform all_Parent)
        {
            this.albumName = albumName;
            this.textureInfoFolderName = textureInfoFolderName;
            this.textureInfoName = textureInfoName;
            this.isLock = islock;
            this.isNew = isNew;
            if (isNew)
            {
                // The key combines album, folder and picture name, so the same picture name in
                // different folders is tracked separately.
                string dateNewImg="Date" + albumName+"_"+ textureInfoFolderName + "_" + textureInfoName;
                if (!PlayerPrefs.HasKey(dateNewImg))
                {
                    isShowNewImg = true;
                    PlayerPrefs.SetString(dateNewImg, DateTime.Now.ToString());
                }
                else
                {
                    DateTime dateSave=Convert.ToDateTime(PlayerPrefs.GetString(dateNewImg));
                    // TimeSpan.Days counts whole days only: 2 days 23 hours gives 2 and still
                    // shows the badge, while 3 days gives 3 and hides it.
                    if ((DateTime.Now - dateSave).Days <= 2)//用时间跨度来对比有上线时长的差别
                    {
                        isShowNewImg = true;
                    }
                    else
                    {
                        isShowNewImg = false;
                    }
                }
            }
            else {
                isShowNewImg = false;
            }
            this.main_Parent = main_Parent;
            // Bounds of a tile centred on its pivot: 400 / 2f gives -200 to 200 on each axis; All
            // tiles give -250 to 250.
            this.main_rectXMin = -main_Size / 2f;
            this.main_rectXMax = main_Size / 2f;
            this.main_rectYMin = -main_Size / 2f;
            this.main_rectYMax = main_Size / 2f;

            this.all_Parent = all_Parent;
            this.all_rectXMin = -all_Size / 2f;
            this.all_rectXMax = all_Size / 2f;
            this.all_rectYMin = -all_Size / 2f;
            this.all_rectYMax = all_Size / 2f;
        }

        #region TextureItem_GameObject
        /// <summary>
        /// The tile object while shown, null while hidden; every callback checks it, so results
        /// that arrive for a hidden item are dropped.
        /// </summary>
        private GameObject textureItemGameObject;

        public Vector2 Main_AnchoredPosition { get; private set; }
        public Vector3 Main_LocalPosition { get; private set; }

        public Vector2 All_AnchoredPosition { get; private set; }
        public Vector3 All_LocalPosition { get; private set; }

        #endregion

        /// <summary>
        /// Stores where the tile sits in each panel and hides it from Main; it is created again
        /// only by a later TextureItemShow that uses these positions.
        /// </summary>
        public void SetTextureItemPosition(Vector2 main_AnchoredPosition, Vector3 main_LocalPosition, Vector2 all_AnchoredPosition, Vector3 all_LocalPosition)
        {
            Main_AnchoredPosition = main_AnchoredPosition;
            Main_LocalPosition = main_LocalPosition;

            All_AnchoredPosition = all_AnchoredPosition;
            All_LocalPosition = all_LocalPosition;

            TextureItemHide(SelectionPanelEnum.Main);
        }

        public void TextureItemShow(SelectionPanelEnum panelEnum)
        {
            // A tile exists in at most one panel at a time. Showing again for the same panel, or
            // for any panel while an object is held, does nothing.
            if (panelEnum == SelectionPanelEnum.Main && main_IsTextureItemShow) { return; }
            if (panelEnum == SelectionPanelEnum.All && all_IsTextureItemShow) { return; }
            if (textureItemGameObject != null) { return; }


            switch (panelEnum)
            {
                case SelectionPanelEnum.Main:
                    main_IsTextureItemShow = true;
                    // Size, anchors and anchoredPosition are set on every show because the same
                    // prefab serves both panel layouts.
                    textureItemGameObject = GlobalControl.Instance.Spawn("SelectionPrefabs/item_Texture", main_Parent);
                    (textureItemGameObject.transform as RectTransform).sizeDelta = new Vector2(main_Size, main_Size);
                    (textureItemGameObject.transform as RectTransform).anchorMin = main_anchors;
                    (textureItemGameObject.transform as RectTransform).anchorMax = main_anchors;
                    (textureItemGameObject.transform as RectTransform).anchoredPosition = Main_AnchoredPosition;

                    break;
                case SelectionPanelEnum.All:
                    all_IsTextureItemShow = true;
                    textureItemGameObject = GlobalControl.Instance.Spawn("SelectionPrefabs/item_Texture", all_Parent);
                    (textureItemGameObject.transform as RectTransform).sizeDelta = new Vector2(all_Size, all_Size);
                    (textureItemGameObject.transform as RectTransform).anchorMin = all_anchors;
                    (textureItemGameObject.transform as RectTransform).anchorMax = all_anchors;
                    (textureItemGameObject.transform as RectTransform).anchoredPosition = All_AnchoredPosition;

                    break;
                default:
                    break;
            }

            textureItemGameObject.GetComponent<Button>().onClick.AddListener(TextureItemClick);

            //设置线稿图
            string lineDarftLocalPath = string.Format("Album/{0}/LineDraft/{1}", textureInfoFolderName, textureInfoName);
            string lineDarftRemotePath = string.Format("https://coloring-assets.example/TextureInfoFolder_v2/{0}/LineDraft/{1}.png", textureInfoFolderName, textureInfoName);
            // The callback applies the line draft only once per show, guarded by
            // isLineDarftLoaded.
            GlobalControl.Instance.LoadLineDarft(lineDarftLocalPath, lineDarftRemotePath, LoadLineDarftCallBack);

            // The lock icon shows only for a locked picture that is not yet in UnlockedImages and
            // only when GlobalControl.IsFirstDay is false; the same condition gates PlayGame.
            if (isLock&&!GlobalControl.UnlockedImages.Contains(textureInfoName)&&!GlobalControl.Instance.IsFirstDay()) {//判断这个是不是被解锁过 
                textureItemGameObject.transform.Find("LockButton").gameObject.SetActive(true);
            }

            // A record kept from an earlier show is reused, so only the coloring image is
            // reloaded. Otherwise the record is fetched first and LoadHistoricalObjectCallBack
            // continues the chain.
            if (historicalObject != null)
            {
                //此时拿到了Json数据，即HistoricalObject

                //设置历史着色图（如果有历史着色图）
                GlobalControl.Instance.LoadHistoricalColoring(textureInfoName, LoadHistoricalColoringCallBack);

                //设置着色进度
                ShowColoringProgress();


                // Any saved coloring unlocks the picture. UnlockItem also calls PlayGame, which
                // returns early unless the line draft and the coloring have already loaded.
                if(historicalObject.List_HistoricalColoring.Count > 0 && !GlobalControl.Instance.IsFirstDay()) {
                    UnlockItem();
                }
            }
            else
            {
                GlobalControl.Instance.LoadHistoricalObject(textureInfoName, LoadHistoricalObjectCallBack);
            }

        }


        public void TextureItemHide(SelectionPanelEnum panelEnum)
        {
            if (panelEnum == SelectionPanelEnum.Main && !main_IsTextureItemShow) { return; }
            if (panelEnum == SelectionPanelEnum.All && !all_IsTextureItemShow) { return; }
            if (textureItemGameObject == null) { return; }

            // The flags are reset so the next show accepts fresh callback results.
            isLineDarftLoaded = false;
            isHistoricalColoringLoaded = false;

            textureItemGameObject.transform.Find("rawImg_LineDraft").GetComponent<RawImage>().texture = null;
            // Each show loads a new colouring texture, so the one shown is destroyed here.
            UnityEngine.Object.Destroy(textureItemGameObject.transform.Find("rawImg_HistoricalColoring").GetComponent<RawImage>().texture);
            textureItemGameObject.transform.Find("rawImg_HistoricalColoring").GetComponent<RawImage>().texture = null;
            
                // Cleared on every hide; TextureItemShow re-enables it only when the lock
                // condition holds.
                textureItemGameObject.transform.Find("LockButton").gameObject.SetActive(false);
           

            textureItemGameObject.GetComponent<Button>().onClick.RemoveAllListeners();

            // After UnSpawn the reference is dropped, which is what makes pending callbacks ignore
            // their results.
            GlobalControl.Instance.UnSpawn(textureItemGameObject);
            textureItemGameObject = null;

            if (panelEnum == SelectionPanelEnum.Main)
            {
                main_IsTextureItemShow = false;
            }
            else if (panelEnum == SelectionPanelEnum.All)
            {
                all_IsTextureItemShow = false;
            }
        }




        private void LoadLineDarftCallBack(string error, Texture2D texture2D)
        {
            if (!string.IsNullOrEmpty(error))
            {
                Debug.LogError(error);
                return;
            }

            if (textureItemGameObject == null) { return; }

            // A second result in the same show is ignored, so the first texture stays.
            if (isLineDarftLoaded) return;

            textureItemGameObject.transform.Find("rawImg_LineDraft").GetComponent<RawImage>().texture = texture2D;
            isLineDarftLoaded = true;
        }




        #region HistoricalObject_Json

        /// <summary>
        /// The saved coloring record for this picture. It is null until loaded, and is nulled again
        /// after a game or the completed panel opens, or when ClearHistoricalObject runs, so the
        /// next show reloads it.
        /// </summary>
        private HistoricalObject historicalObject;

        /// <summary>
        /// Click gates: TextureItemClick and PlayGame need the line draft, the record and the
        /// coloring (or its confirmed absence) all loaded.
        /// </summary>
        private bool isLineDarftLoaded = false;
        private bool isHistoricalColoringLoaded = false;
        private bool isCompleted = false;

        private void LoadHistoricalObjectCallBack(string json)
        {
            // Like the other callbacks: an item hidden while the record loaded reloads it when shown again.
            if (textureItemGameObject == null) { return; }

            // With no record, a blank one is made and the coloring counts as loaded, since there
            // is nothing to fetch; the tile becomes clickable once the line draft arrives.
            if (string.IsNullOrEmpty(json))//没有Json文件（本地没有，云端也没有）--创建新文件
            {
                historicalObject = new HistoricalObject(albumName, textureInfoName, textureInfoFolderName);

                isHistoricalColoringLoaded = true;
                isCompleted = false;
                ShowColoringProgress();
                return;
            }

            historicalObject = GlobalControl.Instance.ParseHistoricalObject(json);

            if(historicalObject.List_HistoricalColoring.Count>0&& !GlobalControl.Instance.IsFirstDay()) {
                UnlockItem();
            }

            // Completion is an exact string match: "100%" counts, while "99.9%" or "100.0%" do
            // not.
            isCompleted = historicalObject.ColoringProgress.Equals("100%");
            ShowColoringProgress();

            // Coloring is requested for every parsed record, complete or not; clicks stay ignored
            // until LoadHistoricalColoringCallBack sets isHistoricalColoringLoaded.
            GlobalControl.Instance.LoadHistoricalColoring(textureInfoName, LoadHistoricalColoringCallBack); //加载开始游戏即是不是100%都会加载历史着色

        }


        private void LoadHistoricalColoringCallBack(Texture2D texture2D)
        {
            if (textureItemGameObject == null) { return; }

            if (isHistoricalColoringLoaded) return;

            textureItemGameObject.transform.Find("rawImg_HistoricalColoring").GetComponent<RawImage>().texture = texture2D;
            isHistoricalColoringLoaded = true;
        }


        private void ShowColoringProgress()
        {
            textureItemGameObject.transform.Find("img_ColoringProgressBg").gameObject.SetActive(!string.IsNullOrEmpty(historicalObject.ColoringProgress));
            textureItemGameObject.transform.Find("img_ColoringProgressBg/text_ColoringProgress").GetComponent<Text>().text = historicalObject.ColoringProgress;
            // The percent sign is stripped and the number scaled: "45%" gives 45 * 0.01 = 0.45
            // fill. An empty string gives no badge and zero fill.
            textureItemGameObject.transform.Find("img_ColoringProgressBg/img_ColoringProgress").GetComponent<Image>().fillAmount = string.IsNullOrEmpty(historicalObject.ColoringProgress) ? 0 : float.Parse(historicalObject.ColoringProgress.Replace("%", string.Empty)) * 0.01f;
            textureItemGameObject.transform.Find("img_ColoringProgressBg/img_Completed").gameObject.SetActive(isCompleted);
            // The New badge gives way to the completed mark, so a finished picture never shows it.
            textureItemGameObject.transform.Find("img_NewIcon").gameObject.SetActive(!isCompleted && isShowNewImg);
        }

        /// <summary>
        /// 游戏内离开时释放HistoricalObject，以便下次加载最新数据
        /// </summary>
        public void ClearHistoricalObject()
        {
            // Clearing the record and the coloring flag makes the next TextureItemShow fetch both
            // again, and clicks wait until they arrive.
            historicalObject = null;
            if (textureItemGameObject != null)
            {
                textureItemGameObject.transform.Find("rawImg_HistoricalColoring").GetComponent<RawImage>().texture = null;
            }
            if (textureInfo != null)
            {
                textureInfo.ClearHistoricalColored();
            }
            isHistoricalColoringLoaded = false;
            isCompleted = false;
        }
        #endregion

        #region TextureInfo_TileMap

        private TextureInfo textureInfo;

        private void TextureItemClick()
        {
            // Clicks that come before all three loads finish are ignored without feedback.
            if (!isLineDarftLoaded || historicalObject == null || !isHistoricalColoringLoaded) { return; }

            //已完成
            if (isCompleted)
            {
                    ShowCompletedPanel();
                return;
            }
            PlayGame();
        }

        private void ShowCompletedPanel()
        {
            // A TextureInfo parsed on an earlier click is reused; otherwise it is loaded and
            // ShowCompletedPanelCallBack finishes the job.
            if (textureInfo != null)
            {
                showCompletedPanel(textureInfo, historicalObject, textureItemGameObject.transform.Find("rawImg_LineDraft").GetComponent<RawImage>().texture as Texture2D);
                // The record is dropped once handed on, so the next show reloads it and a further
                // click fails the null check in TextureItemClick.
                historicalObject = null;
                return;
            }

            string textureInfoLocalPath = string.Format("Album/{0}/Json/{1}", textureInfoFolderName, textureInfoName);
            string textureInfoRemotePath = string.Format("https://coloring-assets.example/TextureInfoFolder_v2/{0}/Json/{1}.json", textureInfoFolderName, textureInfoName);
            GlobalControl.Instance.LoadTextureInfo(textureInfoLocalPath, textureInfoRemotePath, ShowCompletedPanelCallBack);
        }

        private void ShowCompletedPanelCallBack(string error, string textureinfoJson)
        {
            if (!string.IsNullOrEmpty(error))
            {
                Debug.LogError(error);
                return;
            }
            if (textureItemGameObject == null) { return; }

            textureInfo = GlobalControl.Instance.ParseTextureInfo(textureinfoJson);
            showCompletedPanel(textureInfo, historicalObject, textureItemGameObject.transform.Find("rawImg_LineDraft").GetComponent<RawImage>().texture as Texture2D);
            historicalObject = null;
        }




        private void PlayGame()
        {
            
            if (!isLineDarftLoaded || historicalObject == null || !isHistoricalColoringLoaded) { return; }
            // Locked path: instead of starting the game, the reward video is prepared and this
            // item is registered with GlobalControl as the selected one. The line draft is then
            // loaded again for the popup image and the watch-video popup is played.
            if (isLock && !GlobalControl.UnlockedImages.Contains(textureInfoName) && !GlobalControl.Instance.IsFirstDay())//判断是不是付费且 未加载 且不是第一天
            {
                GlobalControl.Instance.InitRewardVideo();//加载广告
                GlobalControl.Instance.SetselectedTextureItem(this);//接入缓存  ->  重设缓存
                string lineDarftLocalPath = string.Format("Album/{0}/LineDraft/{1}", textureInfoFolderName, textureInfoName);
                string lineDarftRemotePath = string.Format("https://coloring-assets.example/TextureInfoFolder_v2/{0}/LineDraft/{1}.png", textureInfoFolderName, textureInfoName);
                GlobalControl.Instance.LoadLineDarft(lineDarftLocalPath, lineDarftRemotePath, showADWindowCallBack);
               
                // isShowing is set directly after the show animation starts; CloseButtonClick in
                // WatchVideoPopup reverses both.
                GlobalControl.Instance.GetWatchVideoPopup().animator.Play("WatchVedioPopup_show");
                GlobalControl.Instance.GetWatchVideoPopup().isShowing=true;
                Debug.Log("锁住了");
                return;
            }

            // The loading indicator stays up until the game opens; PalyGameCallBack hides it on
            // both failure paths.
            GlobalControl.Instance.GetLoadingItem().ShowLoading();

            if (textureInfo != null)
            {
                playGame(textureInfo, historicalObject, textureItemGameObject.transform.Find("rawImg_LineDraft").GetComponent<RawImage>().texture as Texture2D);
                historicalObject = null;
                return;
            }

            string textureInfoLocalPath = string.Format("Album/{0}/Json/{1}", textureInfoFolderName, textureInfoName);
            string textureInfoRemotePath = string.Format("https://coloring-assets.example/TextureInfoFolder_v2/{0}/Json/{1}.json", textureInfoFolderName, textureInfoName);
            GlobalControl.Instance.LoadTextureInfo(textureInfoLocalPath, textureInfoRemotePath, PalyGameCallBack);
        }

        /// <summary>
        /// Puts the line draft into the popup's RawImage; the result is dropped if the tile was
        /// hidden in the meantime.
        /// </summary>
        private void showADWindowCallBack(string error, Texture2D texture2D) {
            if (!string.IsNullOrEmpty(error))
            {
                Debug.LogError(error);
                return;
            }
            if (textureItemGameObject == null) return;
           
            GlobalControl.Instance.GetWatchVideoPopup().image.texture = texture2D;
        }

        //解锁
        public void UnlockItem(){

            // The list is read, appended to and assigned back, so the UnlockedImages setter runs
            // with the updated list; the name is appended even if it is already present.
            List<string> imagesCache = GlobalControl.UnlockedImages;
            imagesCache.Add(textureInfoName);
            GlobalControl.UnlockedImages = imagesCache;
            textureItemGameObject.transform.Find("LockButton").gameObject.SetActive(false);
            // Continues into PlayGame, which opens the game once the loads have finished and the
            // lock check passes.
            PlayGame();
        }

        private void PalyGameCallBack(string error, string textureinfoJson)
        {
            // Either way out without a game hides the loading shown in PlayGame.
            if (!string.IsNullOrEmpty(error))
            {
                Debug.LogError(error);
                GlobalControl.Instance.GetLoadingItem().HideLoading();
                return;
            }
            if (textureItemGameObject == null) { GlobalControl.Instance.GetLoadingItem().HideLoading(); return; }

            // The parsed TextureInfo is cached for later clicks; ClearHistoricalObject keeps it.
            textureInfo = GlobalControl.Instance.ParseTextureInfo(textureinfoJson);
            playGame(textureInfo, historicalObject, textureItemGameObject.transform.Find("rawImg_LineDraft").GetComponent<RawImage>().texture as Texture2D);
            historicalObject = null;
        }
        #endregion

    }//class
}//namespace
