/*
 * Keeps a stack of UI panels with one instance per panel type. Pushing pauses the current top
 * panel, creates the requested panel from Resources on first use and caches it, then pushes and
 * enters it. Popping exits the top panel and resumes the one beneath. Awake pushes the selection
 * panel as the base of the stack.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DigitalColoring
{
    /// <summary>
    /// UI面板管理类
    /// </summary>
    public class UIManager : BaseManager
    {
        private Stack<BasePanel> uiPanelStack;

        private Dictionary<PanelType, BasePanel> uiPanelDict;

        public UIManager(GlobalControl globalControl) : base(globalControl)
        {
            uiPanelStack = new Stack<BasePanel>();
            uiPanelDict = new Dictionary<PanelType, BasePanel>();
        }

        public override void Awake()
        {
            base.Awake();
            // The selection panel is the first panel, so later pushes pause it.
            PushPanel(PanelType.SelectionPanel);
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
        /// 把UI面板推入面板栈中
        /// </summary>
        /// <param name="panelType"></param>
        public void PushPanel(PanelType panelType)
        {
            if (uiPanelStack.Count > 0)
            {
                BasePanel topPanel = uiPanelStack.Peek();
                topPanel.OnPause();
            }

            if (!uiPanelDict.ContainsKey(panelType))
            {
                // Loaded from UIPanelPrefabs under the enum value's name, so each prefab's name
                // must match its PanelType.
                BasePanel basePanel = Object.Instantiate<BasePanel>(Resources.Load<BasePanel>(Path.Combine("UIPanelPrefabs", panelType.ToString())));
                // Needs a scene object named Canvas; passing false keeps the prefab's local layout
                // rather than its world position.
                basePanel.transform.SetParent(GameObject.Find("Canvas").transform, false);
                basePanel.PanelInit(globalControl, this);
                uiPanelDict.Add(panelType, basePanel);
            }

            BasePanel panel = uiPanelDict[panelType];
            // Only creation is cached, so the same instance can be pushed more than once.
            uiPanelStack.Push(panel);

            panel.OnEnter();
        }

        /// <summary>
        /// 把UI面板推出面板栈中
        /// </summary>
        public void PopPanel()
        {
            if (uiPanelStack.Count <= 0) return;

            BasePanel topPanel = uiPanelStack.Pop();

            topPanel.OnExit();

            // Popping the last panel leaves nothing to resume.
            if (uiPanelStack.Count <= 0) return;

            BasePanel panel = uiPanelStack.Peek();

            panel.OnResume();
        }
    }
}
