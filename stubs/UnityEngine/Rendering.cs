// Stand-in for Unity's renderer side: Material (a property bag), Renderer and SkinnedMeshRenderer
// (instance materials made on first access, blend-shape weights stored per index), Mesh (blend
// shapes defined by name), Camera, RenderTexture and Texture2D (blank pixels, real PNG files).
// Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{

    public class Shader : Object { }

    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        /// <summary>
        /// The shader is ignored and the material starts with no properties; Unity's Material keeps
        /// the shader in its shader property.
        /// </summary>
        public Material(Shader shader) { }
        public Material(Material source)
        {
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public bool HasProperty(string name) => properties.ContainsKey(name);
        public void SetColor(string name, Color value) => properties[name] = value;
        public Color GetColor(string name) => properties.TryGetValue(name, out var v) && v is Color c ? c : Color.clear;
        public void SetTexture(string name, Texture value) => properties[name] = value;
        public Texture GetTexture(string name) => properties.TryGetValue(name, out var v) ? v as Texture : null;
    }

    public class Renderer : Component
    {
        private Material[] shared = new Material[0];
        private bool instanced;
        public bool enabled { get; set; } = true;

        public Material[] sharedMaterials
        {
            get => (Material[])shared.Clone();
            set { shared = (Material[])(value ?? new Material[0]).Clone(); instanced = false; }
        }

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set { shared = new[] { value }; instanced = false; }
        }

        /// <summary>The first access copies the shared materials into this renderer's own instances, as Unity does.</summary>
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    shared = shared.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
                    instanced = true;
                }
                return (Material[])shared.Clone();
            }
        }

        public Material material
        {
            get { var m = materials; return m.Length > 0 ? m[0] : null; }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        private readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        public Mesh sharedMesh { get; set; }
        public void SetBlendShapeWeight(int index, float value) => weights[index] = value;
        public float GetBlendShapeWeight(int index) => weights.TryGetValue(index, out var w) ? w : 0f;
    }

    public class Mesh : Object
    {
        private readonly List<string> blendShapes = new List<string>();
        public int blendShapeCount => blendShapes.Count;
        public string GetBlendShapeName(int index) => blendShapes[index];
        public int GetBlendShapeIndex(string blendShapeName) => blendShapes.IndexOf(blendShapeName);
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            // Only the name is kept; the frame weight and the vertex, normal and tangent deltas
            // are dropped, and a repeated call for one name adds no second frame as Unity does.
            if (!blendShapes.Contains(shapeName)) blendShapes.Add(shapeName);
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        internal Color[] pixels;
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        /// <summary>
        /// The format and mip chain arguments are ignored; pixels are always stored as Color values
        /// and encoded as 8-bit RGBA.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }


        /// <summary>Copies pixels from the active RenderTexture.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (rt == null || sx >= rt.width || sy >= rt.height || dx >= width || dy >= height) continue;
                    pixels[dy * width + dx] = rt.pixels[sy * rt.width + sx];
                }
        }

        /// <summary>
        /// Does nothing here; Unity uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>A real PNG (8-bit RGBA) of the texture's pixels.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    foreach (float v in new[] { c.r, c.g, c.b, c.a }) raw.WriteByte((byte)Mathf.Clamp(Mathf.RoundToInt(v * 255f), 0, 255));
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new MemoryStream();
            WriteInt(header, width);
            WriteInt(header, height);
            header.Write(new byte[] { 8, 6, 0, 0, 0 });
            Chunk(png, "IHDR", header.ToArray());
            Chunk(png, "IDAT", ZLibCompress(raw.ToArray()));
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>Reads a PNG's size back; the pixels stay blank.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only PNG is recognised here, while Unity's LoadImage also reads JPG.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = ReadInt(data, 16);
            height = ReadInt(data, 20);
            pixels = new Color[width * height];
            return true;
        }

        private static byte[] ZLibCompress(byte[] data)
        {
            var output = new MemoryStream();
            using (var z = new ZLibStream(output, CompressionLevel.Optimal, true)) z.Write(data);
            return output.ToArray();
        }

        private static void WriteInt(Stream s, int v) => s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
        private static int ReadInt(byte[] d, int i) => d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3];

        private static void Chunk(Stream png, string type, byte[] data)
        {
            WriteInt(png, data.Length);
            byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            png.Write(typeBytes);
            png.Write(data);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typeBytes.Concat(data))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            WriteInt(png, (int)~crc);
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main => Lifecycle.cameras.FirstOrDefault(c => c != null && c.isActiveAndEnabled && c.gameObject.CompareTag("MainCamera"));
        public RenderTexture targetTexture { get; set; }
        public Camera() { Lifecycle.cameras.Add(this); }

        /// <summary>Nothing is drawn: the target is filled with blank pixels.</summary>
        public void Render()
        {
            if (targetTexture != null) Array.Fill(targetTexture.pixels, Color.black);
        }
    }
}
