/*
 * Turns server and saved JSON into game objects using LitJson. Album and image parsing merge new
 * entries into existing collections and skip names already present, so the same JSON can be parsed
 * again without creating duplicates. ParseImagesData also lays out the album's two scroll views.
 * It orders items with new ones first, works out each item's position in a horizontal strip and in
 * a two-column grid, and sizes both scroll contents to fit.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace DigitalColoring
{
    /// <summary>
    /// Json解析管理器
    /// </summary>
    public class JsonParserManager : BaseManager
    {

        public JsonParserManager(GlobalControl globalControl)
            : base(globalControl)
        {

        }
        /// <summary>
        /// 初始化（在Awake）中调用
        /// </summary>
        public override void Awake()
        {
            base.Awake();
        }
        /// <summary>
        /// 初始化（在Start）中调用
        /// </summary>
        public override void Start()
        {
            base.Start();
        }
        /// <summary>
        /// 初始化（在Update）中调用
        /// </summary>
        public override void Update()
        {
            base.Update();
        }
        public void ParseAlbumData(string json, Dictionary<string, Album> dict_Album)
        {
            // Expects an AlbumCategory array whose items carry name and folder strings. Every
            // album parsed here is marked Normal.
            JsonData data = JsonMapper.ToObject(json);
            //遍历 服务器整个Json数据 找专辑部分信息
            foreach (JsonData item in data["AlbumCategory"])
            {
                // Names already in the dictionary are skipped, so repeated calls add only albums
                // that are new.
                if (dict_Album.ContainsKey(item["name"].ToString()))
                {
                    continue;
                }
                Album album = new Album(
                    AlbumCategory.Normal,
                    item["name"].ToString(),
                    item["folder"].ToString()
                    );
                dict_Album.Add(album.albumName, album);
            }
        }
        public void ParseImagesData(string json, Album album)
        {
            // Expects TextureItems entries that have a name string and boolean isLock and isNew
            // fields.
            JsonData data = JsonMapper.ToObject(json);
            //遍历 服务器整个Json数据 找图片部分信息
            foreach (JsonData item in data["TextureItems"])
            {
                if (album.Dict_TextureItem.ContainsKey(item["name"].ToString()))
                {
                    continue;
                }
                TextureItem textureItem = new TextureItem(
                    album.albumName,
                    album.albumFolderName,
                    item["name"].ToString(),
                    (bool)item["isLock"],
                    (bool)item["isNew"],
                    album.Main_Scroll_AlbumChildren.content,
                    album.All_Scroll_AlbumChildren.content
                    );
                album.Dict_TextureItem.Add(textureItem.textureInfoName, textureItem);
                // New items are inserted at the front, so a later new item comes before an earlier
                // one: JSON order A(new), B, C(new) gives C, A, B.
                if (textureItem.isNew)
                {
                    album.List_TextureInfoName.Insert(0, textureItem.textureInfoName);
                    continue;
                }
                album.List_TextureInfoName.Add(textureItem.textureInfoName);

            }
            //借用textureItem预设体计算每项在两个滚动视图中的位置
            foreach (var item in album.List_TextureInfoName)
            {
                // The index is the item's place in display order. Entries are unique, because each
                // is added only together with a new dictionary key. Positions are recomputed for
                // every name, including names added by earlier calls. In the main strip x = 220 +
                // index*430, so index 2 sits at 1080.
                int index = album.List_TextureInfoName.IndexOf(item);
                Vector2 pos_Main = new Vector2(220 + index * 430, 0);
                //main滚动 计算位置
                GameObject go = globalControl.Spawn("SelectionPrefabs/item_Texture", album.Main_Scroll_AlbumChildren.content);
                (go.transform as RectTransform).anchorMin = TextureItem.main_anchors;
                (go.transform as RectTransform).anchorMax = TextureItem.main_anchors;
                (go.transform as RectTransform).anchoredPosition = pos_Main;
                // A pooled prefab is placed with the item's anchors only to convert the anchored
                // position into a local position within that content. It is then returned to the
                // pool.
                Vector3 pos_local_Main = (go.transform as RectTransform).localPosition;
                globalControl.UnSpawn(go);

                // Two-column grid: index 3 falls in column 1, row 1, giving (800, -800); index 4
                // starts row 2 at (280, -1320).
                Vector2 pos_All = new Vector2(280 + (index % 2) * 520, -(280 + (index / 2) * 520));
                //all滚动 计算位置
                GameObject go_All = globalControl.Spawn("SelectionPrefabs/item_Texture", album.All_Scroll_AlbumChildren.content);
                (go_All.transform as RectTransform).anchorMin = TextureItem.all_anchors;
                (go_All.transform as RectTransform).anchorMax = TextureItem.all_anchors;
                (go_All.transform as RectTransform).anchoredPosition = pos_All;
                Vector3 pos_local_All = (go_All.transform as RectTransform).localPosition;
                globalControl.UnSpawn(go_All);

                TextureItem textureItem = album.Dict_TextureItem[item];
                textureItem.SetTextureItemPosition(pos_Main, pos_local_Main, pos_All, pos_local_All);


            }
            // The strip width is 40 of padding plus n items and n-1 gaps.
            album.Main_Scroll_AlbumChildren.content.sizeDelta = new Vector2(40 + album.Dict_TextureItem.Count * TextureItem.main_Size + (album.Dict_TextureItem.Count - 1) * TextureItem.main_Spacing, album.Main_Scroll_AlbumChildren.content.sizeDelta.y);
            // The grid height uses rows = ceil(n/2). For n=5 that is 3 rows, so 60 + 3 sizes + 2
            // spacings; n=4 gives 2 rows.
            album.All_Scroll_AlbumChildren.content.sizeDelta = new Vector2(album.All_Scroll_AlbumChildren.content.sizeDelta.x, album.Dict_TextureItem.Count % 2 == 0 ? 60 + album.Dict_TextureItem.Count / 2 * TextureItem.all_Size + (album.Dict_TextureItem.Count / 2 - 1) * TextureItem.all_Spacing : 60 + (album.Dict_TextureItem.Count / 2 + 1) * TextureItem.all_Size + (album.Dict_TextureItem.Count / 2 + 1 - 1) * TextureItem.all_Spacing);
        }
        /// <summary>
        /// 解析TextureInfo
        /// </summary>
        public TextureInfo ParseTextureInfo(string json)
        {
            return JsonMapper.ToObject<TextureInfo>(json);
        }
        /// <summary>
        /// 解析TextureInfo
        /// </summary>
        public void ParseTextureInfoAsyn(string json,Action<TextureInfo> callBack)
        {
            // Only the call is deferred to the end of the frame; the parsing itself still runs
            // synchronously on the main thread.
            globalControl.StartCoroutine(ParseTextureInfoAsynIEnumerator(json, callBack));
        }
        private IEnumerator ParseTextureInfoAsynIEnumerator(string json, Action<TextureInfo> callBack)
        {
            yield return new WaitForEndOfFrame();
            callBack.Invoke(ParseTextureInfo(json));
        }
        /// <summary>
        /// 解析HistoricalObject
        /// </summary>
        public HistoricalObject ParseHistoricalObject(string json)
        {
            return JsonMapper.ToObject<HistoricalObject>(json);
        }
    }
}
