/*
 * A coloured region of the picture, with its id, colour, bounds and a pixel mask kept as Base64
 * text. ParsePixelsVectors turns the mask into absolute pixel coordinates, and ClearPixelsVectors
 * drops them. The mask text itself is kept, so parsing can be repeated. Vec2 is the integer point
 * type and is compared by value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DigitalColoring
{
    public class Part
    {
        //唯一ID
        public int PartId { get; private set; }

        //半径轴
        public int MaxR { get; private set; }

        //中心点
        public Vec2 CenterPoint { get; private set; }

        //颜色序号
        public int ColorId { get; private set; }

        //部分颜色
        public Color32 PartColor { get; private set; }

        //像素原始点
        public Vec2 PartStartPoint { get; private set; }

        //分部图宽度
        public int PartWidth { get; private set; }

        //分部图高度
        public int PartHeight { get; private set; }

        //横向起始
        public int PosXMin { get; private set; }
        //横向终止
        public int PosXMax { get; private set; }
        //竖向起始
        public int PosYMin { get; private set; }
        //竖向终止
        public int PosYMax { get; private set; }

        //像素点Base64
        public string Base64Str { get; private set; }

        //像素点坐标
        public List<Vec2> PixelsVectors { get; private set; }

        /// <summary>
        /// 解析像素点坐标
        /// </summary>
        public void ParsePixelsVectors()
        {
            PixelsVectors = new List<Vec2>();

            // The mask holds one bit per pixel of the width-by-height box; BitArray reads each
            // byte lowest bit first.
            byte[] bitByte = System.Convert.FromBase64String(Base64Str);
            System.Collections.BitArray bitBits = new System.Collections.BitArray(bitByte);

            for (int i = 0; i < PartHeight; i++)
            {
                for (int j = 0; j < PartWidth; j++)
                {
                    // The index is row-major: with width 3, row 1 and column 1 give bit 4, stored
                    // as the start point plus (1,1), e.g. (11,21) for start (10,20). A mask
                    // shorter than width times height bits makes Get throw.
                    int pos = i * PartWidth + j;
                    if (!bitBits.Get(pos))
                    {
                        continue;
                    }
                    Vec2 vector = new Vec2(j + PartStartPoint.x, i + PartStartPoint.y);
                    PixelsVectors.Add(vector);
                }
            }
        }

        /// <summary>
        /// Set to false for every part by TextureInfo.ClearHistoricalColored.
        /// </summary>
        public bool isColored;

        /// <summary>
        /// 清除像素点坐标
        /// </summary>
        public void ClearPixelsVectors()
        {
            PixelsVectors.Clear();
            // Leaves the list null, so calling this again, or before any parse, throws.
            PixelsVectors = null;
        }
    }

    /// <summary>
    /// 二维向量
    /// </summary>
    public class Vec2
    {
        public int x;
        public int y;

        public Vec2()
        {

        }

        public Vec2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Equal when both coordinates match, so a Vec2 works as a dictionary key or in Contains.
        /// </summary>
        public override bool Equals(object obj)
        {
            var vec = obj as Vec2;
            return vec != null &&
                   x == vec.x &&
                   y == vec.y;
        }

        public override int GetHashCode()
        {
            var hashCode = 1502939027;
            hashCode = hashCode * -1521134295 + x.GetHashCode();
            hashCode = hashCode * -1521134295 + y.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            return $"({x},{y})";
        }
    }
}
