/*
 * Thumbnail for one saved colouring in a scroll list; its game object exists only while the
 * thumbnail is shown. Show spawns the object, sizes it and anchors it top-left at the stored
 * position, binds the click, starts the line-draft and colouring loads and fills in the progress
 * display. The load callbacks drop results that arrive after Hide, or after a texture is already
 * set. Hide clears the textures, destroys the colouring one, unbinds the click and unspawns the
 * object. A click passes the picture description and both textures to the static handler; the
 * first click loads the description and caches it.
 */
namespace DigitalColoring
{
    using UnityEngine;
    using UnityEngine.UI;

    public class HistoricalTextureItem
    {
        /// <summary>
        /// Invoked without a null check, so a handler must be added before the first click that has
        /// everything loaded.
        /// </summary>
        public static System.Action<TextureInfo, HistoricalObject, Texture2D, Texture2D> historicalTextureItemClick;

        /// <summary>
        /// 大小 （最大值 500（size）/ （5 * 1536） = 0.065104166666666666666666666666667）
        /// </summary>
        public const int size = 500;

        /// <summary>
        /// 每个相册之间的x轴间隔
        /// </summary>
        public const int spacing = 20;

        /// <summary>
        /// 左右两边的间距
        /// </summary>
        public const int padding = 30;

        /// <summary>
        /// 锚点
        /// </summary>
        public static readonly Vector2 anchors = new Vector2(0f, 1f);

        public readonly Transform parent;
        public readonly Vector2 anchoredPosition;
        public readonly Vector3 localPosition;

        /// <summary>
        /// With size 500 these are -250 and 250 on each axis.
        /// </summary>
        public readonly float rectXMin;
        public readonly float rectXMax;
        public readonly float rectYMin;
        public readonly float rectYMax;

        /// <summary>
        /// Parsed picture description, cached after the first successful click load and reused
        /// after that.
        /// </summary>
        private TextureInfo textureInfo;

        private HistoricalObject historicalObject;

        private GameObject textureItemGameObject;

        /// <summary>
        /// Guards Show and Hide so that repeated calls do nothing.
        /// </summary>
        private bool isTextureItemShow;

        /// <summary>
        /// Clicks are ignored until both load flags are true.
        /// </summary>
        private bool isLineDarftLoaded = false;

        private bool isHistoricalColoringLoaded = false;

        public HistoricalTextureItem(HistoricalObject historicalObject, Transform parent, Vector2 anchoredPosition, Vector3 localPosition)
        {
            this.historicalObject = historicalObject;
            this.parent = parent;
            this.anchoredPosition = anchoredPosition;
            this.localPosition = localPosition;

            rectXMin = -size / 2f;
            rectXMax = size / 2f;
            rectYMin = -size / 2f;
            rectYMax = size / 2f;
        }

        /// <summary>
        /// 图片显示
        /// </summary>
        public void TextureItemShow()
        {
            if (isTextureItemShow) return;
            isTextureItemShow = true;
            // The spawned object is sized 500 by 500, anchored to the parent's top-left corner and
            // placed at the stored position.
            textureItemGameObject = GlobalControl.Instance.Spawn("SelectionPrefabs/item_Texture", parent);
            (textureItemGameObject.transform as RectTransform).sizeDelta = new Vector2(size, size);
            (textureItemGameObject.transform as RectTransform).anchorMin = anchors;
            (textureItemGameObject.transform as RectTransform).anchorMax = anchors;
            (textureItemGameObject.transform as RectTransform).anchoredPosition = anchoredPosition;

            //绑定点击事件
            textureItemGameObject.GetComponent<Button>().onClick.AddListener(HistoricalTextureItemClick);

            //加载线稿图
            string path_local = $"Album/{historicalObject.TextureInfoFolderName}/LineDraft/{historicalObject.TextureInfoName}";
            string path_Server = $"https://coloring-assets.example/TextureInfoFolder_v2/{historicalObject.TextureInfoFolderName}/LineDraft/{historicalObject.TextureInfoName}.png";
            // The loader gets a Resources path with no extension and a server path ending in .png;
            // its result arrives later through the callback.
            GlobalControl.Instance.LoadLineDarft(path_local, path_Server, LoadLineDarftCallBack);

            // Loaded by picture name only; this callback has no error argument.
            GlobalControl.Instance.LoadHistoricalColoring(historicalObject.TextureInfoName, LoadHistoricalColoringCallBack);
            // Runs at once, after the spawn, because it writes into the spawned object.
            ShowColoringProgress();
        }

        /// <summary>
        /// 加载线稿图的回调
        /// </summary>
        /// <param name="texture"></param>
        private void LoadLineDarftCallBack(string error, Texture2D texture2D)
        {
            // On error the flag stays false, so clicks on this item stay ignored.
            if (!string.IsNullOrEmpty(error))
            {
                Debug.LogError(error);
                return;
            }

            // The result is dropped if the item was hidden meanwhile or a line draft is already
            // set.
            if (null == textureItemGameObject || isLineDarftLoaded) return;

            textureItemGameObject.transform.Find("rawImg_LineDraft").GetComponent<RawImage>().texture = texture2D;

            isLineDarftLoaded = true;
        }

