// Stand-in for Unity's engine (UnityEngine): only what this project calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        /// <summary>
        /// In this stub the shader is only stored, and HasProperty and the getters depend only on
        /// values set before, whereas Unity's HasProperty asks the material's shader whether the
        /// name exists.
        /// </summary>
        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; }


        // A property exists once a value was set under its name.
        public bool HasProperty(string name) => values.ContainsKey(name);

        T Get<T>(string name) => values.TryGetValue(name, out object v) && v is T t ? t : default;

        public Color GetColor(string name) => Get<Color>(name);
        public void SetColor(string name, Color value) => values[name] = value;

        public void SetFloat(string name, float value) => values[name] = value;

        public Texture GetTexture(string name) => Get<Texture>(name);

        public void SetTexture(string name, Texture value)
        {
            values[name] = value;
            if (value is ProceduralTexture procedural && this is ProceduralMaterial owner) procedural.material = owner;
        }

        public Vector2 GetTextureScale(string name) => scales.TryGetValue(name, out Vector2 s) ? s : new Vector2(1, 1);
        public void SetTextureScale(string name, Vector2 value) => scales[name] = value;

        public Vector2 GetTextureOffset(string name) => offsets.TryGetValue(name, out Vector2 o) ? o : new Vector2(0, 0);
        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
    }

    public class ProceduralMaterial : Material
    {
        public ProceduralMaterial(Shader shader) : base(shader) { }

        public bool isReadable { get; set; }
    }

    // A substance output: a Texture but not a Texture2D. Its pixels are given by the host.
    public class ProceduralTexture : Texture
    {
        readonly Color32[] pixels;
        internal ProceduralMaterial material;

        public TextureFormat format { get; }

        public ProceduralTexture(int width, int height, TextureFormat format, Color32[] pixels)
        {
            if (pixels == null || pixels.Length != width * height) throw new ArgumentException("pixels must hold width * height colours.");
            this.width = width;
            this.height = height;
            this.format = format;
            this.pixels = (Color32[])pixels.Clone();
        }

        // Answers only when its material is readable and the format is ARGB32 or RGBA32.
        public Color32[] GetPixels32(int x, int y, int blockWidth, int blockHeight)
        {
            if (material == null || !material.isReadable) throw new UnityException("ProceduralTexture '" + name + "': its ProceduralMaterial is not readable.");
            if (format != TextureFormat.ARGB32 && format != TextureFormat.RGBA32) throw new UnityException("ProceduralTexture '" + name + "': format " + format + " cannot be read.");
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > width || y + blockHeight > height)
                throw new ArgumentException("The block lies outside the texture.");
            var block = new Color32[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) Array.Copy(pixels, (y + j) * width + x, block, j * blockWidth, blockWidth);
            return block;
        }
    }
}
