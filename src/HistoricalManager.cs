/*
 * Saves, loads and deletes a player's coloring progress on local storage. Each save has a JSON
 * record under Historical/Json and a half-size PNG snapshot under Historical/Picture, both in the
 * app's persistent data path. Every file is named by the MD5 hex of its own full path, so a given
 * texture name always maps to the same file on the same device. Saves and deletes run
 * synchronously; loads run as coroutines on GlobalControl, read files through WWW with file URLs,
 * and deliver results through callbacks at least one frame later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace DigitalColoring
{
    public class HistoricalManager : BaseManager
    {
        public HistoricalManager(GlobalControl globalControl) : base(globalControl)
        {

        }
        public override void Awake()
        {
            base.Awake();
        }
        public override void Start()
        {
            base.Start();
        }
        public override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// 保存历史记录
        /// </summary>
        public void SaveHistoricalObject(string textureInfoName, string json)
        {
            // Hashing the full path (for example the persistent data path followed by
            // /Historical/Json/cat) gives a 32-character lowercase hex file name. Every load and
            // delete must rebuild exactly the same string to find the file.
            string fullName = $"{Application.persistentDataPath}/Historical/Json/{textureInfoName}";
            string md5Name = GetMd5String(fullName);
            string md5FullName = $"{Application.persistentDataPath}/Historical/Json/{md5Name}";

            // The folder is created on the first save. WriteAllText overwrites any earlier record
            // for the same name.
            if (!Directory.Exists($"{Application.persistentDataPath}/Historical/Json/"))
            {
                Directory.CreateDirectory($"{Application.persistentDataPath}/Historical/Json/");
            }
            File.WriteAllText(md5FullName, json);
        }
        /// <summary>
        /// 从本地读取历史记录 若无则返回null
        /// </summary>
        public void LoadHistoricalObject(string textureInfoName, Action<string> callBack)
        {
            globalControl.StartCoroutine(LoadHistoricalObjectIEnumerator(textureInfoName, callBack));
        }
        private IEnumerator LoadHistoricalObjectIEnumerator(string textureInfoName, Action<string> callBack)
        {
            // Waiting until the end of the frame means the callback never runs inside the caller's
            // own call.
            yield return new WaitForEndOfFrame();
            string fullName = $"{Application.persistentDataPath}/Historical/Json/{textureInfoName}";
            string md5Name = GetMd5String(fullName);
            string md5FullName = $"{Application.persistentDataPath}/Historical/Json/{md5Name}";

            // When no record has been saved, the callback gets null rather than an error.
            if (!File.Exists(md5FullName))
            {
                callBack.Invoke(null);
                yield break;
            }
            WWW www = new WWW("file:///" + md5FullName);
            // Polls once per frame until the local read completes.
            while (!www.isDone)
            {
                yield return new WaitForEndOfFrame();
            }
            // A read error is logged and reported as null, the same result as a missing file.
            if (www.error != null)
            {
                Debug.LogError(www.error);
                callBack.Invoke(null);
                www.Dispose();
                yield break;
            }
            callBack.Invoke(www.text);
            www.Dispose();
        }
        public void LoadAlbumAllTextureItemHistoricalObject(string[] textureInfoNames, Action<Dictionary<string, string>> callBack)
        {
            globalControl.StartCoroutine(LoadAlbumAllTextureItemHistoricalObjectIEnumerator(textureInfoNames, callBack));
        }
        /// <summary>
        /// Reads the files one after another, each read taking at least one frame, and calls back
        /// once with all the results.
        /// </summary>
        private IEnumerator LoadAlbumAllTextureItemHistoricalObjectIEnumerator(string[] textureInfoNames, Action<Dictionary<string, string>> callBack)
        {
            yield return new WaitForEndOfFrame();
            Dictionary<string, string> dict_texHistorical = new Dictionary<string, string>();
            foreach (var name in textureInfoNames)
            {
                string fullName = $"{Application.persistentDataPath}/Historical/Json/{name}";
                string md5Name = GetMd5String(fullName);
                string md5FullName = $"{Application.persistentDataPath}/Historical/Json/{md5Name}";
                if (!File.Exists(md5FullName))
                {
                    // A missing file still gets a key with a null value, so the result has an
                    // entry for every requested name. The names must be distinct, because
                    // Dictionary.Add rejects a repeated key.
                    dict_texHistorical.Add(name, null);
                    continue;
                }
                //读取
                WWW www = new WWW("file:///" + md5FullName);
                while (!www.isDone)
                {
                    yield return new WaitForEndOfFrame();
                }
                if (www.error != null)//error不为null有错误
                {
                    Debug.LogError(www.error);
                    dict_texHistorical.Add(name, null);
                    www.Dispose();
                    continue;
                }

                dict_texHistorical.Add(name, www.text);
                www.Dispose();

            }
            yield return new WaitForEndOfFrame();
            callBack.Invoke(dict_texHistorical);
        }
        /// <summary>
        /// 保存涂色中间图
        /// </summary>
        public void SaveHistoricalColoring(string textureInfoName, Texture2D texture2D)
        {
            string fullName = $"{Application.persistentDataPath}/Historical/Picture/{textureInfoName}";
            string md5Name = GetMd5String(fullName);
            string md5FullName = $"{Application.persistentDataPath}/Historical/Picture/{md5Name}";

            if (!Directory.Exists($"{Application.persistentDataPath}/Historical/Picture/"))
            {
                Directory.CreateDirectory($"{Application.persistentDataPath}/Historical/Picture/");
            }
            //使用 减半法则 降低质量 减小体积
            int width_Half = texture2D.width / 2;
            // Integer halving drops an odd pixel: a 1025×800 source becomes 512×400.
            int height_Half = texture2D.height / 2;
            Texture2D texture2D_New = new Texture2D(width_Half, height_Half, TextureFormat.ARGB32,false);
            for (int y = 0; y < height_Half; y++)
            {
                for (int x = 0; x < width_Half; x++)
                {
                    // Sampling at x/width_Half makes u run from 0 to just below 1 (x=511 of 512
                    // gives about 0.998), so bilinear filtering blends neighboring source pixels.
                    // GetPixelBilinear needs the source texture to be readable.
                    Color color = texture2D.GetPixelBilinear((float)x / width_Half, (float)y / height_Half);
                    texture2D_New.SetPixel(x, y, color);
                }
            }
            // Apply commits the set pixels before EncodeToPNG. The temporary copy is destroyed
            // after writing, so only the file remains.
            texture2D_New.Apply();
            File.WriteAllBytes(md5FullName, texture2D_New.EncodeToPNG());
            UnityEngine.Object.Destroy(texture2D_New);
        }
        /// <summary>
        /// 读取涂色中间图 若无则返回null
        /// </summary>
        public void LoadHistoricalColoring(string textureInfoName, Action<Texture2D> callBack)
        {
            globalControl.StartCoroutine(LoadHistoricalColoringIEnumerator(textureInfoName, callBack));
        }
        private IEnumerator LoadHistoricalColoringIEnumerator(string textureInfoName, Action<Texture2D> callBack)
        {
            yield return new WaitForEndOfFrame();
            string fullName = $"{Application.persistentDataPath}/Historical/Picture/{textureInfoName}";
            string md5Name = GetMd5String(fullName);
            string md5FullName = $"{Application.persistentDataPath}/Historical/Picture/{md5Name}";
            if (!File.Exists(md5FullName))
            {
                callBack.Invoke(null);
                yield break;
            }
            //读取

            WWW www = new WWW("file:///" + md5FullName);
            while (!www.isDone)
            {
                yield return new WaitForEndOfFrame();
            }
            if (www.error != null)//error不为null有错误
            {
                Debug.LogError(www.error);
                callBack.Invoke(null);
                www.Dispose();
                yield break;
            }
            // The callback receives a texture decoded from the saved PNG, at half the size of the
            // texture that was originally saved.
            callBack.Invoke(www.texture);
            www.Dispose();
        }
        /// <summary>
        /// 获取32位的MD5的字符串
        /// </summary>
        private string GetMd5String(string fullName)
        {
            // Returns 32 lowercase hex characters, two per hash byte through the x2 format.
            MD5 md5 = MD5.Create();
            var result = md5.ComputeHash(Encoding.UTF8.GetBytes(fullName));
            StringBuilder stringBuilder = new StringBuilder();
            foreach (var item in result)
            {
                stringBuilder.Append(item.ToString("x2"));
            }
            return stringBuilder.ToString();
        }
        /// <summary>
        /// 加载全部的历史记录
        /// </summary>
        public void LoadAllHistorical(Action<List<HistoricalObject>> callBack)
        {
            globalControl.StartCoroutine(LoadAllHistoricalIEnumerator(callBack));
        }
        private IEnumerator LoadAllHistoricalIEnumerator(Action<List<HistoricalObject>> callBack)
        {
            // Waits one fixed-update step before touching the disk.
            yield return new WaitForFixedUpdate();
            string path = $"{Application.persistentDataPath}/Historical/Json/";

            if (!Directory.Exists(path))
            {
                callBack.Invoke(new List<HistoricalObject>());
                yield break;
            }
            DirectoryInfo directoryInfo = new DirectoryInfo(path);
            // Every file in the folder is read regardless of its name, so any file placed there is
            // parsed as a record.
            FileInfo[] files = directoryInfo.GetFiles();
            List<HistoricalObject> list = new List<HistoricalObject>();
            foreach (var item in files)
            {
                //读取
                WWW www = new WWW("file:///" + item.FullName);
                while (!www.isDone)
                {
                    yield return new WaitForEndOfFrame();
                }
                // Unreadable files are logged and skipped, so the list can be shorter than the
                // number of files.
                if (www.error != null)//error不为null有错误
                {
                    Debug.LogError(www.error);
                    www.Dispose();
                    continue;
                }

                string json = www.text;
                www.Dispose();
                // Parsing goes through GlobalControl to JsonParserManager. The list gets one entry
                // per readable file, in GetFiles order.
                HistoricalObject historicalObject = globalControl.ParseHistoricalObject(json);
                list.Add(historicalObject);
            }
            callBack.Invoke(list);
        }
        /// <summary>
        /// 删除历史记录
        /// </summary>
        public void DeleteHistoricalObject(string textureInfoName)
        {
            // Uses the same path hashing as the save methods, so it finds the same two files.
            string fullName = $"{Application.persistentDataPath}/Historical/Json/{textureInfoName}";
            string md5Name = GetMd5String(fullName);
            string md5FullName = $"{Application.persistentDataPath}/Historical/Json/{md5Name}";
            if (File.Exists(md5FullName))
            {
                File.Delete(md5FullName);
            }
            string fullName2 = $"{Application.persistentDataPath}/Historical/Picture/{textureInfoName}";
            string md5Name2 = GetMd5String(fullName2);
            string md5FullName2 = $"{Application.persistentDataPath}/Historical/Picture/{md5Name2}";
            if (File.Exists(md5FullName2))
            {
                File.Delete(md5FullName2);
            }
        }
    }
}
