/*
 * Parsed picture description: the image and SVG sizes, the SVG text and geometry, and the list of
 * coloured parts. ParseParts decodes every part's pixel mask once, guarded by IsParseParts.
 * ClearParts frees the pixels and clears the guard, so a later ParseParts decodes again.
 */
using System.Collections.Generic;
using Unity.VectorGraphics;

namespace DigitalColoring
{
    /// <summary>
    /// 图片信息JSON的对象
    /// </summary>
    public class TextureInfo
    {
        //名字
        public string Name { get; private set; }

        //素材图宽度
        public int TexWidth { get; private set; }

        //素材图高度
        public int TexHeight { get; private set; }

        //SvgStr
        public string SVGStr { get; private set; }

        //SVG素材图宽度
        public int SVGWidth { get; private set; }

        //SVG素材图高度
        public int SVGHeight { get; private set; }

        //分部颜色列表
        public List<Part> PartsList { get; private set; }

        //是否解析分部
        public bool IsParseParts { get; private set; }

        //SVG几何体
        public List<VectorUtils.Geometry> SVGGeometry { get; private set; }

        /// <summary>
        /// Leaves PartsList null; every part method here walks that list and throws until it is
        /// set.
        /// </summary>
        public TextureInfo()
        {

        }

        /// <summary>
        /// 解析Parts
        /// </summary>
        public void ParseParts()
        {
            // If already parsed, repeated calls do no work.
            if (IsParseParts) return;
            foreach (Part part in PartsList)
            {
                part.ParsePixelsVectors();
            }
            IsParseParts = true;
        }

        /// <summary>
        /// 清空Parts
        /// </summary>
        public void ClearParts()
        {
            // Needs parsed parts: ClearPixelsVectors throws on a part whose pixels were never
            // parsed.
            foreach (Part part in PartsList)
            {
                part.ClearPixelsVectors();
            }
            IsParseParts = false;
        }

        /// <summary>
        /// 清空历史涂色
        /// </summary>
        public void ClearHistoricalColored()
        {
            // Resets the coloured mark on every part and leaves the pixel data as it is.
            foreach (Part part in PartsList)
            {
                part.isColored = false;
            }
        }

        /// <summary>
        /// 是否包含该PartId
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool ContainsPartId(int id)
        {
            bool isContains = false;
            // Linear scan that stops at the first match; returns false for an empty list.
            foreach (Part part in PartsList)
            {
                if (part.PartId.Equals(id))
                {
                    isContains = true;
                    break;
                }
            }
            return isContains;
        }

        /// <summary>
        /// 设置SVG几何体
        /// </summary>
        /// <param name="geometry"></param>
        public void SetSVGGeometry(List<VectorUtils.Geometry> geometry)
        {
            // Stored as given; nothing here builds or checks it.
            SVGGeometry = geometry;
        }
    }
}
