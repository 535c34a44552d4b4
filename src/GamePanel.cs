/*
 * Runs a paint-by-number screen. InitGame loads the selected picture's parts and saved history
 * into two RGBA byte buffers that back the coloring and prompt textures. It also spawns a number
 * label for each uncolored part and a palette button for each color id. Choosing a button grays
 * that color's remaining parts in the prompt buffer. A short tap raycasts into the board's mesh
 * collider, turns the hit UV into a texel and paints the part containing it. Pinch, drag and the
 * hint button move and scale the board within clamped bounds. Progress goes into the history
 * object, which Save writes on back, on completion and on quit.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Unity.VectorGraphics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DigitalColoring
{
    /// <summary>
    /// The pointer handlers receive events for this panel's object, but each one returns at once
    /// unless the current raycast target is the coloring board itself.
    /// </summary>
    public class GamePanel : BasePanel, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        /// <summary>
        /// The board is both the RectTransform that is panned and scaled and the object that
        /// carries the quad mesh and MeshCollider used for tap hit tests.
        /// </summary>
        private Transform coloringBoard;
        private RawImage rawImg_Coloring;
        private RawImage rawImg_Prompt;
        private RawImage rawImg_LineDraft;
        private RawImage rawImg_LineDraft1;
        private MeshFilter meshFilter_LineDraft;

        private GameObject gGamePanelCanvas_GamePanel;
        private Text text_ColoringProgress;
        private Image img_ColoringProgress;
        private Transform container_btn_Color;
        private Text text_NumberOfPrompts, text_RemaingPart;

        /// <summary>
        /// Row-major RGBA32 buffer with four bytes per texel at index (y * TexWidth + x) * 4. It is
        /// loaded whole into the 1024 by 1024 texture made in Awake, so its length is expected to
        /// match that texture's 1024 * 1024 * 4 bytes.
        /// </summary>
        private byte[] pixels_Coloring;
        /// <summary>
        /// Same layout as pixels_Coloring. It is cleared to zero (transparent) on each color
        /// selection, then gray is written only over the selected color's uncolored parts.
        /// </summary>
        private byte[] pixels_Prompt;
        private TextureInfo currentTextureInfo;
        private HistoricalObject currentHistoricalObject;

        /// <summary>
        /// Maps a color id to its parts, built in InitGame from parts still uncolored at load.
        /// Parts colored later stay in their lists and are skipped through isColored. Color ids
        /// that were fully colored at load get no key, so lookups rely on selectedColorId having
        /// come from a spawned palette button.
        /// </summary>
        private Dictionary<int, List<Part>> dict_DigitalPart;

        /// <summary>
        /// Id 0 together with an all-zero color means no selection, and DoColor and FindPart return
        /// early in that state.
        /// </summary>
        private int selectedColorId;
        private Color32 selectedColor;
        /// <summary>
        /// Counts colored parts, including those restored from history, and is divided by
        /// PartsList.Count for the percentage and the fill bar.
        /// </summary>
        private int coloredPartCount;
        private GameObject selectedColorBtnGameObject;
        /// <summary>
        /// Uncolored parts left for the selected color. SelectColor sets it and DoColor decrements
        /// it, and reaching zero clears the selection.
        /// </summary>
        private int remainPartCount;

        public override void Awake()
        {
            base.Awake();

            // The HUD lives under a separate GamePanelCanvas, so it is found by name rather than
            // under this panel, and lifecycle methods toggle it explicitly.
            gGamePanelCanvas_GamePanel = GameObject.Find("GamePanelCanvas").transform.Find("GamePanel").gameObject;
            coloringBoard = transform.Find("mask_ColoringBoard/ColoringBoard");
            rawImg_Coloring = coloringBoard.Find("rawImg_Coloring").GetComponent<RawImage>();
            rawImg_Prompt = coloringBoard.Find("rawImg_Prompt").GetComponent<RawImage>();
            rawImg_LineDraft = coloringBoard.Find("rawImg_LineDraft").GetComponent<RawImage>();
            rawImg_LineDraft1 = coloringBoard.Find("rawImg_LineDraft1").GetComponent<RawImage>();
            meshFilter_LineDraft = coloringBoard.Find("meshFilter_LineDraft").GetComponent<MeshFilter>();
            text_ColoringProgress = gGamePanelCanvas_GamePanel.transform.Find("img_ColoringProgressBg/text_ColoringProgress").GetComponent<Text>();
            img_ColoringProgress = gGamePanelCanvas_GamePanel.transform.Find("img_ColoringProgressBg/img_ColoringProgress").GetComponent<Image>();
            gGamePanelCanvas_GamePanel.transform.Find("btn_GoBack").GetComponent<Button>().onClick.AddListener(GoBack);
            gGamePanelCanvas_GamePanel.transform.Find("btn_FindPart").GetComponent<Button>().onClick.AddListener(() =>
            {
                StartCoroutine(FindPart());
            });
            container_btn_Color = gGamePanelCanvas_GamePanel.transform.Find("scroll_ColorBtn").GetComponent<ScrollRect>().content;
            text_NumberOfPrompts = gGamePanelCanvas_GamePanel.transform.Find("btn_FindPart/img_NumberOfPromptsBg/text_NumberOfPrompts").GetComponent<Text>();
            text_RemaingPart = gGamePanelCanvas_GamePanel.transform.Find("img_RemainingPartBg/text_RemaingPart").GetComponent<Text>();

            // Both display textures are created once and reused for every picture. InitGame
            // overwrites their contents through LoadRawTextureData.
            rawImg_Coloring.texture = new Texture2D(1024, 1024, TextureFormat.RGBA32, false);
            rawImg_Prompt.texture = new Texture2D(1024, 1024, TextureFormat.RGBA32, false);

            // This has to run before any tap, because DoColor raycasts against the collider this
            // adds.
            InitColoringBoard();
        }

        public override void Start()
        {
            base.Start();

            // The help panel opens only while the HelpShow key is absent, and the key is set at
            // once, so it appears on the first visit only.
            if (!PlayerPrefs.HasKey("HelpShow"))
            {
                gGamePanelCanvas_GamePanel.transform.Find("panel_Help").gameObject.SetActive(true);
                PlayerPrefs.SetInt("HelpShow", 1);
            }
        }

        /// <summary>
        /// Each pixel of change in finger distance adds 0.01 to the board scale. The cap of 15
        /// applies both to pinching and to the hint zoom in FindPart.
        /// </summary>
        private const float zoomSpeed = .01f;
        private const float scaleMax = 15;

        /// <summary>
        /// oneFingerDrag is set when a pointer goes down on the board, and cleared on pointer up or
        /// as soon as a two-finger pinch is running.
        /// </summary>
        private bool oneFingerDrag;
        private Vector2 pointerDownPos, oneFingerDragOffset;
        private bool twoFingerDrag;
        private Vector2 twoFingerDragOffset;

        public override void Update()
        {
            base.Update();

            //双指操作放大
            if (Input.touchCount == 2 && twoFingerDrag)
            {
                oneFingerDrag = false;

                //存储第一根手指的触摸信息
                Touch touchZero = Input.GetTouch(0);
                //存储第二根手指的触摸信息
                Touch touchOne = Input.GetTouch(1);

                //偏移量相减
                float deltaMagnitudeDiff = (touchZero.position - touchOne.position).magnitude - (touchZero.position - touchZero.deltaPosition - (touchOne.position - touchOne.deltaPosition)).magnitude;
                //实时偏移量根据缩放速度变化
                float offset = deltaMagnitudeDiff * zoomSpeed;
                //缩放
                coloringBoard.localScale += new Vector3(offset, offset, 0);

                //缩放范围控制
                if (coloringBoard.localScale.x < 1) coloringBoard.localScale = Vector3.one;
                if (coloringBoard.localScale.x > scaleMax) coloringBoard.localScale = new Vector3(scaleMax, scaleMax, 1);

                // Half the extra width gained by scaling is the furthest the board may shift
                // before an edge moves inward. For example, a width of 1000 at scale 3 gives 1000
                // * 2 / 2 = 1000, so the position clamps to ±1000. The same bound is used for both
                // axes.
                float widthRatio = ((RectTransform)coloringBoard).sizeDelta.x * (((RectTransform)coloringBoard).localScale.x - 1) / 2;
                //将屏幕坐标转为画布的本地坐标
                Vector2 twoFingerCenter = new Vector2((Input.GetTouch(0).position.x + Input.GetTouch(1).position.x) / 2, (Input.GetTouch(0).position.y + Input.GetTouch(1).position.y) / 2);
                RectTransformUtility.ScreenPointToLocalPointInRectangle(GameObject.Find("Canvas").transform as RectTransform, twoFingerCenter, Camera.main, out Vector2 anchorPoint);
                //控制拖拽偏移量
                ((RectTransform)coloringBoard).anchoredPosition = new Vector2(Mathf.Clamp(anchorPoint.x + twoFingerDragOffset.x * coloringBoard.localScale.x, -widthRatio, widthRatio),
                    Mathf.Clamp(anchorPoint.y + twoFingerDragOffset.y * coloringBoard.localScale.x, -widthRatio, widthRatio));
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            gGamePanelCanvas_GamePanel.SetActive(true);
            // InitGame runs as a coroutine, so the panel is visible for at least a frame before
            // its data is built.
            StartCoroutine(InitGame());

            globalControl.AddBannerAds();
            globalControl.InitIntAds();
        }

        public override void OnPause()
        {
            base.OnPause();

            // Hiding the HUD canvas and removing the banner is undone in OnResume. OnExit does the
            // same as OnPause.
            gGamePanelCanvas_GamePanel.SetActive(false);

            globalControl.RemoveBannerAds();
        }

        public override void OnResume()
        {
            base.OnResume();

            gGamePanelCanvas_GamePanel.SetActive(true);

            globalControl.AddBannerAds();
        }

        public override void OnExit()
        {
            base.OnExit();

            gGamePanelCanvas_GamePanel.SetActive(false);

            globalControl.RemoveBannerAds();
        }

        /// <summary>
        /// Drops per-picture state while keeping the two reused display textures. It expects
        /// InitGame to have set currentTextureInfo, since ClearParts is called on it before it is
        /// nulled.
        /// </summary>
        public override void RecyclingResources()
        {
            base.RecyclingResources();

            pixels_Coloring = null;
            pixels_Prompt = null;
            rawImg_LineDraft.texture = null;
            rawImg_LineDraft1.texture = null;
            meshFilter_LineDraft.mesh.Clear();
            // Palette buttons are pooled, so the enlarged scale of the chosen one is reset before
            // it goes back to the pool.
            if (selectedColorBtnGameObject != null)
                selectedColorBtnGameObject.transform.localScale = Vector3.one;
            globalControl.UnSpawnAll("GamePrefabs/text_Digital");
            globalControl.UnSpawnAll("GamePrefabs/btn_Color");
            currentTextureInfo.ClearParts();
            currentTextureInfo = null;
            currentHistoricalObject = null;
            dict_DigitalPart = null;
            globalControl.GameFieldManagerClear();

            Resources.UnloadUnusedAssets();
        }

        public override void GoBack()
        {
            base.GoBack();

            // Back is ignored while the panel is hidden, while input is blocked by the hint or
            // completion animation, or while the loading overlay is shown. base.GoBack has already
            // run by then.
            if (canvasGroup.alpha == 0 || !canvasGroup.blocksRaycasts || globalControl.GetLoadingItem().gameObject.activeSelf)
                return;
            Save();
            uIManager.PopPanel();
        }

        private void InitColoringBoard()
        {
            // Builds a quad from the board's local corners in GetLocalCorners order (bottom-left,
            // top-left, top-right, bottom-right). The UVs follow that order, so a raycast's
            // textureCoord runs 0 to 1 across the board. The triangles 0,1,2 and 0,2,3 cover the
            // quad, and the board's world position is put back after the corners are read.
            Mesh mesh = coloringBoard.gameObject.AddComponent<MeshFilter>().mesh;
            mesh.Clear();

            Vector3[] vertices = new Vector3[4];
            Vector3 tempPos = coloringBoard.position;
            coloringBoard.position = Vector3.zero;
            coloringBoard.GetComponent<RectTransform>().GetLocalCorners(vertices);
            coloringBoard.position = tempPos;
            mesh.vertices = vertices;
            mesh.uv = new Vector2[]
            {
                new Vector2(0,0),
                new Vector2(0,1),
                new Vector2(1,1),
                new Vector2(1,0),
            };
            mesh.triangles = new int[]
            {
                0,1,2,0,2,3,
            };
            coloringBoard.gameObject.AddComponent<MeshCollider>();
        }

        /// <summary>
        /// Waits a frame, resets the view and selection, and reads the selected texture info and
        /// history from globalControl. It then picks the line-draft renderer, rebuilds the pixel
        /// buffers from history, spawns the labels and buttons, and finally hides the loading
        /// overlay.
        /// </summary>
        private IEnumerator InitGame()
        {
            yield return new WaitForEndOfFrame();

            coloringBoard.localScale = Vector3.one;
            ((RectTransform)coloringBoard).anchoredPosition = Vector2.zero;
            selectedColorId = 0;
            selectedColor = new Color32();
            text_RemaingPart.text = "0";

            currentTextureInfo = globalControl.GetSelectedTextureInfo();
            currentTextureInfo.ParseParts();
            currentHistoricalObject = globalControl.GetSelectedHistoricalObject();
            text_NumberOfPrompts.text = currentHistoricalObject.NumberOfPrompts.ToString();

            yield return new WaitForEndOfFrame();

            // An empty SVG string means the raster line draft is shown on both raw images.
            // Otherwise the SVG mesh is shown.
            if (string.IsNullOrEmpty(currentTextureInfo.SVGStr))
            {
                rawImg_LineDraft.gameObject.SetActive(true);
                rawImg_LineDraft1.gameObject.SetActive(true);

                meshFilter_LineDraft.gameObject.SetActive(false);

                rawImg_LineDraft.texture = globalControl.GetSelectedLineDarft();
                rawImg_LineDraft1.texture = globalControl.GetSelectedLineDarft();
            }
            else
            {
                rawImg_LineDraft.gameObject.SetActive(false);
                rawImg_LineDraft1.gameObject.SetActive(false);

                meshFilter_LineDraft.gameObject.SetActive(true);

                //如果没有解析便进行解析
                if (currentTextureInfo.SVGGeometry == null)
                {
                    //设置meshfilter
                    TextReader reader = new StringReader(currentTextureInfo.SVGStr);
                    var sceneInfo = SVGParser.ImportSVG(reader, 0, 1, 0, 0, false);
                    VectorUtils.TessellationOptions tessOptions = new VectorUtils.TessellationOptions()
                    {
                        StepDistance = 1,
                        SamplingStepSize = 1,
                    };
                    currentTextureInfo.SetSVGGeometry(VectorUtils.TessellateScene(sceneInfo.Scene, tessOptions));
                }
                // The SVG is scaled relative to a 1024 width. For example, SVGWidth 2048 gives 2,
                // and SVGWidth 0 falls back to 1.
                float scale = currentTextureInfo.SVGWidth != 0 ? currentTextureInfo.SVGWidth / 1024f : 1;
                VectorUtils.FillMesh(meshFilter_LineDraft.mesh, currentTextureInfo.SVGGeometry, scale);
            }

            // New arrays start all zero, which is fully transparent, so nothing is colored or
            // prompted until written.
            pixels_Coloring = new byte[currentTextureInfo.TexWidth * currentTextureInfo.TexHeight * 4];
            pixels_Prompt = new byte[currentTextureInfo.TexWidth * currentTextureInfo.TexHeight * 4];

            //通过历史记录对图片进行着色处理
            coloredPartCount = 0;
            if (currentHistoricalObject.List_HistoricalColoring.Count > 0)
            {
                //检查历史记录是否存在与当前textureInfo不匹配的情况，如果发生则删除，并且打印警报信息
                List<int> temp_NoMatchingPartIdList = new List<int>();
                foreach (var partId in currentHistoricalObject.List_HistoricalColoring)
                {
                    if (currentTextureInfo.ContainsPartId(partId)) continue;
                    temp_NoMatchingPartIdList.Add(partId);
                }
                if (temp_NoMatchingPartIdList.Count > 0)
                {
                    Debug.Log("历史记录与当前textureinfo存在不匹配");
                    foreach (var partId in temp_NoMatchingPartIdList)
                    {
                        currentHistoricalObject.List_HistoricalColoring.Remove(partId);
                    }
                    temp_NoMatchingPartIdList.Clear();
                    temp_NoMatchingPartIdList = null;
                }

                // Each history id is matched to its part by a linear scan. The part is painted
                // with its own PartColor and marked colored, and the inner loop stops at the first
                // match.
                foreach (var partId in currentHistoricalObject.List_HistoricalColoring)
                {
                    foreach (var part in currentTextureInfo.PartsList)
                    {
                        if (!part.PartId.Equals(partId)) continue;

                        foreach (var vec in part.PixelsVectors)
                        {
                            int indexTemp = (vec.y * currentTextureInfo.TexWidth + vec.x) * 4;
                            pixels_Coloring[indexTemp] = part.PartColor.r;
                            pixels_Coloring[indexTemp + 1] = part.PartColor.g;
                            pixels_Coloring[indexTemp + 2] = part.PartColor.b;
                            pixels_Coloring[indexTemp + 3] = part.PartColor.a;
                        }
                        part.isColored = true;
                        coloredPartCount += 1;
                        break;
                    }
                }
                ((Texture2D)rawImg_Coloring.texture).LoadRawTextureData(pixels_Coloring);
                ((Texture2D)rawImg_Coloring.texture).Apply();
            }
            else
            {
                ((Texture2D)rawImg_Coloring.texture).LoadRawTextureData(pixels_Coloring);
                ((Texture2D)rawImg_Coloring.texture).Apply();
            }
            ((Texture2D)rawImg_Prompt.texture).LoadRawTextureData(pixels_Prompt);
            ((Texture2D)rawImg_Prompt.texture).Apply();

            // The percentage is floored. For example, 7 of 30 parts gives 23.33, shown as "23%",
            // while the fill bar gets the unrounded 0.2333.
            text_ColoringProgress.text = string.Format("{0}%", Mathf.FloorToInt(coloredPartCount * 1f / currentTextureInfo.PartsList.Count * 100));
            img_ColoringProgress.fillAmount = coloredPartCount * 1f / currentTextureInfo.PartsList.Count;

            dict_DigitalPart = new Dictionary<int, List<Part>>();
            List<Transform> list_btnColorTransform = new List<Transform>();
            // Only uncolored parts get a label. The first uncolored part of each color id also
            // spawns that color's palette button and creates its dictionary list.
            foreach (var part in currentTextureInfo.PartsList)
            {
                if (part.isColored) continue;
                GameObject obj_text_Digital = globalControl.Spawn("GamePrefabs/text_Digital", coloringBoard.Find("container_text_Digital"));
                obj_text_Digital.GetComponent<Text>().text = part.ColorId.ToString();
                RectTransform rectTransform = obj_text_Digital.transform as RectTransform;
                // With MaxR above 3, the label is 100 units square scaled by MaxR / 100. For
                // example, MaxR 20 gives scale 0.2 and an effective size of 20. With MaxR 2, it is
                // 200 units at scale 0.02, which is 4 effective.
                float rectSizeFactor = part.MaxR > 3 ? 100f : 200f;//过小的颜色区块上的数字使用尺寸减半，避免变形失真
                rectTransform.sizeDelta = new Vector2(rectSizeFactor, rectSizeFactor);
                float rectScaleFactor = part.MaxR / 100f;
                rectTransform.localScale = new Vector2(rectScaleFactor, rectScaleFactor);
                rectTransform.anchoredPosition = new Vector2(part.CenterPoint.x, part.CenterPoint.y);

                if (!dict_DigitalPart.ContainsKey(part.ColorId))
                {
                    GameObject colorbtn = globalControl.Spawn("GamePrefabs/btn_Color", container_btn_Color);
                    // Pooled buttons can keep listeners from an earlier picture, so they are
                    // cleared before the new one is bound.
                    colorbtn.GetComponent<Button>().onClick.RemoveAllListeners();
                    // The lambda captures this iteration's part and button, so each button selects
                    // its own color id and color.
                    colorbtn.GetComponent<Button>().onClick.AddListener(() => SelectColor(part.ColorId, part.PartColor, colorbtn));
                    colorbtn.GetComponent<Image>().color = part.PartColor;
                    colorbtn.transform.Find("text_ColorId").GetComponent<Text>().text = part.ColorId.ToString();
                    dict_DigitalPart.Add(part.ColorId, new List<Part>());
                    list_btnColorTransform.Add(colorbtn.transform);
                }
                dict_DigitalPart[part.ColorId].Add(part);
            }

            // Sorting is descending by the displayed id, and each button is then moved to the
            // front in turn, so the smallest id ends first. For example, ids 3,1,2 sort to 3,2,1,
            // and moving each to the front gives 1,2,3.
            list_btnColorTransform.Sort((left, right) =>
            {
                int leftId = int.Parse(left.Find("text_ColorId").GetComponent<Text>().text);
                int rightId = int.Parse(right.Find("text_ColorId").GetComponent<Text>().text);
                if (leftId < rightId)
                {
                    return 1;
                }
                else if (leftId == rightId)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            });
            foreach (var item in list_btnColorTransform)
            {
                item.SetAsFirstSibling();
            }
            list_btnColorTransform.Clear();
            list_btnColorTransform = null;

            // Hiding the overlay is also what lets GoBack respond again.
            globalControl.GetLoadingItem().HideLoading();
        }

        /// <summary>
        /// 选中颜色种类
        /// </summary>
        /// <param name="colorId"></param>
        /// <param name="color"></param>
        private void SelectColor(int colorId, Color32 color, GameObject btnColorGameObject)
        {
            // The chosen button is enlarged to 1.3 and the previous one is reset. The prompt
            // buffer is rebuilt from scratch, so only this color's uncolored parts show opaque
            // gray (100,100,100,255).
            selectedColorId = colorId;
            selectedColor = color;
            if (selectedColorBtnGameObject != null)
                selectedColorBtnGameObject.transform.localScale = Vector3.one;
            selectedColorBtnGameObject = btnColorGameObject;
            btnColorGameObject.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
            //被选中的颜色块的区域添加灰色提示
            System.Array.Clear(pixels_Prompt, 0, pixels_Prompt.Length);
            remainPartCount = 0;
            foreach (var part in dict_DigitalPart[colorId])
            {
                if (part.isColored) continue;
                foreach (var vec in part.PixelsVectors)
                {
                    int indexTemp = (vec.y * currentTextureInfo.TexWidth + vec.x) * 4;
                    pixels_Prompt[indexTemp] = 100;
                    pixels_Prompt[indexTemp + 1] = 100;
                    pixels_Prompt[indexTemp + 2] = 100;
                    pixels_Prompt[indexTemp + 3] = 255;
                }
                remainPartCount += 1;
            }
            ((Texture2D)rawImg_Prompt.texture).LoadRawTextureData(pixels_Prompt);
            ((Texture2D)rawImg_Prompt.texture).Apply();

            text_RemaingPart.text = remainPartCount.ToString();
        }

        private void DoColor()
        {
            // A tap does nothing without a selected color. The ray comes from Input.mousePosition
            // and counts only if it hits the board's own collider.
            if (selectedColorId == 0 || selectedColor == new Color()) return;
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            bool isCollider = Physics.Raycast(ray, out RaycastHit hit);
            if (!isCollider) return;
            if (hit.collider.gameObject != coloringBoard.gameObject) return;
            // UV coordinates are truncated to a texel. For example, (0.5, 0.25) on a 1024 by 1024
            // picture gives (512, 256).
            Vec2 touchTextureVec = new Vec2((int)(hit.textureCoord.x * currentTextureInfo.TexWidth), (int)(hit.textureCoord.y * currentTextureInfo.TexHeight));
            foreach (var part in dict_DigitalPart[selectedColorId])
            {
                if (part.isColored) continue;
                // The cheap bounding-box test runs before the scan of the part's pixel list. Only
                // parts of the selected color are checked, so tapping another color's part does
                // nothing.
                if (touchTextureVec.x >= part.PosXMin && touchTextureVec.x <= part.PosXMax
                    && touchTextureVec.y >= part.PosYMin && touchTextureVec.y <= part.PosYMax
                    && part.PixelsVectors.Contains(touchTextureVec))
                {
                    foreach (var vec in part.PixelsVectors)
                    {
                        int indexTemp = (vec.y * currentTextureInfo.TexWidth + vec.x) * 4;
                        pixels_Coloring[indexTemp] = selectedColor.r;
                        pixels_Coloring[indexTemp + 1] = selectedColor.g;
                        pixels_Coloring[indexTemp + 2] = selectedColor.b;
                        pixels_Coloring[indexTemp + 3] = selectedColor.a;
                    }
                    ((Texture2D)rawImg_Coloring.texture).LoadRawTextureData(pixels_Coloring);
                    ((Texture2D)rawImg_Coloring.texture).Apply();

                    //标注该部分已被着色
                    part.isColored = true;
                    coloredPartCount += 1;
                    remainPartCount -= 1;

                    // Once the last part of this color is painted, the selection is cleared and
                    // its button returns to the pool, which removes it from the palette.
                    if (remainPartCount <= 0)
                    {
                        selectedColorId = 0;
                        selectedColor = new Color();
                        selectedColorBtnGameObject.transform.localScale = Vector3.one;
                        globalControl.UnSpawn(selectedColorBtnGameObject);
                    }

                    text_RemaingPart.text = remainPartCount.ToString();
                    text_ColoringProgress.text = string.Format("{0}%", Mathf.FloorToInt(coloredPartCount * 1f / currentTextureInfo.PartsList.Count * 100));
                    img_ColoringProgress.fillAmount = coloredPartCount * 1f / currentTextureInfo.PartsList.Count;
                    // The history gets the new percentage text and the part id. These reach
                    // storage only when Save runs.
                    currentHistoricalObject.SetColoringProgress(text_ColoringProgress.text);
                    currentHistoricalObject.List_HistoricalColoring.Add(part.PartId);

                    break;
                }
            }

            // The fill reaches exactly 1 only when coloredPartCount equals the part count, which
            // starts the completion sequence.
            if (img_ColoringProgress.fillAmount != 1) return;
            StartCoroutine(ColoringCompleted());//着色完成
        }

        private IEnumerator ColoringCompleted()
        {
            // Input is blocked for the rest of the sequence. The board is then eased back to the
            // origin and scale one.
            globalControl.ShowInt(0);
            canvasGroup.blocksRaycasts = false;
            yield return new WaitForEndOfFrame();
            Vector2 lastPos = ((RectTransform)coloringBoard).anchoredPosition;
            // Speed is the start distance over 30 frames at the current frame time, so each frame
            // moves about one thirtieth of it. For example, a distance of 300 moves 10 per frame.
            // Motion follows a fixed direction from the start, and the last step snaps to the
            // target.
            float posSpeed = (lastPos - Vector2.zero).magnitude / (30 * Time.deltaTime);
            Vector3 lastScale = coloringBoard.localScale;
            float scaleSpeed = (lastScale - Vector3.one).magnitude / (30 * Time.deltaTime);
            while (((RectTransform)coloringBoard).anchoredPosition != Vector2.zero || coloringBoard.localScale != Vector3.one)
            {
                if ((((RectTransform)coloringBoard).anchoredPosition - Vector2.zero).magnitude <= posSpeed * Time.deltaTime)
                {
                    ((RectTransform)coloringBoard).anchoredPosition = Vector2.zero;
                }
                else
                {
                    ((RectTransform)coloringBoard).anchoredPosition += (Vector2.zero - lastPos).normalized * posSpeed * Time.deltaTime;
                }
                if ((coloringBoard.localScale - Vector3.one).magnitude <= scaleSpeed * Time.deltaTime)
                {
                    coloringBoard.localScale = Vector3.one;
                }
                else
                {
                    coloringBoard.localScale += (Vector3.one - lastScale).normalized * scaleSpeed * Time.deltaTime;
                }
                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForSeconds(.15f);
            // Plays the completion particles for three seconds before saving and leaving.
            transform.Find("effects_Completed").gameObject.SetActive(true);
            transform.Find("effects_Completed/ effects").GetComponent<ParticleSystem>().Play();
            yield return new WaitForSeconds(3);

            transform.Find("effects_Completed/ effects").GetComponent<ParticleSystem>().Stop();
            transform.Find("effects_Completed").gameObject.SetActive(false);

            Save();
            //完成时保存textureInfo临时变量和图片临时变量
            TextureInfo textureInfo = currentTextureInfo;
            HistoricalObject historicalObject = currentHistoricalObject;
            Texture2D lineDraftTex = globalControl.GetSelectedLineDarft();
            uIManager.PopPanel();
            globalControl.SetSelectedTextureInfo(textureInfo);
            globalControl.SetSelectedHistoricalObject(historicalObject);
            globalControl.SetSelectedLineDarft(lineDraftTex);
            uIManager.PushPanel(PanelType.CompletedPanel);
        }

        private void Save()
        {
            // Nothing is written when there is no history object or no colored part recorded.
            // Otherwise the history JSON and the coloring texture are saved under the picture's
            // TextureInfoName.
            if (currentHistoricalObject == null) return;
            if (currentHistoricalObject.List_HistoricalColoring.Count <= 0) return;

            currentHistoricalObject.UpdateStorageTime();
            string json = LitJson.JsonMapper.ToJson(currentHistoricalObject);
            globalControl.SaveHistoricalObject(currentHistoricalObject.TextureInfoName, json);
            globalControl.SaveHistoricalColoring(currentHistoricalObject.TextureInfoName, rawImg_Coloring.texture as Texture2D);
        }

        private IEnumerator FindPart()
        {
            // btn_FindPart lies outside canvasGroup, so a hint already moving the board is checked here.
            if (!canvasGroup.blocksRaycasts) yield break;
            if (selectedColorId == 0 || selectedColor == new Color()) yield break;
            if (currentHistoricalObject.NumberOfPrompts <= 0) yield break;

            // One prompt is spent and the counter text updated before the target part is chosen.
            currentHistoricalObject.SetNumberOfPrompts(currentHistoricalObject.NumberOfPrompts - 1);
            text_NumberOfPrompts.text = currentHistoricalObject.NumberOfPrompts.ToString();

            Part targetPart = null;
            // Without a break, the last uncolored part in the selected color's list becomes the
            // target.
            foreach (var part in dict_DigitalPart[selectedColorId])
            {
                if (part.isColored) continue;
                targetPart = part;
            }
            if (targetPart == null) yield break;

            canvasGroup.blocksRaycasts = false;

            //调整缩放偏移量
            float scaleFactor = Mathf.Clamp((targetPart.PartWidth > targetPart.PartHeight) ?
                (Screen.width * .8f / targetPart.PartWidth) : (Screen.height * .8f / targetPart.PartHeight), 1, scaleMax);

            Vector2 lastPos = ((RectTransform)coloringBoard).anchoredPosition;
            float clamper = ((RectTransform)coloringBoard).sizeDelta.x * (scaleFactor - 1) / 2;
            // Moves the part's center to the board center by negating its offset from the center
            // and multiplying by the scale. For a 1024 board, start (600,300), width 100, height
            // 50 and scale 8.64, the center (650,325) is offset (138,-187), giving (-1192.32,
            // 1615.68). This is within the clamp of 1024 * 7.64 / 2 = 3911.68.
            Vector2 tempPos = (Vector2.zero - new Vector2(targetPart.PartStartPoint.x + targetPart.PartWidth / 2 - ((RectTransform)coloringBoard).sizeDelta.x / 2f,
            targetPart.PartStartPoint.y + targetPart.PartHeight / 2 - ((RectTransform)coloringBoard).sizeDelta.y / 2f)) * scaleFactor;
            Vector2 targetPos = new Vector2(Mathf.Clamp(tempPos.x, -clamper, clamper),
                Mathf.Clamp(tempPos.y, -clamper, clamper));
            // Same thirty-frame pacing as ColoringCompleted. Input stays blocked until both
            // position and scale reach their targets.
            float posSpeed = (lastPos - targetPos).magnitude / (30 * Time.deltaTime);
            Vector3 lastScale = coloringBoard.localScale;
            Vector3 targetScale = new Vector3(scaleFactor, scaleFactor, 1);
            float scaleSpeed = (lastScale - targetScale).magnitude / (30 * Time.deltaTime);
            while (((RectTransform)coloringBoard).anchoredPosition != targetPos || coloringBoard.localScale != targetScale)
            {
                if ((((RectTransform)coloringBoard).anchoredPosition - targetPos).magnitude <= posSpeed * Time.deltaTime)
                {
                    ((RectTransform)coloringBoard).anchoredPosition = targetPos;
                }
                else
                {
                    ((RectTransform)coloringBoard).anchoredPosition += (targetPos - lastPos).normalized * posSpeed * Time.deltaTime;
                }
                if ((coloringBoard.localScale - targetScale).magnitude <= scaleSpeed * Time.deltaTime)
                {
                    coloringBoard.localScale = targetScale;
                }
                else
                {
                    coloringBoard.localScale += (targetScale - lastScale).normalized * scaleSpeed * Time.deltaTime;
                }
                yield return new WaitForEndOfFrame();
            }

            canvasGroup.blocksRaycasts = true;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // The press position is stored for tap detection in OnPointerUp. The offset between
            // the board and the pointer lets OnDrag move the board without jumping.
            if (eventData.pointerCurrentRaycast.gameObject != coloringBoard.gameObject) return;

            oneFingerDrag = true;
            pointerDownPos = eventData.position;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(GameObject.Find("Canvas").transform as RectTransform, eventData.position, Camera.main, out Vector2 localPos);
            oneFingerDragOffset = ((RectTransform)coloringBoard).anchoredPosition - localPos;

            // A pointerId of 1 is taken as the second finger, and touches 0 and 1 are then read to
            // find the pinch center.
            if (eventData.pointerId == 1)
            {
                twoFingerDrag = true;
                Vector2 twoFingerCenter = new Vector2((Input.GetTouch(0).position.x + Input.GetTouch(1).position.x) / 2, (Input.GetTouch(0).position.y + Input.GetTouch(1).position.y) / 2);
                RectTransformUtility.ScreenPointToLocalPointInRectangle(GameObject.Find("Canvas").transform as RectTransform, twoFingerCenter, Camera.main, out Vector2 localPos1);
                // The offset is divided by the current scale so Update can multiply it by the
                // scale at each frame.
                twoFingerDragOffset = (((RectTransform)coloringBoard).anchoredPosition - localPos1) / coloringBoard.localScale.x;
            }
        }

        /// <summary>
        /// Any release on the board ends dragging. It counts as a tap only if the pointer moved 20
        /// pixels or less, so a release 12 right and 16 up from the press (distance 20) still
        /// colors.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.pointerCurrentRaycast.gameObject != coloringBoard.gameObject) return;

            oneFingerDrag = false;
            twoFingerDrag = false;
            if (Vector2.Distance(pointerDownPos, eventData.position) > 20f) return;

            DoColor();
        }
        public void OnDrag(PointerEventData eventData)
        {
            // Dragging needs the press to have started on the board and no pinch to have taken
            // over.
            if (eventData.pointerCurrentRaycast.gameObject != coloringBoard.gameObject) return;
            if (!oneFingerDrag) return;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(GameObject.Find("Canvas").transform as RectTransform, eventData.position, Camera.main, out Vector2 localPos);
            // At scale 1 the bound is 0, so the board can only be panned once zoomed in.
            float widthRatio = ((RectTransform)coloringBoard).sizeDelta.x * (((RectTransform)coloringBoard).localScale.x - 1) / 2;
            ((RectTransform)coloringBoard).anchoredPosition = new Vector2(Mathf.Clamp(oneFingerDragOffset.x + localPos.x, -widthRatio, widthRatio),
                Mathf.Clamp(oneFingerDragOffset.y + localPos.y, -widthRatio, widthRatio));
        }

        /// <summary>
        /// Saves when the application quits so progress made since the last save is written.
        /// </summary>
        private void OnApplicationQuit()
        {
            Save();
        }
    }
}
