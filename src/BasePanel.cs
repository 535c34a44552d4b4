/*
 * Base for UI panels that are shown and hidden through a CanvasGroup's alpha and raycast blocking,
 * not by deactivating the GameObject. Awake makes sure the CanvasGroup exists. OnEnter and
 * OnResume make the panel visible and clickable. OnPause and OnExit hide it and then call the
 * RecyclingResources hook. Update turns an Escape press into GoBack. PanelInit is a separate step
 * that supplies globalControl and uIManager.
 */
using LitJson;

using System;

using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace DigitalColoring
{
    public class BasePanel : MonoBehaviour
    {
        protected GlobalControl globalControl;
        protected UIManager uIManager;
        protected CanvasGroup canvasGroup;
        public BasePanel(){ }

        //不管面板是否激活状态，都会调用
        public virtual void Awake()
        {  
            // Reuses a CanvasGroup already on the object or adds one, so every On* method can rely
            // on canvasGroup being set once Awake has run.
            canvasGroup = gameObject.GetComponent<CanvasGroup>() == null ? gameObject.AddComponent<CanvasGroup>() : gameObject.GetComponent<CanvasGroup>();
        }
        public virtual void Start() { }  // 第一次执行，如果当前对象没被激活，就不会被执行
        public virtual void Update()          //游戏运行时，每秒都在执行很多次，比较消耗性能
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                GoBack();
            }
        }

        public virtual void OnEnter()
        {
            canvasGroup.alpha = 1;
            canvasGroup.blocksRaycasts = true;
        }

        public virtual void OnPause()
        {
            canvasGroup.alpha = 0;
            canvasGroup.blocksRaycasts = false;

            RecyclingResources();
        }

        public virtual void OnResume()
        {
            canvasGroup.alpha = 1;
            canvasGroup.blocksRaycasts = true;
        }

        public virtual void OnExit()
        {
            canvasGroup.alpha = 0;
            canvasGroup.blocksRaycasts = false;

            RecyclingResources();
        }


        /// <summary>
        /// 页面被回收的时候，可以释放资源
        /// </summary>
        public virtual void RecyclingResources() {
        }  

        public virtual void GoBack() { } //返回


        //单独只初始化globalControl,uIManager
        public void PanelInit( GlobalControl globalControl, UIManager uIManager)
        {
            this.globalControl = globalControl;
            this.uIManager = uIManager;
        }
    }//class
}//namespace
