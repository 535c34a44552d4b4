using System;
using System.IO;
using System.Linq;
using EngineStandIn;
using UnityEngine;
using UnityEngine.UI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DigitalColoring.Tests
{
    /// <summary>
    /// Starts the game through its start, with a persistentDataPath of its own, and drives it through
    /// the player's commands, as a user's session does.
    /// </summary>
    static class Game
    {
        public const string Home = "Canvas/SelectionPanel(Clone)";
        public const string Hud = "GamePanelCanvas/GamePanel";
        public const string Board = "Canvas/GamePanel(Clone)/mask_ColoringBoard/ColoringBoard";
        public const string Completed = "Canvas/CompletedPanel(Clone)";

        public static string Data { get; private set; }

        public static string ContentServer
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "content-server"))) dir = dir.Parent;
                return Path.Combine(dir.FullName, "stubs", "content-server");
            }
        }

        /// <summary>The start, then a second of the home screen; the same data folder again for a restart.</summary>
        public static void Start(bool server = false, string data = null)
        {
            Data = data ?? Directory.CreateTempSubdirectory("dc").FullName;
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Data);
            Environment.SetEnvironmentVariable("WWW_ROOT", server ? ContentServer : null);
            GameStart.Load();
            Do("wait 1");
        }

        /// <summary>What a run printed to standard output, or to standard error.</summary>
        public static string Printed(bool errors, Action run)
        {
            TextWriter original = errors ? Console.Error : Console.Out;
            var printed = new StringWriter();
            if (errors) Console.SetError(printed); else Console.SetOut(printed);
            try { run(); }
            finally { if (errors) Console.SetError(original); else Console.SetOut(original); }
            return printed.ToString();
        }

        public static void Do(params string[] commands)
        {
            foreach (string command in commands) Player.Do(command);
        }

        public static string Id(string path) => Get(path).id.ToString();

        public static void Click(string path) => Do("click " + Id(path));

        public static void Click(GameObject go) => Do("click " + go.id);

        /// <summary>A board tap at texel (x, y), with the board unmoved.</summary>
        public static void Tap(int x, int y) => Do($"tap {Id(Board)} {28 + x} {448 + y}");

        /// <summary>An object by its path from a root, active or not.</summary>
        public static GameObject Get(string path)
        {
            int slash = path.IndexOf('/');
            GameObject root = GameObject.Find(slash < 0 ? path : path.Substring(0, slash));
            return slash < 0 ? root : root.transform.Find(path.Substring(slash + 1))?.gameObject;
        }

        public static T Get<T>(string path) where T : class => Get(path).GetComponent<T>();

        public static string Text(string path) => Get<Text>(path).text;

        /// <summary>The shown item of a picture on the home screen, found by its line draft.</summary>
        public static GameObject Item(string picture, string under = Home) =>
            Get(under).GetComponentsBelow<RawImage>().Where(r => r.gameObject.name == "rawImg_LineDraft" && r.texture != null && Path.GetFileNameWithoutExtension(r.texture.name) == picture
                && r.gameObject.activeInHierarchy).Select(r => r.transform.parent.gameObject).FirstOrDefault();

        public static System.Collections.Generic.IEnumerable<T> GetComponentsBelow<T>(this GameObject go) where T : class
        {
            if (go.GetComponent<T>() is T own) yield return own;
            for (int i = 0; i < go.transform.childCount; i++)
                foreach (T c in go.transform.GetChild(i).gameObject.GetComponentsBelow<T>()) yield return c;
        }

        /// <summary>The colour button of a colour id on the game screen, or null once it went back to the pool.</summary>
        public static GameObject ColorButton(int colorId)
        {
            Transform content = Get<ScrollRect>(Hud + "/scroll_ColorBtn").content;
            for (int i = 0; i < content.childCount; i++)
                if (content.GetChild(i).Find("text_ColorId").GetComponent<Text>().text == colorId.ToString()) return content.GetChild(i).gameObject;
            return null;
        }

        /// <summary>Plays a picture from the home screen and closes the help panel if it opened.</summary>
        public static void Play(string picture)
        {
            Click(Item(picture));
            Do("wait 0.5");
            if (Get(Hud + "/panel_Help").activeSelf) Click(Hud + "/panel_Help/btn_Close");
        }

        /// <summary>Selects a colour and taps a texel of one of its parts.</summary>
        public static void Fill(int colorId, int x, int y)
        {
            Click(ColorButton(colorId));
            Tap(x, y);
        }

        /// <summary>The RGBA of a texel of a texture, bottom row first.</summary>
        public static Color32 Pixel(Texture texture, int x, int y)
        {
            var t = (Texture2D)texture;
            int i = (y * t.width + x) * 4;
            return new Color32(t.pixels[i], t.pixels[i + 1], t.pixels[i + 2], t.pixels[i + 3]);
        }

        public static Texture2D Png(string file) => Texture2D.Decode(File.ReadAllBytes(file), file);
    }
}
