// A plain stand-in for the vector graphics package (Unity.VectorGraphics): SVGParser reads an SVG's
// polygon, rect and straight-line path shapes with their fill; VectorUtils makes one Geometry per
// shape by ear clipping and writes the geometries into a mesh.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using UnityEngine;

namespace Unity.VectorGraphics
{
    public class Scene
    {
        internal readonly List<(List<List<Vector2>> outlines, Color fill)> shapes = new List<(List<List<Vector2>>, Color)>();
    }

    public class SVGParser
    {
        public struct SceneInfo
        {
            public Scene Scene { get; internal set; }
        }

        /// <summary>
        /// Only polygon, rect and straight-line path elements become shapes, and dpi,
        /// pixelsPerUnit, the window size and clipViewport are ignored; the package also reads
        /// curves, transforms and styles and uses those arguments for sizing and clipping.
        /// </summary>
        public static SceneInfo ImportSVG(TextReader textReader, float dpi, float pixelsPerUnit, int windowWidth, int windowHeight, bool clipViewport)
        {
            var scene = new Scene();
            foreach (XElement e in XDocument.Load(textReader).Descendants())
            {
                var outlines = new List<List<Vector2>>();
                float Attr(string n) => float.Parse((string)e.Attribute(n) ?? "0", CultureInfo.InvariantCulture);
                switch (e.Name.LocalName)
                {
                    case "polygon":
                        float[] n = Numbers((string)e.Attribute("points"));
                        outlines.Add(Enumerable.Range(0, n.Length / 2).Select(i => new Vector2(n[2 * i], n[2 * i + 1])).ToList());
                        break;
                    case "rect":
                        float x = Attr("x"), y = Attr("y"), w = Attr("width"), h = Attr("height");
                        outlines.Add(new List<Vector2> { new Vector2(x, y), new Vector2(x + w, y), new Vector2(x + w, y + h), new Vector2(x, y + h) });
                        break;
                    case "path":
                        outlines.AddRange(Path((string)e.Attribute("d") ?? ""));
                        break;
                    default:
                        continue;
                }
                scene.shapes.Add((outlines, Fill((string)e.Attribute("fill"))));
            }
            return new SceneInfo { Scene = scene };
        }

        static float[] Numbers(string s) => Regex.Matches(s ?? "", @"-?(\d+\.?\d*|\.\d+)(e-?\d+)?")
            .Select(m => float.Parse(m.Value, CultureInfo.InvariantCulture)).ToArray();

        /// <summary>M, L, H, V and Z, absolute and relative: each subpath is one outline.</summary>
        static List<List<Vector2>> Path(string d)
        {
            var outlines = new List<List<Vector2>>();
            List<Vector2> current = null;
            var at = Vector2.zero;
            foreach (Match m in Regex.Matches(d, @"([MmLlHhVvZz])([^MmLlHhVvZz]*)"))
            {
                char c = m.Groups[1].Value[0];
                float[] n = Numbers(m.Groups[2].Value);
                bool rel = char.IsLower(c);
                switch (char.ToUpperInvariant(c))
                {
                    case 'Z': current = null; continue;
                    case 'H': foreach (float v in n) Add(new Vector2(rel ? at.x + v : v, at.y)); continue;
                    case 'V': foreach (float v in n) Add(new Vector2(at.x, rel ? at.y + v : v)); continue;
                }
                for (int i = 0; i + 1 < n.Length; i += 2)
                {
                    var p = new Vector2(n[i], n[i + 1]);
                    if (char.ToUpperInvariant(c) == 'M' && i == 0) outlines.Add(current = new List<Vector2>());
                    Add(rel ? at + p : p);
                }
            }
            return outlines;

            void Add(Vector2 p)
            {
                if (current == null) outlines.Add(current = new List<Vector2> { at });
                current.Add(at = p);
            }
        }

        /// <summary>
        /// Any fill but a seven-character #rrggbb value, including none, gives opaque black here,
        /// while the package also reads other colour forms and leaves a none fill unfilled.
        /// </summary>
        static Color Fill(string fill)
        {
            if (fill == null || !fill.StartsWith("#") || fill.Length != 7) return new Color(0, 0, 0, 1);
            int rgb = int.Parse(fill.Substring(1), NumberStyles.HexNumber);
            return new Color((rgb >> 16 & 255) / 255f, (rgb >> 8 & 255) / 255f, (rgb & 255) / 255f, 1);
        }
    }

    public static class VectorUtils
    {
        public struct TessellationOptions
        {
            public float StepDistance { get; set; }
            public float SamplingStepSize { get; set; }
        }

        public class Geometry
        {
            public Vector2[] Vertices;
            public ushort[] Indices;
            public Color Color;
        }

        /// <summary>
        /// The options are ignored here; the package uses them to sample curves.
        /// </summary>
        public static List<Geometry> TessellateScene(Scene scene, TessellationOptions tessellationOptions)
        {
            var geometries = new List<Geometry>();
            foreach (var (outlines, fill) in scene.shapes)
            {
                var vertices = new List<Vector2>();
                var indices = new List<ushort>();
                foreach (List<Vector2> outline in outlines)
                {
                    foreach (int i in EarClip(outline)) indices.Add((ushort)(vertices.Count + i));
                    vertices.AddRange(outline);
                }
                geometries.Add(new Geometry { Vertices = vertices.ToArray(), Indices = indices.ToArray(), Color = fill });
            }
            return geometries;
        }

        static float Cross(Vector2 o, Vector2 a, Vector2 b) => (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);

        /// <summary>Triangles of a simple polygon, as indices into it.</summary>
        static List<int> EarClip(List<Vector2> polygon)
        {
            var left = Enumerable.Range(0, polygon.Count).ToList();
            float area = 0;
            for (int i = 0; i < polygon.Count; i++) area += Cross(Vector2.zero, polygon[i], polygon[(i + 1) % polygon.Count]);
            if (area < 0) left.Reverse();
            var triangles = new List<int>();
            while (left.Count > 3)
            {
                int ear = -1;
                for (int i = 0; i < left.Count && ear < 0; i++)
                {
                    Vector2 a = polygon[left[(i + left.Count - 1) % left.Count]], b = polygon[left[i]], c = polygon[left[(i + 1) % left.Count]];
                    if (Cross(a, b, c) <= 0) continue;
                    if (!left.Any(k => polygon[k] != a && polygon[k] != b && polygon[k] != c
                        && Cross(a, b, polygon[k]) >= 0 && Cross(b, c, polygon[k]) >= 0 && Cross(c, a, polygon[k]) >= 0)) ear = i;
                }
                if (ear < 0) ear = 0;
                triangles.AddRange(new[] { left[(ear + left.Count - 1) % left.Count], left[ear], left[(ear + 1) % left.Count] });
                left.RemoveAt(ear);
            }
            if (left.Count == 3) triangles.AddRange(left);
            return triangles;
        }

        /// <summary>Writes the geometries into the mesh, positions divided by pixels per unit.</summary>
        public static void FillMesh(Mesh mesh, List<Geometry> geoms, float svgPixelsPerUnit)
        {
            // No vertex colours are written, so each Geometry's Color is lost, unlike the package,
            // which stores them in the mesh.
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            foreach (Geometry g in geoms)
            {
                triangles.AddRange(g.Indices.Select(i => vertices.Count + i));
                vertices.AddRange(g.Vertices.Select(v => (Vector3)(v / svgPixelsPerUnit)));
            }
            mesh.Clear();
            mesh.vertices = vertices.ToArray();
            mesh.triangles = triangles.ToArray();
        }
    }
}
