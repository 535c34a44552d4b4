/*
 * Asynchronous loaders that run as coroutines on the GlobalControl object. Each reports through a
 * callback whose first argument is the error text, or null on success. The album and item loaders
 * fetch only from the server. The description and line-draft loaders try Resources first, then a
 * disk cache under the persistent data folder, then the server; a server result is written into
 * the cache after the callback has run. Cache files are named by the lowercase MD5 hex of the
 * server URL, so once a URL is cached, later requests for it read from disk.
 */
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace DigitalColoring
{
    /// <summary>
    /// 资源加载管理器
    /// </summary>
    public class ResourceLoaderManager : BaseManager
    {
        public ResourceLoaderManager(GlobalControl globalControl) : base(globalControl)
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
        /// 只加载服务器的相册数据
        /// </summary>
        /// <param name="path"></param>
        /// <param name="callBack"></param>
        public void LoadServerAlbumData(string path, System.Action<string, string> callBack)
        {
            // Returns at once; the callback runs on a later frame.
            globalControl.StartCoroutine(LoadServerAlbumDataIEnumerator(path, callBack));
        }

        private IEnumerator LoadServerAlbumDataIEnumerator(string path, System.Action<string, string> callBack)
        {
            // Waiting a frame first means the callback never runs inside the call that started the
            // load.
            yield return new WaitForEndOfFrame();

            WWW www = new WWW(path);

            // Polls once per frame until the request finishes.
            while (!www.isDone)
            {
                yield return new WaitForEndOfFrame();
            }

            if (www.error != null)
            {
                // Even on error, the response text is passed along with the error.
                callBack(www.error, www.text);
                www.Dispose();
                yield break;
            }

            callBack(null, www.text);
            www.Dispose();
        }

        /// <summary>
        /// 只加载服务器的图片数据
        /// </summary>
        /// <param name="path">加载路径</param>
        /// <param name="album">相册</param>
        /// <param name="callBack">回调函数</param>
        public void LoadServerTextureItem(string path, Album album, System.Action<string, string, Album> callBack)
        {
            globalControl.StartCoroutine(LoadServerTextureItemIEnumerator(path, album, callBack));
        }

        private IEnumerator LoadServerTextureItemIEnumerator(string path, Album album, System.Action<string, string, Album> callBack)
        {
            yield return new WaitForEndOfFrame();

            WWW www = new WWW(path);

            while (!www.isDone)
            {
                yield return new WaitForEndOfFrame();
            }

            if (www.error != null)
            {
                // The album is handed back so that one callback can serve requests for several
                // albums.
                callBack(www.error, www.text, album);
                www.Dispose();
                yield break;
            }

            callBack(null, www.text, album);
            www.Dispose();
        }

        /// <summary>
        /// 加载TextureInfo
        /// </summary>
        /// <param name="path_local">读取本地路径</param>
        /// <param name="path_Server">从文件服务器加载</param>
        /// <param name="callBack">回调函数</param>
        public void LoadTextureInfo(string path_local, string path_Server, System.Action<string, string> callBack)
        {
            globalControl.StartCoroutine(LoadTextureInfoIEnumerator(path_local, path_Server, callBack));
        }

        private IEnumerator LoadTextureInfoIEnumerator(string path_local, string path_Server, System.Action<string, string> callBack)
        {
            yield return new WaitForEndOfFrame();

            // Resources paths have no extension; a hit ends the load with no disk or network
            // access.
            TextAsset textAsset = Resources.Load<TextAsset>(path_local);

            if (textAsset != null)
            {
                callBack(null, textAsset.text);
                yield break;
            }

            yield return new WaitForEndOfFrame();

            string md5Str = GetMd5String(path_Server);

            // Both cached loaders share this folder, and their files are told apart only by the
            // URL hash.
            string cachePath = Application.persistentDataPath + "/Cache/";

            yield return new WaitForEndOfFrame();

            if (File.Exists(Path.Combine(cachePath, md5Str)))
            {
                // The cached file is read back through WWW with a file URL.
                string filePath = "file:///" + Path.Combine(cachePath, md5Str);

                WWW www = new WWW(filePath);

                while (!www.isDone)
                {
                    yield return new WaitForEndOfFrame();
                }

                if (www.error != null)
                {
                    callBack(www.error, www.text);
                    www.Dispose();
                    yield break;
                }

                callBack(null, www.text);
                www.Dispose();
            }
            else
            {
                WWW www = new WWW(path_Server);

                while (!www.isDone)
                {
                    yield return new WaitForEndOfFrame();
                }

                if (www.error != null)
                {
                    callBack(www.error, www.text);
                    www.Dispose();
                    yield break;
                }

                // The callback runs before the cache write, so the caller already has the data if
                // the write fails.
                callBack(null, www.text);

                if (!Directory.Exists(cachePath))
                {
                    Directory.CreateDirectory(cachePath);
                }

                // Written only on success, so an error response is never cached.
                File.WriteAllText(Path.Combine(cachePath, md5Str), www.text);
                www.Dispose();
            }
        }

        /// <summary>
        /// 加载LineDraft数据
        /// </summary>
        /// <param name="path_local">读取本地路径(路径下的文件格式需要为.png)</param>
        /// <param name="path_Server">从文件中服务器加载</param>
        /// <param name="callBack">回调函数</param>
        /// <returns></returns>
        public void LoadLineDarft(string path_local, string path_Server, System.Action<string, Texture2D> callBack)
        {
            globalControl.StartCoroutine(LoadLineDarftIEnumerator(path_local, path_Server, callBack));
        }

        private IEnumerator LoadLineDarftIEnumerator(string path_local, string path_Server, System.Action<string, Texture2D> callBack)
        {
            yield return new WaitForEndOfFrame();

            // A texture found in Resources is passed straight through.
            Texture2D texture = Resources.Load<Texture2D>(path_local);

            if (texture != null)
            {
                callBack(null, texture);
                yield break;
            }

            yield return new WaitForEndOfFrame();

            string md5Str = GetMd5String(path_Server);

            string cachePath = Application.persistentDataPath + "/Cache/";

            yield return new WaitForEndOfFrame();

            if (File.Exists(Path.Combine(cachePath, md5Str)))
            {
                string filePath = "file:///" + Path.Combine(cachePath, md5Str);
                WWW www = new WWW(filePath);

                while (!www.isDone)
                {
                    yield return new WaitForEndOfFrame();
                }

                if (www.error != null)
                {
                    callBack(www.error, www.texture);
                    www.Dispose();
                    yield break;
                }

                callBack(null, www.texture);
                www.Dispose();
            }
            else
            {
                WWW www = new WWW(path_Server);

                while (!www.isDone)
                {
                    yield return new WaitForEndOfFrame();
                }

                if (www.error != null)
                {
                    callBack(www.error, www.texture);
                    www.Dispose();
                    yield break;
                }

                callBack(null, www.texture);

                if (!Directory.Exists(cachePath))
                {
                    Directory.CreateDirectory(cachePath);
                }

                // The raw downloaded bytes are stored, so the cached file is the image file itself
                // and is decoded again on read.
                File.WriteAllBytes(Path.Combine(cachePath, md5Str), www.bytes);
                www.Dispose();
            }
        }

        //返回一个小写格式的MD5字符串
        private string GetMd5String(string fullName)
        {
            //创建一个MD5对象读取字节数组,然后从字节数组组成字符串
            MD5 md5 = MD5.Create();
            // The UTF-8 bytes of the URL hash to 16 bytes, which gives 32 hex characters.
            byte[] cs = md5.ComputeHash(Encoding.UTF8.GetBytes(fullName));
            StringBuilder sb = new StringBuilder();
            foreach (byte item in cs)
            {
                // Each byte becomes two lowercase hex digits; for example, 10 becomes 0a.
                sb.Append(item.ToString("x2"));
            }

            return sb.ToString();
        }
    }
}
