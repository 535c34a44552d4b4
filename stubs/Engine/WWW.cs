// Engine stand-in: WWW, done at once. A file:// URL reads that file; http(s)://HOST/PATH reads
// WWW_ROOT/HOST/PATH, where the setting WWW_ROOT names a folder standing in for the content hosts.
// Dispose lets go of what was read.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        readonly string url;

        public WWW(string url)
        {
            this.url = url;
            string file;
            if (url.StartsWith("file://"))
                file = "/" + url.Substring("file://".Length).TrimStart('/');
            else
            {
                string rest = url.Substring(url.IndexOf("://", StringComparison.Ordinal) + 3);
                string host = rest.Split('/')[0];
                string root = Environment.GetEnvironmentVariable("WWW_ROOT");
                if (string.IsNullOrEmpty(root))
                {
                    error = "Could not resolve host: " + host;
                    return;
                }
                file = Path.Combine(root, rest);
            }
            if (File.Exists(file)) bytes = File.ReadAllBytes(file);
            else error = "404 Not Found: " + url;
        }

        public bool isDone => true;
        public string error { get; }
        public byte[] bytes { get; private set; }
        public string text => bytes == null ? "" : Encoding.UTF8.GetString(bytes);
        public Texture2D texture => bytes == null ? null : Texture2D.Decode(bytes, url);

        public void Dispose() => bytes = null;
    }
}
