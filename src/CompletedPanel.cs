/*
 * Shows a finished coloring by replaying its saved part colors onto a blank RGBA texture laid over
 * the line draft, and offers save, share, next picture and back. On enter, DisplayProcess reads
 * the selected texture info, history and line draft from globalControl and starts a coroutine.
 * That coroutine reconciles the history's part ids with the texture's parts, paints one part at a
 * time, and re-saves the history if the two differed. isDisplayed turns true only when painting
 * ends, and the save and share coroutines wait on it before capturing the screen area under the
 * line draft. NextPicture loads the histories of the album's other unlocked pictures, picks the
 * least colored one not at "100%", fetches its line draft and texture info, then pops this panel
 * and pushes the game panel.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DigitalColoring
{
	public class CompletedPanel : BasePanel
	{
		// 当前绘画缩略图
		RawImage rawImg_LineDraft;
		RawImage rawImg_Coloring;
		Text text_Message;
		TextureInfo selected_TextureInfo;
		HistoricalObject selected_HistoricalObject;
		/// <summary>
		/// RGBA buffer of TexWidth * TexHeight * 4 bytes, kept across the painting loop so each
		/// part's pixels add to the earlier ones; the whole buffer is re-uploaded after every part.
		/// </summary>
		byte[] pixels_coloring;
		// 显示进度协程
		bool isDisplayed;
		/// <summary>
		/// Lets GoBack stop painting part-way; the coroutine sets it back to null when it finishes.
		/// </summary>
		Coroutine DisplayProcessCoroutine;

		/// <summary>
		/// Children are found by fixed paths under this transform, so renaming one in the hierarchy
		/// makes GetComponent fail on a null Transform here.
		/// </summary>
		public override void Awake()
        {
            base.Awake();
			rawImg_LineDraft = transform.Find("Picture/rawImg_LineDraft").GetComponent<RawImage>();
			rawImg_Coloring = transform.Find("Picture/rawImg_Coloring").GetComponent<RawImage>();
			text_Message = transform.Find("text_Message").GetComponent<Text>();
			Button btn_saveAsPicture = transform.Find("btn_SaveAsPicture").GetComponent<Button>();
			btn_saveAsPicture.onClick.AddListener(SaveAsPicture);
			Button btn_share = transform.Find("btn_Share").GetComponent<Button>();
			btn_share.onClick.AddListener(Share);
			Button btn_next = transform.Find("btn_NextPicture").GetComponent<Button>();
			btn_next.onClick.AddListener(NextPicture);
			Button btn_backBtn = transform.Find("btn_GoBack").GetComponent<Button>();
			btn_backBtn.onClick.AddListener(GoBack);
        }

        /// <summary>
        /// Painting restarts on every entry; banner ads are added here and on resume, and removed
        /// on pause and exit.
        /// </summary>
        public override void OnEnter()
		{
			base.OnEnter();
			DisplayProcess();
			text_Message.gameObject.SetActive(false);
			globalControl.AddBannerAds();
		}

		public override void OnPause()
		{
			base.OnPause();
			globalControl.RemoveBannerAds();
		}

		public override void OnResume()
		{
			base.OnResume();
			globalControl.AddBannerAds();
		}

		public override void OnExit()
		{
			base.OnExit();
			globalControl.RemoveBannerAds();
		}

		/// <summary>
		/// Drops this panel's references to the textures, texture info, history and pixel buffer
		/// before UnloadUnusedAssets, so those objects are no longer held by this panel.
		/// </summary>
		public override void RecyclingResources()
		{
			base.RecyclingResources();
			rawImg_LineDraft.texture = null;
			rawImg_Coloring.texture = null;
			selected_TextureInfo = null;
			selected_HistoricalObject = null;
			pixels_coloring = null;
			// 回收gameFieldManager资源
			globalControl.GameFieldManagerClear();
			Resources.UnloadUnusedAssets();
		}

		public override void GoBack()
		{
			base.GoBack();
			// Returns early when the panel is hidden or not taking input; NextPicture turns
			// blocksRaycasts off, which is why its failure paths turn it back on before calling
			// GoBack.
			if (canvasGroup.alpha == 0 || !canvasGroup.blocksRaycasts)
				return;
			// 停止协程
			if (DisplayProcessCoroutine!=null)
            {
				StopCoroutine(DisplayProcessCoroutine);
				DisplayProcessCoroutine = null;
            }
			// 关闭界面
			uIManager.PopPanel();
		}

		/// <summary>
		/// ParseParts must run before the coroutine starts, because the coroutine reads PartsList
		/// and each part's pixels; for a 512x512 texture the buffer is 1,048,576 bytes.
		/// </summary>
		void DisplayProcess()
		{
			isDisplayed = false;
			selected_TextureInfo = globalControl.GetSelectedTextureInfo();
			selected_HistoricalObject = globalControl.GetSelectedHistoricalObject();
			pixels_coloring = new byte[selected_TextureInfo.TexWidth * selected_TextureInfo.TexHeight * 4];
			rawImg_LineDraft.texture = globalControl.GetSelectedLineDarft();
			rawImg_Coloring.texture = new Texture2D(selected_TextureInfo.TexWidth, selected_TextureInfo.TexHeight, TextureFormat.RGBA32, false);
			selected_TextureInfo.ParseParts();
			DisplayProcessCoroutine = StartCoroutine(DisplayProcessIEnumerator());
		}

		IEnumerator DisplayProcessIEnumerator()
        {
			// 检查历史记录
			bool isResave = selected_HistoricalObject.List_HistoricalColoring.Count != selected_TextureInfo.PartsList.Count;
			if (isResave)
            {
				// A shorter history gets every missing part id appended, so the finished picture
				// shows all parts; a longer one has the ids of unknown parts removed in a second
				// pass, not while iterating.
				if (selected_HistoricalObject.List_HistoricalColoring.Count < selected_TextureInfo.PartsList.Count)
                {
					// 增加
					foreach (var part in selected_TextureInfo.PartsList)
                    {
						if (selected_HistoricalObject.List_HistoricalColoring.Contains(part.PartId))
							continue;
						selected_HistoricalObject.List_HistoricalColoring.Add(part.PartId);
					}
                }
				else
                {
					// 删除
					List<int> list_historicalToBeDelete = new List<int>();
					foreach (var historicalId in selected_HistoricalObject.List_HistoricalColoring)
					{
						if (selected_TextureInfo.ContainsPartId(historicalId))
							continue;
						list_historicalToBeDelete.Add(historicalId);
					}
					if (list_historicalToBeDelete.Count>0)
                    {
						Debug.Log("历史记录与当前textureinfo存在不匹配");
						foreach (var delete in list_historicalToBeDelete)
						{
							selected_HistoricalObject.List_HistoricalColoring.Remove(delete);
						}
						list_historicalToBeDelete.Clear();
						list_historicalToBeDelete = null;
					}
				}
			}
			// 等待渲染完毕
			yield return new WaitForEndOfFrame();
			// 加载历史记录并渲染
			foreach (int partId in selected_HistoricalObject.List_HistoricalColoring)
			{
				// Linear search for the part with this id; history ids with no matching part are
				// skipped.
				Part part = null;
				foreach (var p in selected_TextureInfo.PartsList)
                {
					if (p.PartId.Equals(partId))
                    {
						part = p;
						break;
					}
				}
				if (part == null)
					continue;
				// 等待渲染完毕
				yield return new WaitForEndOfFrame();
				// After all of a part's pixels are written, the full buffer is loaded into the
				// texture and applied, and a frame passes, so parts appear one by one.
				foreach (var item in part.PixelsVectors)
				{
					// Row-major byte offset: with TexWidth 512, pixel (x 3, y 2) gives (2 * 512 +
					// 3) * 4 = 4108, and bytes 4108 to 4111 get r, g, b, a.
					int current = (item.y * selected_TextureInfo.TexWidth + item.x) * 4;
					pixels_coloring[current] = part.PartColor.r;
					pixels_coloring[current + 1] = part.PartColor.g;
					pixels_coloring[current + 2] = part.PartColor.b;
					pixels_coloring[current + 3] = part.PartColor.a;
				}
				(rawImg_Coloring.texture as Texture2D).LoadRawTextureData(pixels_coloring);
				(rawImg_Coloring.texture as Texture2D).Apply();
				// 等待渲染完毕
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForEndOfFrame();
			// Only a reconciled history is written back: the storage time is updated, the object
			// is serialized with JsonMapper, and both the JSON and the painted texture are saved
			// under TextureInfoName.
			if (isResave)
            {
				Debug.Log("重新保存历史记录");
				selected_HistoricalObject.UpdateStorageTime();
				var historicalJson = JsonMapper.ToJson(selected_HistoricalObject);
				globalControl.SaveHistoricalObject(selected_HistoricalObject.TextureInfoName, historicalJson);
				globalControl.SaveHistoricalColoring(selected_HistoricalObject.TextureInfoName, rawImg_Coloring.texture as Texture2D);
			}
			// 加载完成
			isDisplayed = true;
			DisplayProcessCoroutine = null;

        }

		/// <summary>
		/// Each tap starts its own coroutine.
		/// </summary>
		void SaveAsPicture()
		{
			StartCoroutine(SaveAsPictureIEnumerator());
		}

		IEnumerator SaveAsPictureIEnumerator()
		{
			// ReadPixels reads the current screen buffer, so the capture waits for the end of the
			// frame, when rendering is complete.
			yield return new WaitForEndOfFrame();
			text_Message.gameObject.SetActive(true);
			text_Message.text = "保存中...";
			// Waits until every part has been painted so the capture shows the whole coloring.
			while (!isDisplayed)
            {
				yield return new WaitForEndOfFrame();
            }
			Rect rect = new Rect();
			Vector3[] corners = new Vector3[4];
			(rawImg_LineDraft.transform as RectTransform).GetWorldCorners(corners);
			// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corner 0
			// gives the origin and corners 2 and 1 give width and height; bottom-left (100, 200)
			// and top-right (620, 720) give a 520x520 rect at (100, 200).
			Vector2 rectPos = new Vector2(Camera.main.WorldToScreenPoint(corners[0]).x, Camera.main.WorldToScreenPoint(corners[0]).y);
			Vector2 rectSize = new Vector2(Camera.main.WorldToScreenPoint(corners[2]).x-Camera.main.WorldToScreenPoint(corners[0]).x, Camera.main.WorldToScreenPoint(corners[1]).y-Camera.main.WorldToScreenPoint(corners[0]).y);
			rect.position = rectPos;
			rect.size = rectSize;
			// RGB24 keeps no alpha, and the float size is truncated to whole pixels.
			Texture2D tex = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, true);
			tex.ReadPixels(rect, 0, 0, false);
			tex.Apply();
			// The default target is persistentDataPath with a time-stamped name such as
			// 20240105_093007.png.
			string folder = Application.persistentDataPath;
			System.DateTime currentDateTime = System.DateTime.Now;
			// Date parts are zero-padded, so saves in different seconds never share a name.
			string fileNameByDate = currentDateTime.Year.ToString() + currentDateTime.Month.ToString("00") + currentDateTime.Day.ToString("00") + "_" + currentDateTime.Hour.ToString("00") + currentDateTime.Minute.ToString("00") + currentDateTime.Second.ToString("00");
			string fullName = Path.Combine(Application.persistentDataPath, fileNameByDate + ".png");
			bool isError = false;
			try
			{
				// On Android the file goes into a subfolder of the folder returned by the Java
				// helper, created if it does not exist.
				if (Application.platform == RuntimePlatform.Android)
				{
					folder = Path.Combine(ReturnGalleryFolder(), "填色画册");
					fullName = Path.Combine(folder, fileNameByDate + ".png");
					if (!Directory.Exists(folder))
					{
						Directory.CreateDirectory(folder);
					}
				}
				// Any exception from creating the folder, writing or refreshing the gallery is
				// caught and shown as a failure message asking for storage permission; either
				// message stays for one second.
				File.WriteAllBytes(fullName, tex.EncodeToPNG());
				RefreshGalleryFolder(fullName);
			}
			catch (Exception)
			{
				isError = true;
			}
			text_Message.text = isError ? "保存失败，请授予储存权限，然后重试！" : "保存成功！";
			yield return new WaitForSeconds(1);
			text_Message.gameObject.SetActive(false);
		}

		void Screenshot()
		{

        }

		void Share() 
		{
			StartCoroutine(ShareIEnumerator());
		}
		
		/// <summary>
		/// Captures the screen the same way as SaveAsPicture, but always writes to one fixed file
		/// name, overwriting the last share, then hands that path to ShareScreenshot.
		/// </summary>
		IEnumerator ShareIEnumerator()
        {
			yield return new WaitForEndOfFrame();
			text_Message.gameObject.SetActive(true);
			text_Message.text = "等待分享...";
			while (!isDisplayed)
			{
				yield return new WaitForEndOfFrame();
			}
			Rect rect = new Rect();
			Vector3[] corners = new Vector3[4];
			(rawImg_LineDraft.transform as RectTransform).GetWorldCorners(corners);
			Vector2 rectPos = new Vector2(Camera.main.WorldToScreenPoint(corners[0]).x, Camera.main.WorldToScreenPoint(corners[0]).y);
			Vector2 rectSize = new Vector2(Camera.main.WorldToScreenPoint(corners[2]).x - Camera.main.WorldToScreenPoint(corners[0]).x, Camera.main.WorldToScreenPoint(corners[1]).y - Camera.main.WorldToScreenPoint(corners[0]).y);
			rect.position = rectPos;
			rect.size = rectSize;
			Texture2D tex = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, true);
			tex.ReadPixels(rect, 0, 0, false);
			tex.Apply();
			string fullName = Path.Combine(Application.persistentDataPath, "shareImage.png");
			File.WriteAllBytes(fullName, tex.EncodeToPNG());
			ShareScreenshot(fullName);
			text_Message.gameObject.SetActive(false);
		}

		/// <summary>
		/// Input is blocked for the whole asynchronous lookup, and every path that gives up turns
		/// it back on before GoBack.
		/// </summary>
		void NextPicture()
		{
			// 阻止当前raycast系列的事件（修复了自动打开下一张的漏洞）
			canvasGroup.blocksRaycasts = false;
			// 获取专辑信息
			Dictionary<string, Album> AlbumDict = globalControl.GetAlbumDict();
			Album targetAlbum;
			var find = AlbumDict.TryGetValue(selected_HistoricalObject.AlbumName, out targetAlbum);
			if (!find)
            {
				canvasGroup.blocksRaycasts = true;
				GoBack();
				return;
            }
			// 获取所有解锁的textureinfopath
			List<string> LoadedTextureInfoPaths = targetAlbum.Dict_TextureItem.Keys.ToList();
			foreach (var item in targetAlbum.Dict_TextureItem)
			{
				if (item.Value.isLock)
				{
					if (!GlobalControl.UnlockedImages.Contains(item.Value.textureInfoName))
					{
						LoadedTextureInfoPaths.Remove(item.Value.textureInfoName);
					}
				}
			}
			// 移除当前的
			LoadedTextureInfoPaths.Remove(selected_HistoricalObject.TextureInfoName);
			// 获取所有image的历史记录
			globalControl.LoadAlbumAllTextureItemHistoricalObject(LoadedTextureInfoPaths.ToArray(), LoadAlbumAllTextureItemHistoricalObjectCallBack);
		}

		/// <summary>
		/// Receives the loaded histories as JSON strings keyed by texture info name.
		/// </summary>
		void LoadAlbumAllTextureItemHistoricalObjectCallBack(Dictionary<string,string> dict_texHistorical)
        {
			// 初始化
			List<HistoricalObject> list_historical = new List<HistoricalObject>();
			// 循环遍历，将未存储的记录补充
			foreach (var item in dict_texHistorical)
            {
				// An empty value means no saved history, so a new HistoricalObject is built from
				// the key and the current album and folder names.
				if (string.IsNullOrEmpty(item.Value))
				{
					list_historical.Add(new HistoricalObject(selected_HistoricalObject.AlbumName, item.Key, selected_HistoricalObject.TextureInfoFolderName));
					continue;
				}
				var h = GlobalControl.Instance.ParseHistoricalObject(item.Value);
				list_historical.Add(h);
			}
			// 额外处理一个从未被填色过的值
			HistoricalObject historical = null;
			// 优先查找从未填色过的值
			list_historical.Sort((HistoricalObject left, HistoricalObject right) =>
			{
				if (left.List_HistoricalColoring.Count < right.List_HistoricalColoring.Count)
					return -1;
				else if (left.List_HistoricalColoring.Count == right.List_HistoricalColoring.Count)
					return 0;
				else
					return 1;
			});
			foreach (var item in list_historical)
            {
				// A null ColoringProgress counts as not finished; the first picture not at "100%"
				// is chosen.
				if (item.ColoringProgress!=null&&item.ColoringProgress.Equals("100%"))
                {
					continue;
                }
				historical = item;
				break;
            }
			// 不存在这种值
			if (historical == null)
            {
				canvasGroup.blocksRaycasts = true;
				GoBack();
				return;
            }
			// 查找到该值，则清除textureItem历史记录（因为即将播放）
			globalControl.GetAlbumDict()[historical.AlbumName].Dict_TextureItem[historical.TextureInfoName].ClearHistoricalObject();
			// 下面开始播放
			StartCoroutine(PlayGameIEnumerator(historical));
		}

		/// <summary>
		/// Loads the line draft, then the texture info, polling each frame for the callback to set
		/// a result; an error flag restores input and leaves the panel.
		/// </summary>
		IEnumerator PlayGameIEnumerator(HistoricalObject historicalObject)
        {
			yield return new WaitForEndOfFrame();
			// 获取需要的内容
			// 线稿（从本地/服务器）
			string path_localTexture2d = $"Album/{historicalObject.TextureInfoFolderName}/LineDraft/{historicalObject.TextureInfoName}";
			string path_serverTexture2d = $"https://coloring-assets.example/TextureInfoFolder_v2/{historicalObject.TextureInfoFolderName}/LineDraft/{historicalObject.TextureInfoName}.png";
			Texture2D linedraft = null;
			bool isError = false;
			globalControl.LoadLineDarft(path_localTexture2d, path_serverTexture2d, (string error, Texture2D texture2d) => {
				if (!string.IsNullOrEmpty(error))
                {
					isError = true;
					Debug.LogError(error);
					return;
				}
				linedraft = texture2d;
			});
			while (linedraft == null)
            {
                if (isError)
                {
					canvasGroup.blocksRaycasts = true;
					GoBack();
					yield break;
                }
				yield return new WaitForEndOfFrame();
            }
			// textureinfo(json)（从本地/服务器）
			string path_Local = $"Album/{historicalObject.TextureInfoFolderName}/Json/{historicalObject.TextureInfoName}";
			string path_Server = $"https://coloring-assets.example/TextureInfoFolder_v2/{historicalObject.TextureInfoFolderName}/Json/{historicalObject.TextureInfoName}.json";
			TextureInfo textureInfo = null;
			globalControl.LoadTextureInfo(path_Local, path_Server,(string error,string textureinfoJson)=> {
				if (!string.IsNullOrEmpty(error))
				{
					isError = true;
					Debug.LogError(error);
					return;
				}
				textureInfo = globalControl.ParseTextureInfo(textureinfoJson);
			});
			while (textureInfo == null)
            {
				if (isError)
				{
					canvasGroup.blocksRaycasts = true;
					GoBack();
					yield break;
				}
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForEndOfFrame();
			PlayGame(textureInfo, historicalObject, linedraft);
		}

		/// <summary>
		/// Input must be restored before GoBack, or GoBack returns early and this panel stays open;
		/// the selections are set before PushPanel so the game panel can read them.
		/// </summary>
		void PlayGame(TextureInfo textureInfo, HistoricalObject historicalObject,Texture2D lineDarft)
        {
			// 恢复射线
			canvasGroup.blocksRaycasts = true;
			// 关闭界面
			GoBack();
			// 显示Loading界面
			globalControl.GetLoadingItem().ShowLoading();
			// TextureInfo、historicalObject、lineDarft数据准备
			globalControl.SetSelectedTextureInfo(textureInfo);
			globalControl.SetSelectedHistoricalObject(historicalObject);
			globalControl.SetSelectedLineDarft(lineDarft);
			// 加载gamepanel
			uIManager.PushPanel(PanelType.GamePanel);
		}

		/// <summary>
		/// Calls a Java helper plugin through the Unity activity to get the gallery folder; off
		/// Android it returns an empty string.
		/// </summary>
		string ReturnGalleryFolder()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
				{
					AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
					using (AndroidJavaClass jcU = new AndroidJavaClass("com.webelinx.androidutils.Utils"))
					{
						if (jcU != null)
						{
							AndroidJavaObject pluginInstance = jcU.CallStatic<AndroidJavaObject>("CreateInstance");
							pluginInstance.Call("setContext", activity);
							return pluginInstance.Call<string>("returnGalleryFolder");
						}
					}
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Asks the same helper to refresh the gallery for the new file, run on the Android UI
		/// thread through runOnUiThread.
		/// </summary>
		void RefreshGalleryFolder(string path)
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
				{
					AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
					using (AndroidJavaClass jcU = new AndroidJavaClass("com.webelinx.androidutils.Utils"))
					{
						if (jcU != null)
						{
							AndroidJavaObject pluginInstance = jcU.CallStatic<AndroidJavaObject>("CreateInstance");
							pluginInstance.Call("setContext", activity);
							activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
							{
								pluginInstance.Call("RefreshGallery", path);
							}));
						}
					}
				}
			}
		}

		void ShareScreenshot(string destination)
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
				AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
				intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
				AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
				AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + destination);
				intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
				intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), "Check out my new design!");
				intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), "DOLL HOUSE");
				intentObject.Call<AndroidJavaObject>("setType", "image/png");
				AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
				AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, "SHARE IMAGE USING:");
				currentActivity.Call("startActivity", chooser);
			}
		}
	}
}
