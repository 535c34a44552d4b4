/*
 * Two views of the selection panel, and default(SelectionPanelEnum) is Main, the value 0.
 */
namespace DigitalColoring
{
    /// <summary>
    /// 选择面板的两个视图：主界面（Main）与相册全部图片（All）
    /// </summary>
    public enum SelectionPanelEnum
    {
        Main,
        All,
    }
}
