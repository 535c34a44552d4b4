using EngineStandIn;
using UnityEngine;
using UnityEngine.UI;

namespace DigitalColoring
{
    /// <summary>
    /// The start: does the scene's and the engine's part, then hands the run to the player.
    /// </summary>
    public static class GameStart
    {
        public static void Main()
        {
            Load();
            Player.Run(System.Console.In);
        }

        /// <summary>
        /// Loads the scene afresh: a camera, the two canvases, GlobalControl (whose Awake builds the
        /// managers and pushes the home screen) and the watch-video popup, with the listeners that
        /// the editor would have set on buttons that no code wires.
        /// </summary>
        public static void Load()
        {
            Player.Reset();
            new GameObject("Main Camera").AddComponent<Camera>();
            Object.Instantiate(Resources.Load<GameObject>("Scene/Canvas")).name = "Canvas";
            GameObject gamePanelCanvas = Object.Instantiate(Resources.Load<GameObject>("Scene/GamePanelCanvas"));
            gamePanelCanvas.name = "GamePanelCanvas";
            new GameObject("GlobalControl").AddComponent<GlobalControl>();
            GameObject popupObject = Object.Instantiate(Resources.Load<GameObject>("Scene/WatchVideoPopup"));
            popupObject.name = "WatchVideoPopup";

            WatchVideoPopup popup = popupObject.GetComponent<WatchVideoPopup>();
            popupObject.transform.Find("btn_Watch").GetComponent<Button>().onClick.AddListener(popup.WatchVideo);
            popupObject.transform.Find("btn_Close").GetComponent<Button>().onClick.AddListener(popup.CloseButtonClick);
            GameObject help = gamePanelCanvas.transform.Find("GamePanel/panel_Help").gameObject;
            help.transform.Find("btn_Close").GetComponent<Button>().onClick.AddListener(() => help.SetActive(false));
        }
    }
}
