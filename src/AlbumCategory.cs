namespace DigitalColoring
{
    /// <summary>
    /// 相册类型
    /// </summary>
    public enum AlbumCategory
    {
        Normal,
    }
}
