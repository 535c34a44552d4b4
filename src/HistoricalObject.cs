/*
 * Record of one saved colouring: the album and picture it belongs to, a progress text, the hints
 * left, the save time and a list of colouring values.
 */
namespace DigitalColoring
{
    using System;
    using System.Collections.Generic;

    public class HistoricalObject
    {
        //相册名
        public string AlbumName { get; private set; }
        //历史图片Info名
        public string TextureInfoName { get; private set; }
        //图片数据名字
        public string TextureInfoFolderName { get; private set; }
        //涂色进度
        public string ColoringProgress { get; private set; }
        //剩余提示次数
        public int NumberOfPrompts { get; private set; }
        //保存时间
        public string StorageTime { get; private set; }
        //历史涂色
        public List<int> List_HistoricalColoring { get; private set; }

        /// <summary>
        /// Leaves every property at its default: null names and list, and zero hints.
        /// </summary>
        public HistoricalObject()
        {

        }

        public HistoricalObject(string albumName, string textureInfoName, string textureInfoFolderName)
        {
            AlbumName = albumName;
            TextureInfoName = textureInfoName;
            TextureInfoFolderName = textureInfoFolderName;
            // A new record starts with three hints.
            NumberOfPrompts = 3;
            List_HistoricalColoring = new List<int>();
        }

        /// <summary>
        /// 设置用于显示的涂色进度
        /// </summary>
        public void SetColoringProgress(string value)
        {
            // Shown as text and parsed by the thumbnail, which reads a number with an optional
            // percent sign, such as 45%.
            ColoringProgress = value;
        }

        /// <summary>
        /// 设置提示次数
        /// </summary>
        public void SetNumberOfPrompts(int number)
        {
            NumberOfPrompts = number;
        }

        /// <summary>
        /// 更新保存时间
        /// </summary>
        public void UpdateStorageTime()
        {
            // Local time, written in the current culture's default format.
            StorageTime = DateTime.Now.ToString();
        }
    }
}
