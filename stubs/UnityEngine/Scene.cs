// Stand-in for Unity's engine (UnityEngine): only what this project calls.
using System;
using System.Reflection;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

    public enum RenderingPath { Forward = 1 }

    public enum ColorSpace { Gamma, Linear }

    public class Camera : Behaviour
    {
        // Render draws no geometry, so of these settings it reads only backgroundColor and targetTexture.
        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }
        public int cullingMask { get; set; }
        public float fieldOfView { get; set; }
        public float nearClipPlane { get; set; }
        public float farClipPlane { get; set; }
        public RenderingPath renderingPath { get; set; }
        public float aspect { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Rect pixelRect { get; set; }

        // Drawing the scene is GPU work the stand-in does not do: it fills targetTexture with
        // backgroundColor, then sends OnPostRender to the enabled MonoBehaviours of this GameObject,
        // with targetTexture active meanwhile.
        public void Render()
        {
            RenderTexture previous = RenderTexture.active;
            if (targetTexture != null)
            {
                targetTexture.Fill(backgroundColor);
                RenderTexture.active = targetTexture;
            }
            try
            {
                foreach (MonoBehaviour behaviour in gameObject.GetComponents<MonoBehaviour>())
                    if (behaviour.enabled) SendMessage(behaviour, "OnPostRender");
            }
            finally { RenderTexture.active = previous; }
        }

        static void SendMessage(object target, string message)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) { m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null); return; }
            }
        }
    }

    public class LightmapData
    {
        public Texture2D lightmapLight { get; set; }
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
    }

    public static class QualitySettings
    {
        public static ColorSpace activeColorSpace { get; set; } = ColorSpace.Gamma;
    }

    public static class SystemInfo
    {
        public static bool supportsRenderTextures => true;
    }
}
