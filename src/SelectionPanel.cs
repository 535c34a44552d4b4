/*
 * Runs the album selection screen. It builds album and history scroll views from bundled and
 * server configuration, and shows or hides each album or history item by whether it lies inside
 * its scroll viewport. It passes a chosen picture to the game or completed screen. Start loads
 * button sprites before album data because the album views read their sprites from
 * dict_BtnImagesAsset. The lifecycle overrides switch isUpdateAlbumShow and a repeating
 * asset-unload coroutine on and off. Three view flags record which of the main, history and
 * all-albums views is active, so the visibility checks skip hidden views.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DigitalColoring
{
        public class SelectionPanel : BasePanel
        {
                private Transform panel_Main;
                private VHScrollRect panel_Main_Scroll_AlbumParent;
                /// <summary>
                /// Gates AlbumParentScrollDragEvent for the Main view; false while the history view
                /// or the all-albums panel is shown.
                /// </summary>
                private bool isPanelMainShow = false;

                private ScrollRect panel_Main_Scroll_HistoricalAlbum;
                private bool isHistoricalAlbumShow = false;
                private Transform panel_Main_SelectedHistoricalPanel;
                /// <summary>
                /// These three hold the history entry last clicked, from HistoricalTextureItemClick
                /// until a Delete, Continue, Share or Cancel button uses them; RecyclingResources
                /// clears them.
                /// </summary>
                private TextureInfo selectedHistoricalTextureItem_TextureInfo = null;
                private HistoricalObject selectedHistoricalTextureItem_HistoricalObject = null;
                private Texture2D selectedHistoricalTextureItem_LineDarft = null;

                private Transform panel_All;
                private VHScrollRect panel_All_Scroll_AlbumParent;
                private bool isPanelAllShow = false;

                private ScrollRect panel_All_Btn_Scroll;
                /// <summary>
                /// The slide button currently drawn with its on sprite and its album name, so the
                /// next click can put that button back to its off sprite.
                /// </summary>
                private GameObject lastClickBtn_SlideToAlbumGameObject = null;
                private string lastClickBtn_AlbumName = null;

                /// <summary>
                /// Comes from globalControl.GetAlbumDict and is filled by ParseAlbumData;
                /// GoPanelAll and the history handlers look albums up in it by album name.
                /// </summary>
                private Dictionary<string, Album> dict_Album;
                /// <summary>
                /// Replaced with a new list by every LoadHistoricalAlbum call and set to null by
                /// RecyclingResources.
                /// </summary>
                private List<HistoricalTextureItem> list_HistoricalTextureItem;
                /// <summary>
                /// Keyed by btnName; both fixed button names such as btn_Audio and album names are
                /// looked up here, so each album needs an asset with a matching btnName.
                /// </summary>
                private Dictionary<string, BtnImagesAsset> dict_BtnImagesAsset;

                /// <summary>
                /// Handle of the running unload loop, or null when none is running.
                /// </summary>
                private Coroutine UnloadUnusedAssetsCoroutine = null;

                /// <summary>
                /// Master switch for both visibility checks; false while the panel is paused or
                /// exited, or while the selected-history popup is open.
                /// </summary>
                private bool isUpdateAlbumShow = false;

                public override void Awake()
                {
                        base.Awake();
                        panel_Main = transform.Find("panel_Main");
                        panel_Main_Scroll_AlbumParent = panel_Main.Find("scroll_AlbumParent").GetComponent<VHScrollRect>();
                        panel_Main_Scroll_AlbumParent.SetAsParent(SelectionPanelEnum.Main, false);
                        // Both parent scrolls report drags to the same handler, which receives the
                        // panel enum to know which view moved.
                        panel_Main_Scroll_AlbumParent.InjectScroll_ParentDragEvent(AlbumParentScrollDragEvent);
                        panel_Main_Scroll_HistoricalAlbum = panel_Main.transform.Find("scroll_HistoricalAlbum").GetComponent<ScrollRect>();
                        panel_Main.transform.Find("btn_Container/btn_Album").GetComponent<Button>().onClick.AddListener(HideHistoricalAlbum);
                        panel_Main.transform.Find("btn_Container/btn_HistoricalAlbum").GetComponent<Button>().onClick.AddListener(ShowHistoricalAlbum);
                        panel_Main_SelectedHistoricalPanel = panel_Main.Find("panel_SelectedHistorical");
                        panel_Main_SelectedHistoricalPanel.Find("btn_Delete").GetComponent<Button>().onClick.AddListener(HistoricalObject_Delete);
                        panel_Main_SelectedHistoricalPanel.Find("btn_Continue").GetComponent<Button>().onClick.AddListener(HistoricalObject_Continue);
                        panel_Main_SelectedHistoricalPanel.Find("btn_Share").GetComponent<Button>().onClick.AddListener(HistoricalObject_Share);
                        panel_Main_SelectedHistoricalPanel.Find("btn_Cancel").GetComponent<Button>().onClick.AddListener(HistoricalObject_Cancel);

                        panel_All = transform.Find("panel_All");
                        panel_All.transform.Find("btn_GoBack").GetComponent<Button>().onClick.AddListener(GoPanelMain);
                        panel_All_Btn_Scroll = panel_All.transform.Find("btn_Scroll").GetComponent<ScrollRect>();
                        panel_All_Scroll_AlbumParent = panel_All.Find("scroll_AlbumParent").GetComponent<VHScrollRect>();
                        panel_All_Scroll_AlbumParent.SetAsParent(SelectionPanelEnum.All, true);
                        panel_All_Scroll_AlbumParent.InjectScroll_ParentDragEvent(AlbumParentScrollDragEvent);
                        // Links the album-button strip to the all-albums parent scroll.
                        panel_All_Scroll_AlbumParent.SetBtn_Scroll(panel_All_Btn_Scroll);

                        transform.Find("btn_Audio").GetComponent<Button>().onClick.AddListener(AudioBtnClick);

                        // These delegates are static, so every TextureItem and
                        // HistoricalTextureItem calls back into whichever SelectionPanel ran Awake
                        // last.
                        TextureItem.playGame = PlayGame;
                        TextureItem.showCompletedPanel = ShowCompletedPanel;
                        HistoricalTextureItem.historicalTextureItemClick = HistoricalTextureItemClick;
                }

                public override void Start()
                {
                        base.Start();
                        LoadBtnImagesAsset();
                        transform.Find("btn_Audio").GetComponent<Image>().sprite = globalControl.GetIsAudioOn() ? dict_BtnImagesAsset["btn_Audio"].sprite_on : dict_BtnImagesAsset["btn_Audio"].sprite_off;
                        LoadAlbumData();
                }

                public override void Update()
                {
                        base.Update();
                }

                public void LateUpdate()
                {
                        // History visibility is recomputed every frame after Update, instead of on
                        // a drag event as the album parents are.
                        HistoricalScrollDragEvent();
                }

                public override void OnEnter()
                {
                        base.OnEnter();
                        StartUnloadUnusedAssets();
                        // Entering resets the panel to the main album view with history and the
                        // all-albums panel marked hidden, then rebuilds the history list.
                        isUpdateAlbumShow = true;

                        isPanelMainShow = true;
                        isHistoricalAlbumShow = false;
                        isPanelAllShow = false;
                        LoadHistoricalAlbum();

                        globalControl.PlayBackgroundSound("AudioClip/audioClip_Background");
                        globalControl.InitRewardVideo();
                }

                public override void OnPause()
                {
                        base.OnPause();
                        // Pausing stops the periodic unload and freezes visibility updates until
                        // OnResume.
                        StopUnloadUnusedAssets();
                        isUpdateAlbumShow = false;
                }

                public override void OnResume()
                {
                        base.OnResume();
                        StartUnloadUnusedAssets();
                        isUpdateAlbumShow = true;
                        // History is reloaded on resume so the grid matches the saved entries at
                        // the time of return.
                        LoadHistoricalAlbum();
                }

                public override void OnExit()
                {
                        base.OnExit();
                        StopUnloadUnusedAssets();
                        isUpdateAlbumShow = false;
                }

                public override void RecyclingResources()
                {
                        // Hides every album in both views and every history item, drops the
                        // selected entry and the popup textures, then asks Unity to unload assets
                        // no longer referenced.
                        base.RecyclingResources();
                        foreach (Album album in dict_Album.Values)
                        {
                                album.AlbumHide(SelectionPanelEnum.Main);
                                album.AlbumHide(SelectionPanelEnum.All);
                        }
                        foreach (HistoricalTextureItem historicalTextureItem in list_HistoricalTextureItem)
                        {
                                historicalTextureItem.TextureItemHide();
                        }
                        // The list stays null until LoadHistoricalAlbum runs again from OnEnter or
                        // OnResume.
                        list_HistoricalTextureItem = null;
                        selectedHistoricalTextureItem_TextureInfo = null;
                        selectedHistoricalTextureItem_HistoricalObject = null;
                        selectedHistoricalTextureItem_LineDarft = null;
                        panel_Main_SelectedHistoricalPanel.Find("Picture/rawImg_LineDarft").GetComponent<RawImage>().texture = null;
                        panel_Main_SelectedHistoricalPanel.Find("Picture/rwaImg_Coloring").GetComponent<RawImage>().texture = null;
                        Resources.UnloadUnusedAssets();
                }

                public override void GoBack()
                {
                        // Back handling runs in order: first close an open watch-video popup, then
                        // ignore the key while this panel is invisible, not interactive or behind
                        // the loading overlay, and otherwise quit.
                        base.GoBack();

                        if (GlobalControl.Instance.GetWatchVideoPopup().isShowing)
                        {
                                GlobalControl.Instance.GetWatchVideoPopup().CloseButtonClick();
                                return;
                        }

                        if (canvasGroup.alpha == 0 || !canvasGroup.blocksRaycasts || globalControl.GetLoadingItem().gameObject.activeSelf)
                        {
                                return;
                        }

                        if (Application.platform == RuntimePlatform.Android)
                        {
                                // On Android, calls a QuitGame method on the current activity
                                // through UnityPlayer; any exception from that call falls back to
                                // Application.Quit.
                                try
                                {
                                        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                                        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                                        jo.Call("QuitGame");
                                }
                                catch (Exception)
                                {
                                        Application.Quit();
                                }
                        }
                        else
                        {
                                Application.Quit();
                        }
                }

                private void LoadBtnImagesAsset()
                {
                        // LoadAll returns every BtnImagesAsset in the folder; Dictionary.Add
                        // throws if two share a btnName.
                        dict_BtnImagesAsset = new Dictionary<string, BtnImagesAsset>();
                        BtnImagesAsset[] btnImagesAssets = Resources.LoadAll<BtnImagesAsset>("SelectionPrefabs/BtnImagesAsset");
                        foreach (var item in btnImagesAssets)
                        {
                                dict_BtnImagesAsset.Add(item.btnName, item);
                        }
                }

                private void LoadAlbumData()
                {
                        // Bundled data comes first: album config into the shared dictionary, then
                        // scroll views for those albums, then each album's bundled images list.
                        // Albums without a bundled images asset are skipped. Server data is
                        // requested last and arrives later.
                        dict_Album = globalControl.GetAlbumDict();
                        TextAsset albumConfigData = Resources.Load<TextAsset>("Album/album_config");
                        globalControl.ParseAlbumData(albumConfigData.text, dict_Album);
                        InjectAlbumScroll();

                        foreach (Album album in dict_Album.Values)
                        {
                                TextAsset imagesData = Resources.Load<TextAsset>($"Album/{album.albumFolderName}/images");
                                if (imagesData == null)
                                {
                                        continue;
                                }
                                globalControl.ParseImagesData(imagesData.text, album);
                        }

                        globalControl.LoadServerAlbumData("https://content-store.example/album_config.json", LoadServerAlbumDataCallBack);
                }

                private void LoadServerAlbumDataCallBack(string error, string albumData)
                {
                        // On a server error the bundled album data stays in use and only the error
                        // is logged.
                        if (!string.IsNullOrEmpty(error))
                        {
                                Debug.LogError(error);
                                return;
                        }

                        // Server config is parsed into the same dictionary. Each album, bundled
                        // ones included, then requests its images list, and InjectAlbumScroll runs
                        // again so albums added by the server get views while existing ones are
                        // skipped.
                        globalControl.ParseAlbumData(albumData, dict_Album);
                        foreach (var item in dict_Album.Values)
                        {
                                globalControl.LoadServerTextureItem($"https://content-store.example/TextureInfoFolder_v2/{item.albumFolderName}/images.json", item, LoadServerTextureItemCallBack);
                        }
                        InjectAlbumScroll();
                }

                private void LoadServerTextureItemCallBack(string error, string imagesData, Album album)
                {
                        // Each images response is parsed into the album it was requested for; on
                        // error that album keeps whatever it already had.
                        if (!string.IsNullOrEmpty(error))
                        {
                                Debug.LogError(error);
                                return;
                        }
                        globalControl.ParseImagesData(imagesData, album);
                }

                public void AlbumParentScrollDragEvent(SelectionPanelEnum panelEnum)
                {
                        // Does nothing while updates are frozen or while the view named by
                        // panelEnum is not shown.
                        if (!isUpdateAlbumShow)
                        {
                                return;
                        }
                        if (panelEnum == SelectionPanelEnum.Main && !isPanelMainShow)
                        {
                                return;
                        }
                        else if (panelEnum == SelectionPanelEnum.All && !isPanelAllShow)
                        {
                                return;
                        }

                        // For each album, converts the album rect's position into viewport-local
                        // coordinates, then tests two midpoints along the scroll axis: one between
                        // that point and the rect's near edge, one between it and the far edge. If
                        // either lies inside the viewport rect the album is shown, otherwise
                        // hidden.
                        foreach (Album album in dict_Album.Values)
                        {

                                RectTransform childRect = new RectTransform();
                                RectTransform viewportRect = new RectTransform();
                                bool isHorizontal = false;
                                switch (panelEnum)
                                {
                                        case SelectionPanelEnum.Main:
                                                // In the Main view the tested rect is the parent of
                                                // the child scroll, the spawned album object; in the
                                                // All view it is the child scroll itself.
                                                childRect = album.Main_Scroll_AlbumChildren.transform.parent as RectTransform;
                                                viewportRect = panel_Main_Scroll_AlbumParent.viewport;
                                                isHorizontal = panel_Main_Scroll_AlbumParent.horizontal;
                                                break;
                                        case SelectionPanelEnum.All:
                                                childRect = album.All_Scroll_AlbumChildren.transform as RectTransform;
                                                viewportRect = panel_All_Scroll_AlbumParent.viewport;
                                                isHorizontal = panel_All_Scroll_AlbumParent.horizontal;
                                                break;
                                        default:
                                                break;
                                }

                                Vector2 screenPosInLocal;
                                // A null camera makes the method treat childRect.position directly
                                // as a screen point.
                                RectTransformUtility.ScreenPointToLocalPointInRectangle(viewportRect, childRect.position, null, out screenPosInLocal);
                                if (isHorizontal)
                                {
                                        // Example: local x 900, rect xMin -400 and xMax 400 give
                                        // midpoints 250 and 650; a viewport spanning x -540 to 540
                                        // contains 250, so the album is shown. y is fixed at 0, so
                                        // the viewport rect must also cover local y 0.
                                        if (viewportRect.rect.Contains(new Vector2((screenPosInLocal.x + childRect.rect.xMin) / 2, 0)) || viewportRect.rect.Contains(new Vector2((screenPosInLocal.x + childRect.rect.xMax) / 2, 0)))
                                        {
                                                album.AlbumShow(panelEnum);
                                        }
                                        else
                                        {
                                                album.AlbumHide(panelEnum);
                                        }
                                }
                                else
                                {
                                        // Same test on the vertical axis, with x fixed at 0.
                                        if (viewportRect.rect.Contains(new Vector2(0, (screenPosInLocal.y + childRect.rect.yMin) / 2)) || viewportRect.rect.Contains(new Vector2(0, (screenPosInLocal.y + childRect.rect.yMax) / 2)))
                                        {
                                                album.AlbumShow(panelEnum);
                                        }
                                        else
                                        {
                                                album.AlbumHide(panelEnum);
                                        }
                                }
                        }

                }

                private void InjectAlbumScroll()
                {
                        // Views are built only for albums that lack them, so this can run again
                        // after server data without duplicating anything. Per album it spawns an
                        // album object in the main content, with a name image and a button into
                        // the all-albums panel. It then spawns a child scroll in the all-albums
                        // content and a slide button in the button strip.
                        foreach (var album in dict_Album.Values)
                        {
                                //scroll_Children
                                if (album.Main_Scroll_AlbumChildren != null)
                                {
                                        // An album that already has a main child scroll is left
                                        // untouched, including its all-albums parts.
                                        continue;
                                }
                                GameObject mainScroll_ChildrenObj = globalControl.Spawn("SelectionPrefabs/item_AlbumObject", panel_Main_Scroll_AlbumParent.content);
                                // Throws KeyNotFoundException if no BtnImagesAsset has this
                                // album's name.
                                mainScroll_ChildrenObj.transform.Find("img_AlbumName").GetComponent<Image>().sprite = dict_BtnImagesAsset[album.albumName].sprite_on;
                                mainScroll_ChildrenObj.transform.Find("btn_GotoPanelAll").GetComponent<Button>().onClick.AddListener(() =>
                                {
                                        GoPanelAll(album.albumName);
                                });
                                album.SetPanel_Main_Scroll_AlbumChildren(mainScroll_ChildrenObj.transform.Find("scroll_Children").GetComponent<VHScrollRect>());
                                album.Main_Scroll_AlbumChildren.SetAsChildren(SelectionPanelEnum.Main, panel_Main_Scroll_AlbumParent);
                                album.Main_Scroll_AlbumChildren.InjectScroll_ChildrenDragEvent(album.AlbumChildrenScrollDragEvent);

                                //scroll_Children
                                if (album.All_Scroll_AlbumChildren != null)
                                {
                                        // Reached only for an album whose main view was just
                                        // built; an existing all-albums scroll then skips that
                                        // scroll and the slide button.
                                        continue;
                                }
                                GameObject scroll_ChildrenObj = globalControl.Spawn("SelectionPrefabs/scroll_Children", panel_All_Scroll_AlbumParent.content);
                                album.SetPanel_All_Scroll_AlbumChildren(scroll_ChildrenObj.GetComponent<VHScrollRect>());
                                album.All_Scroll_AlbumChildren.SetAsChildren(SelectionPanelEnum.All, panel_All_Scroll_AlbumParent);
                                album.All_Scroll_AlbumChildren.InjectScroll_ChildrenDragEvent(album.AlbumChildrenScrollDragEvent);

                                GameObject btnObj = globalControl.Spawn("SelectionPrefabs/btn_SlideToAlbum", panel_All_Btn_Scroll.content);
                                btnObj.transform.GetComponent<Image>().sprite = dict_BtnImagesAsset[album.albumName].sprite_off;
                                btnObj.GetComponent<Button>().onClick.AddListener(() =>
                                {
                                        // Works as a radio group: the previous button returns to
                                        // its off sprite, this one takes its on sprite and is
                                        // remembered, and the all-albums parent slides to this
                                        // album's page.
                                        if (lastClickBtn_SlideToAlbumGameObject != null)
                                        {
                                                lastClickBtn_SlideToAlbumGameObject.GetComponent<Image>().sprite = dict_BtnImagesAsset[lastClickBtn_AlbumName].sprite_off;
                                        }
                                        btnObj.transform.GetComponent<Image>().sprite = dict_BtnImagesAsset[album.albumName].sprite_on;
                                        lastClickBtn_SlideToAlbumGameObject = btnObj;
                                        lastClickBtn_AlbumName = album.albumName;
                                        panel_All_Scroll_AlbumParent.SlideToPage(album.All_Scroll_AlbumChildren, true);
                                });
                        }
                }

                private void LoadHistoricalAlbum()
                {
                        // A fresh empty list is created before the asynchronous load, and the
                        // callback fills it.
                        list_HistoricalTextureItem = new List<HistoricalTextureItem>();
                        globalControl.LoadAllHistorical(LoadHistoricalAlbumCallBack);
                }

                private void LoadHistoricalAlbumCallBack(List<HistoricalObject> historicalObjects)
                {
                        // Results that arrive while the panel is invisible or not interactive are
                        // dropped.
                        if (canvasGroup.alpha == 0 || !canvasGroup.blocksRaycasts)
                        {
                                return;
                        }

                        // Comparing right to left sorts newest StorageTime first; a StorageTime
                        // that DateTime.Parse cannot read throws FormatException.
                        historicalObjects.Sort((HistoricalObject left, HistoricalObject right) => { return DateTime.Compare(DateTime.Parse(right.StorageTime), DateTime.Parse(left.StorageTime)); });
                        int index = 0;
                        foreach (var item in historicalObjects)
                        {
                                // Two-column grid on a 520 step starting at (280, -280). Example:
                                // index 3 is column 1, row 1, giving (800, -800).
                                Vector2 anchoredPosition = new Vector2(280 + (index % 2) * 520, -(280 + (index / 2) * 520));
                                // The prefab is spawned only so Unity resolves the localPosition
                                // for this anchored position. It is handed back with UnSpawn
                                // straight away, and the item keeps both positions.
                                GameObject itemObj = globalControl.Spawn("SelectionPrefabs/item_Texture", panel_Main_Scroll_HistoricalAlbum.content);
                                (itemObj.transform as RectTransform).anchorMin = HistoricalTextureItem.anchors;
                                (itemObj.transform as RectTransform).anchorMax = HistoricalTextureItem.anchors;
                                (itemObj.transform as RectTransform).anchoredPosition = anchoredPosition;
                                Vector3 itemObjLocalPosition = (itemObj.transform as RectTransform).localPosition;
                                globalControl.UnSpawn(itemObj);
                                HistoricalTextureItem historicalTextureItem = new HistoricalTextureItem(item, panel_Main_Scroll_HistoricalAlbum.content, anchoredPosition, itemObjLocalPosition);
                                list_HistoricalTextureItem.Add(historicalTextureItem);
                                ++index;
                        }
                        // Content height is 60 plus rows times size plus (rows - 1) times spacing,
                        // where rows is index / 2 rounded up. Example: 5 entries give 3 rows, so
                        // 60 + 3 size + 2 spacing.
                        panel_Main_Scroll_HistoricalAlbum.content.sizeDelta = new Vector2(panel_Main_Scroll_HistoricalAlbum.content.sizeDelta.x, (index % 2 == 0) ? ((60) + (index / 2) * HistoricalTextureItem.size + ((index / 2) - 1) * HistoricalTextureItem.spacing) : ((60) + (index / 2 + 1) * HistoricalTextureItem.size + ((index / 2 + 1) - 1) * HistoricalTextureItem.spacing));
                }

                private void HistoricalScrollDragEvent()
                {

                        // Runs only while updates are on and the history view is shown.
                        if (!isUpdateAlbumShow || !isHistoricalAlbumShow)
                        {
                                return;
                        }

                        foreach (var item in list_HistoricalTextureItem)
                        {
                                RectTransform viewportRect = panel_Main_Scroll_HistoricalAlbum.viewport;
                                // Each item's stored local position is turned into a world point
                                // through its parent, then tested with the same vertical midpoint
                                // rule as the albums, using the item's rectYMin and rectYMax.
                                Vector3 parentPos = item.parent.TransformPoint(item.localPosition);

                                Vector2 screenPosInLocal;
                                RectTransformUtility.ScreenPointToLocalPointInRectangle(viewportRect, parentPos, null, out screenPosInLocal);

                                if (viewportRect.rect.Contains(new Vector2(0, (screenPosInLocal.y + item.rectYMin) / 2)) || viewportRect.rect.Contains(new Vector2(0, (screenPosInLocal.y + item.rectYMax) / 2)))
                                {
                                        item.TextureItemShow();
                                }
                                else
                                {
                                        item.TextureItemHide();
                                }
                        }
                }

                private void GoPanelMain()
                {
                        // Hides the all-albums views and swaps the active panels; main albums are
                        // shown again by the next AlbumParentScrollDragEvent.
                        foreach (Album album in dict_Album.Values)
                        {
                                album.AlbumHide(SelectionPanelEnum.All);
                        }
                        isPanelMainShow = true;
                        isPanelAllShow = false;
                        panel_Main.gameObject.SetActive(true);
                        panel_All.gameObject.SetActive(false);
                }

                private void GoPanelAll(string albumName)
                {
                        // Hides the main album views, swaps panels and jumps straight to the
                        // chosen album's page; albumName must be a key of dict_Album.
                        foreach (Album album in dict_Album.Values)
                        {
                                album.AlbumHide(SelectionPanelEnum.Main);
                        }
                        isPanelMainShow = false;
                        isPanelAllShow = true;
                        panel_Main.gameObject.SetActive(false);
                        panel_All.gameObject.SetActive(true);
                        panel_All_Scroll_AlbumParent.SlideToPage(dict_Album[albumName].All_Scroll_AlbumChildren, false);
                }

                private void ShowHistoricalAlbum()
                {

                        // Shows the history grid over the main view. Clearing isPanelMainShow
                        // stops main-album updates, and history items appear from the next
                        // LateUpdate.
                        foreach (Album album in dict_Album.Values)
                        {
                                album.AlbumHide(SelectionPanelEnum.Main);
                        }
                        isPanelMainShow = false;
                        isHistoricalAlbumShow = true;
                        panel_Main_Scroll_HistoricalAlbum.gameObject.SetActive(true);
                        panel_Main.transform.Find("btn_Container/btn_Album").GetComponent<Image>().sprite = dict_BtnImagesAsset["btn_Album"].sprite_off;
                        panel_Main.transform.Find("btn_Container/btn_HistoricalAlbum").GetComponent<Image>().sprite = dict_BtnImagesAsset["btn_HistoricalAlbum"].sprite_on;
                }

                private void HideHistoricalAlbum()
                {
                        // Items are hidden here because HistoricalScrollDragEvent stops updating
                        // them once isHistoricalAlbumShow is false.
                        foreach (var item in list_HistoricalTextureItem)
                        {
                                item.TextureItemHide();
                        }
                        isPanelMainShow = true;
                        isHistoricalAlbumShow = false;
                        panel_Main_Scroll_HistoricalAlbum.gameObject.SetActive(false);
                        panel_Main.transform.Find("btn_Container/btn_Album").GetComponent<Image>().sprite = dict_BtnImagesAsset["btn_Album"].sprite_on;
                        panel_Main.transform.Find("btn_Container/btn_HistoricalAlbum").GetComponent<Image>().sprite = dict_BtnImagesAsset["btn_HistoricalAlbum"].sprite_off;
                }

                private void AudioBtnClick()
                {
                        // Toggles audio, then reads the new state back to choose the button
                        // sprite.
                        globalControl.SetAudioSwitch();
                        transform.Find("btn_Audio").GetComponent<Image>().sprite = globalControl.GetIsAudioOn() ? dict_BtnImagesAsset["btn_Audio"].sprite_on : dict_BtnImagesAsset["btn_Audio"].sprite_off;
                }

                private void HistoricalTextureItemClick(TextureInfo textureInfo, HistoricalObject historicalObject, Texture2D lineDarft, Texture2D coloring)
                {
                        // Visibility updates freeze while the popup is open. Continue is offered
                        // unless ColoringProgress is exactly the string 100%, in which case Share
                        // is offered instead.
                        isUpdateAlbumShow = false;
                        panel_Main_SelectedHistoricalPanel.gameObject.SetActive(true);
                        selectedHistoricalTextureItem_TextureInfo = textureInfo;
                        selectedHistoricalTextureItem_HistoricalObject = historicalObject;
                        selectedHistoricalTextureItem_LineDarft = lineDarft;
                        panel_Main_SelectedHistoricalPanel.Find("Picture/rawImg_LineDarft").GetComponent<RawImage>().texture = lineDarft;
                        panel_Main_SelectedHistoricalPanel.Find("Picture/rwaImg_Coloring").GetComponent<RawImage>().texture = coloring;
                        if (!historicalObject.ColoringProgress.Equals("100%"))
                        {
                                panel_Main_SelectedHistoricalPanel.Find("btn_Continue").gameObject.SetActive(true);
                                panel_Main_SelectedHistoricalPanel.Find("btn_Share").gameObject.SetActive(false);
                        }
                        else
                        {
                                panel_Main_SelectedHistoricalPanel.Find("btn_Continue").gameObject.SetActive(false);
                                panel_Main_SelectedHistoricalPanel.Find("btn_Share").gameObject.SetActive(true);
                        }
                }

                private void HistoricalObject_Delete()
                {
                        // Deletes the saved entry and rebuilds the history grid. It clears the
                        // history on the matching TextureItem, closes the popup and resumes
                        // updates. Throws if AlbumName or TextureInfoName is not a key of the
                        // dictionaries.
                        globalControl.DeleteHistoricalObject(selectedHistoricalTextureItem_HistoricalObject.TextureInfoName);
                        foreach (var item in list_HistoricalTextureItem)
                        {
                                item.TextureItemHide();
                        }
                        list_HistoricalTextureItem = null;
                        LoadHistoricalAlbum();

                        TextureItem textureItem = dict_Album[selectedHistoricalTextureItem_HistoricalObject.AlbumName].Dict_TextureItem[selectedHistoricalTextureItem_HistoricalObject.TextureInfoName];
                        textureItem.ClearHistoricalObject();
                        panel_Main_SelectedHistoricalPanel.gameObject.SetActive(false);
                        isUpdateAlbumShow = true;
                }

                private void HistoricalObject_Continue()
                {
                        // isUpdateAlbumShow stays false here; OnPause keeps it false when the game
                        // panel is pushed, and OnResume restores it.
                        TextureItem textureItem = dict_Album[selectedHistoricalTextureItem_HistoricalObject.AlbumName].Dict_TextureItem[selectedHistoricalTextureItem_HistoricalObject.TextureInfoName];
                        textureItem.ClearHistoricalObject();
                        panel_Main_SelectedHistoricalPanel.gameObject.SetActive(false);
                        globalControl.GetLoadingItem().ShowLoading();
                        PlayGame(selectedHistoricalTextureItem_TextureInfo, selectedHistoricalTextureItem_HistoricalObject, selectedHistoricalTextureItem_LineDarft);
                }

                private void HistoricalObject_Share()
                {
                        // As with Continue, updates resume through OnResume after the pushed panel
                        // is popped.
                        panel_Main_SelectedHistoricalPanel.gameObject.SetActive(false);
                        ShowCompletedPanel(selectedHistoricalTextureItem_TextureInfo, selectedHistoricalTextureItem_HistoricalObject, selectedHistoricalTextureItem_LineDarft);
                }

                private void HistoricalObject_Cancel()
                {
                        panel_Main_SelectedHistoricalPanel.gameObject.SetActive(false);
                        // Only closes the popup and resumes visibility updates; the stored
                        // selection is kept until overwritten.
                        isUpdateAlbumShow = true;
                }

                private void PlayGame(TextureInfo textureInfo, HistoricalObject historicalObject, Texture2D lineDarft)
                {
                        // The selection is stored on globalControl before the game panel is
                        // pushed.
                        globalControl.SetSelectedTextureInfo(textureInfo);
                        globalControl.SetSelectedHistoricalObject(historicalObject);
                        globalControl.SetSelectedLineDarft(lineDarft);
                        uIManager.PushPanel(PanelType.GamePanel);

                }

                private void ShowCompletedPanel(TextureInfo textureInfo, HistoricalObject historicalObject, Texture2D lineDarft)
                {
                        // Same hand-over as PlayGame, but it pushes the completed panel.
                        globalControl.SetSelectedTextureInfo(textureInfo);
                        globalControl.SetSelectedHistoricalObject(historicalObject);
                        globalControl.SetSelectedLineDarft(lineDarft);
                        uIManager.PushPanel(PanelType.CompletedPanel);
                }

        private void StartUnloadUnusedAssets()
        {
                // Stops any running loop first, so at most one unload loop runs.
                StopUnloadUnusedAssets();
                UnloadUnusedAssetsCoroutine = StartCoroutine("UnloadUnusedAssetsIEnumerator");
        }

        private void StopUnloadUnusedAssets()
        {
                if (UnloadUnusedAssetsCoroutine == null)
                {
                        return;
                }

                StopCoroutine(UnloadUnusedAssetsCoroutine);
                UnloadUnusedAssetsCoroutine = null;
        }

        private IEnumerator UnloadUnusedAssetsIEnumerator()
        {
                // Unloads unused assets every five seconds of scaled time until
                // StopUnloadUnusedAssets ends it.
                while (true)
                {
                        Resources.UnloadUnusedAssets();
                        yield return new WaitForSeconds(5);
                }
        }
        }
}