        /// <summary>
        /// 加载历史涂色图的回调
        /// </summary>
        /// <param name="texture"></param>
        private void LoadHistoricalColoringCallBack(Texture2D texture2D)
        {
            if (null == textureItemGameObject || isHistoricalColoringLoaded) return;

            textureItemGameObject.transform.Find("rawImg_HistoricalColoring").GetComponent<RawImage>().texture = texture2D;

            isHistoricalColoringLoaded = true;
        }

        /// <summary>
        /// 显示涂色进度
        /// </summary>
        private void ShowColoringProgress()
        {
            // Empty progress hides the background and sets the fill to 0; 45% gives a fill of
            // 0.45; only the exact text 100% shows the completed mark.
            textureItemGameObject.transform.Find("img_ColoringProgressBg").gameObject.SetActive(!string.IsNullOrEmpty(historicalObject.ColoringProgress));
            textureItemGameObject.transform.Find("img_ColoringProgressBg/text_ColoringProgress").GetComponent<Text>().text = historicalObject.ColoringProgress;
            textureItemGameObject.transform.Find("img_ColoringProgressBg/img_ColoringProgress").GetComponent<Image>().fillAmount = string.IsNullOrEmpty(historicalObject.ColoringProgress) ? 0 : float.Parse(historicalObject.ColoringProgress.Replace("%", string.Empty)) * 0.01f;
            textureItemGameObject.transform.Find("img_ColoringProgressBg/img_Completed").gameObject.SetActive("100%".Equals(historicalObject.ColoringProgress));
            // The new-picture mark is always off for saved colourings.
            textureItemGameObject.transform.Find("img_NewIcon").gameObject.SetActive(false);
        }

        /// <summary>
        /// 图片隐藏
        /// </summary>
        public void TextureItemHide()
        {
            // Hiding an item that is not shown does nothing.
            if (null == textureItemGameObject || !isTextureItemShow) return;

            // Reset so that the next show accepts fresh loads.
            isLineDarftLoaded = false;
            isHistoricalColoringLoaded = false;

            //清空线稿纹理
            textureItemGameObject.transform.Find("rawImg_LineDraft").GetComponent<RawImage>().texture = null;
            //清空历史涂色图纹理
            // Each show loads a new colouring texture, so the one shown is destroyed here.
            UnityEngine.Object.Destroy(textureItemGameObject.transform.Find("rawImg_HistoricalColoring").GetComponent<RawImage>().texture);
            textureItemGameObject.transform.Find("rawImg_HistoricalColoring").GetComponent<RawImage>().texture = null;

            //移除点击事件
            textureItemGameObject.GetComponent<Button>().onClick.RemoveAllListeners();

            //UnSpawn
            GlobalControl.Instance.UnSpawn(textureItemGameObject);
            // Cleared so that late callbacks find no object and drop their result.
            textureItemGameObject = null;

            isTextureItemShow = false;
        }

        /// <summary>
        /// 历史资源（物体）被点击
        /// </summary>
        private void HistoricalTextureItemClick()
        {
            // Both textures must be loaded, because they are handed to the handler.
            if (!isLineDarftLoaded || null == historicalObject || !isHistoricalColoringLoaded) return;

            // Later clicks reuse the cached description and raise the handler at once.
            if (null != textureInfo)
            {
                historicalTextureItemClick(textureInfo, historicalObject, textureItemGameObject.transform.Find("rawImg_LineDraft").GetComponent<RawImage>().texture as Texture2D,
                textureItemGameObject.transform.Find("rawImg_HistoricalColoring").GetComponent<RawImage>().texture as Texture2D);
                return;
            }

            //加载Json数据
            string path_local = $"Album/{historicalObject.TextureInfoFolderName}/Json/{historicalObject.TextureInfoName}";
            string path_Server = $"https://coloring-assets.example/TextureInfoFolder_v2/{historicalObject.TextureInfoFolderName}/Json/{historicalObject.TextureInfoName}.json";
            // The first click loads the description JSON, and the handler is raised from the
            // callback.
            GlobalControl.Instance.LoadTextureInfo(path_local, path_Server, HistoricalTextureItemClickCallBack);
        }

        /// <summary>
        /// 历史资源（物体）被点击
        /// </summary>
        private void HistoricalTextureItemClickCallBack(string error, string textureinfoJson)
        {
            if (!string.IsNullOrEmpty(error))
            {
                Debug.LogError(error);
                return;
            }
            // Like the other callbacks: a load that ends after the item was hidden is dropped.
            if (null == textureItemGameObject) return;

            // Cached so that later clicks skip the load.
            textureInfo = GlobalControl.Instance.ParseTextureInfo(textureinfoJson);

            historicalTextureItemClick(textureInfo, historicalObject, textureItemGameObject.transform.Find("rawImg_LineDraft").GetComponent<RawImage>().texture as Texture2D,
                textureItemGameObject.transform.Find("rawImg_HistoricalColoring").GetComponent<RawImage>().texture as Texture2D);
        }
    }
}
