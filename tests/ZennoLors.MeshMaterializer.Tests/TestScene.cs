using UnityEngine;
using Xunit;
using ZennoLors.MeshMaterializer;

// MMGenerator and the engine's settings are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZennoLors.MeshMaterializer.Tests
{
	/// <summary>
	/// The host's part for the tests: small scenes built in code and one conversion's settings.
	/// </summary>
	static class TestScene
	{
		public static void ResetEngine()
		{
			QualitySettings.activeColorSpace = ColorSpace.Gamma;
			LightmapSettings.lightmaps = new LightmapData[0];
		}

		public static Texture2D Solid(Color _color, int _size = 4)
		{
			Texture2D texture = new Texture2D(_size, _size, TextureFormat.RGBA32, false);
			Color[] pixels = new Color[_size * _size];
			for (int i = 0; i < pixels.Length; i++) pixels[i] = _color;
			texture.SetPixels(pixels);
			texture.Apply();
			return texture;
		}

		/// <summary>Pixel (x, y) is (x / (w - 1), y / (h - 1), 0.5, 1), clamped at the edges.</summary>
		public static Texture2D Gradient(int _width, int _height, bool _mipChain = false)
		{
			Texture2D texture = new Texture2D(_width, _height, TextureFormat.RGBA32, _mipChain);
			Color[] pixels = new Color[_width * _height];
			for (int y = 0; y < _height; y++)
				for (int x = 0; x < _width; x++)
					pixels[y * _width + x] = new Color(x / (float)(_width - 1), y / (float)(_height - 1), 0.5f, 1f);
			texture.SetPixels(pixels);
			texture.Apply();
			texture.wrapMode = TextureWrapMode.Clamp;
			return texture;
		}

		/// <summary>A unit quad in the XY plane facing -z, with uv, normals and vertex colours.</summary>
		public static Mesh Quad()
		{
			Mesh mesh = new Mesh();
			mesh.name = "Quad";
			mesh.vertices = new Vector3[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(1, 1, 0) };
			mesh.normals = new Vector3[] { -Vector3.forward, -Vector3.forward, -Vector3.forward, -Vector3.forward };
			mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
			mesh.colors = new Color[] { Color.white, new Color(1f, 0.5f, 0.5f, 0.5f), new Color(0.5f, 1f, 0.5f, 0.25f), Color.white };
			mesh.triangles = new int[] { 0, 2, 1, 1, 2, 3 };
			return mesh;
		}

		public static Material Material(Texture _texture, Color _tint)
		{
			Material material = new Material((Shader)null);
			material.name = "Material";
			if (_texture != null) material.SetTexture("_MainTex", _texture);
			material.SetColor("_Color", _tint);
			return material;
		}

		public static MeshRenderer Renderer(Mesh _mesh, params Material[] _materials)
		{
			GameObject go = new GameObject("Baked");
			go.AddComponent<MeshFilter>().sharedMesh = _mesh;
			MeshRenderer renderer = go.AddComponent<MeshRenderer>();
			renderer.sharedMaterials = _materials;
			return renderer;
		}
	}

	/// <summary>The settings of one GenerateMesh call, with the defaults of a new settings object.</summary>
	class Bake
	{
		public MMData_SurfaceInfo surface = new MMData_SurfaceInfo();
		public MMData_MeshTextureAndColor texture = new MMData_MeshTextureAndColor();
		public MMData_Lightmap lightmap = new MMData_Lightmap();
		public MMData_IndirectLighting indirect = new MMData_IndirectLighting();
		public MMData_AmbientOcclusion ao = new MMData_AmbientOcclusion();
		public MMData_MeshDisplace displace = new MMData_MeshDisplace();
		public MMData_Optimize optimize = new MMData_Optimize();

		public MMGenerator.CONVERTION_INFO[] info;
		public string[] infoFull;

		public Mesh Run(Renderer _renderer, MMGenerator.ProgressFunction _callback = null)
		{
			return MMGenerator.GenerateMesh(_renderer, surface, texture, lightmap, indirect, ao, displace, optimize, _callback, out info, out infoFull);
		}
	}
}
