// Stand-in for Unity's engine (UnityEngine): only what this project calls.
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum RenderTextureFormat { ARGB32 }

    public class RenderTexture : Texture
    {
        internal Color[] pixels;

        // The stand-in keeps float colours whatever the format, and no depth buffer.
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public static RenderTexture active { get; set; }

        // Frees the contents, as Unity frees the GPU copy; the texture can be drawn into again.
        public void Release() => Array.Clear(pixels);

        internal void Fill(Color color) => Array.Fill(pixels, color);
    }

    public static class Graphics
    {

        // Shader passes cannot run here: the plain part is writing source, resampled bilinearly, into dest
        // (the material is ignored). Like Unity, it leaves dest as the active render target.
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            var result = new Color[dest.width * dest.height];
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    result[y * dest.width + x] = source.Sample((x + 0.5f) / dest.width, (y + 0.5f) / dest.height);
            dest.pixels = result;
            RenderTexture.active = dest;
        }
    }

    public class Shader : Object
    {
        Shader() { }

        // A shader exists when a .shader file among the program's files declares Shader "name".
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var declaration = new Regex("^\\s*Shader\\s+\"" + Regex.Escape(name) + "\"", RegexOptions.Multiline);
            foreach (string file in Directory.EnumerateFiles(AppContext.BaseDirectory, "*.shader", SearchOption.AllDirectories))
                if (declaration.IsMatch(File.ReadAllText(file))) return new Shader { name = name };
            return null;
        }
    }
}
