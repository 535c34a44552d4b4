/*
 * Three panel kinds, and default(PanelType) is SelectionPanel, the value 0.
 */
namespace DigitalColoring
{
    /// <summary>
    /// UI面板类型，UIManager从Resources/UIPanelPrefabs下同名预设体加载
    /// </summary>
    public enum PanelType
    {
        SelectionPanel,
        GamePanel,
        CompletedPanel,
    }
}
