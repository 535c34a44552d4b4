/*
 * Base for the game's managers. Each one holds the GlobalControl that created it and exposes
 * Awake, Start and Update hooks that do nothing unless overridden.
 */
namespace DigitalColoring
{
    public class BaseManager
    {
        /// <summary>
        /// 持有全局单例
        /// </summary>
        protected GlobalControl globalControl;
        /// <summary>
        /// GlobalControl calls Awake on each manager right after this constructor returns.
        /// </summary>
        public BaseManager(GlobalControl globalControl)
        {
            this.globalControl = globalControl;
        }
        /// <summary>
        /// 初始化（在Awake）中调用
        /// </summary>
        public virtual void Awake()
        {

        }
        /// <summary>
        /// 初始化（在Start）中调用
        /// </summary>
        public virtual void Start()
        {

        }
        /// <summary>
        /// 初始化（在Update）中调用
        /// </summary>
        public virtual void Update()
        {

        }
    }
}
