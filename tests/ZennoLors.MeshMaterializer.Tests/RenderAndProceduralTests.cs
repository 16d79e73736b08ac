/*
 * Exercises Bake on a single test quad: blurring and downsampling each map, falling back when the
 * Blur shader file is absent, the mipmap flag on textures that have no mipmaps, the two solvers
 * that render through OcclusionRenderCamera, and procedural materials. Each test builds a renderer
 * through TestScene, sets up a Bake, runs it and compares the mesh colours, and sometimes
 * vertices, with expected values. Object counts taken before, during (from the progress callback)
 * and after a run show which temporary scene objects a solver creates and whether it removes them.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using ZennoLors.MeshMaterializer.Internal;
using Info = ZennoLors.MeshMaterializer.MMGenerator.CONVERTION_INFO;

namespace ZennoLors.MeshMaterializer.Tests
{
	public class RenderAndProceduralTests
	{
		/// <summary>
		/// xUnit makes a new instance for every test, so the engine is reset before each one.
		/// </summary>
		public RenderAndProceduralTests() => TestScene.ResetEngine();

		/// <summary>
		/// Gives snapshot counts that the render tests compare before, during and after a bake.
		/// </summary>
		static int Count<T>() where T : Object => Object.FindObjectsOfType<T>().Length;

		static void AssertColor(Color _expected, Color _actual)
		{
			// Precision 3 rounds both values to three decimals, which absorbs 8-bit texture
			// quantisation.
			Assert.Equal(_expected.r, _actual.r, 3);
			Assert.Equal(_expected.g, _actual.g, 3);
			Assert.Equal(_expected.b, _actual.b, 3);
			Assert.Equal(_expected.a, _actual.a, 3);
		}

		static void AssertClose(float[] _expected, float[] _actual)
		{
			// Checking the length first gives a clear failure instead of an index exception in the
			// loop.
			Assert.Equal(_expected.Length, _actual.Length);
			for (int i = 0; i < _expected.Length; i++) Assert.Equal(_expected[i], _actual[i], 3);
		}

		/// <summary>
		/// Samples the source at the texel centres of the smaller grid. From 8 x 4 to 4 x 2, x = 0
		/// gives u = 0.125, which is texel position 1.0 in the source, halfway between the centres
		/// of texels 0 and 1, so the two are averaged.
		/// </summary>
		static Texture2D Resample(Texture2D _source, int _width, int _height)
		{
			Color[] pixels = new Color[_width * _height];
			for (int y = 0; y < _height; y++)
				for (int x = 0; x < _width; x++)
					pixels[y * _width + x] = _source.GetPixelBilinear((x + 0.5f) / _width, (y + 0.5f) / _height);
			Texture2D result = new Texture2D(_width, _height, TextureFormat.RGBA32, false);
			result.SetPixels(pixels);
			result.Apply();
			// Clamp keeps later bilinear reads at the quad's edges from wrapping to the opposite
			// side.
			result.wrapMode = TextureWrapMode.Clamp;
			return result;
		}

		/// <summary>Bakes a quad with _texture as main texture (0), lightmap (1), displace map (2) or second texture (3); gives colours and vertices.</summary>
		static float[] BakeMap(int _map, Texture2D _texture, bool _blur, out Bake _bake, bool _mipmap = false)
		{
			// For map 3, the main texture is plain white so only the detail texture changes the
			// result. Maps 1 and 2 get no main texture.
			Material material = TestScene.Material(_map == 0 ? _texture : _map == 3 ? TestScene.Solid(Color.white) : null, Color.white);
			if (_map == 2) material.SetTexture("_ParallaxMap", _texture);
			if (_map == 3) material.SetTexture("_Detail", _texture);
			MeshRenderer renderer = TestScene.Renderer(TestScene.Quad(), material);
			if (_map == 1)
			{
				// A single lightmap entry, and index 0 points the renderer at it.
				LightmapSettings.lightmaps = new[] { new LightmapData { lightmapLight = _texture } };
				renderer.lightmapIndex = 0;
			}

			_bake = new Bake();
			// Only the texture maps 0 and 3 use the texture section. Map 3 also names "_Detail" as
			// its second texture.
			_bake.texture.isEnabled = _map == 0 || _map == 3;
			_bake.texture.texture_2_Name = _map == 3 ? "_Detail" : "";
			_bake.texture.texture_2_useBlur = _blur;
			_bake.texture.texture_2_blurDownSample = 1;
			// One flag sets mipmap use for all four maps, so each map code is tested with the same
			// setting.
			_bake.texture.texture_1_useMipmap = _bake.texture.texture_2_useMipmap = _bake.lightmap.useMipmap = _bake.displace.useMipmap = _mipmap;
			_bake.texture.texture_1_useBlur = _blur;
			_bake.texture.texture_1_blurDownSample = 1;
			_bake.lightmap.isEnabled = _map == 1;
			_bake.lightmap.readLightmapUsingUV1 = true;
			_bake.lightmap.useBlur = _blur;
			_bake.lightmap.blurDownSample = 1;
			_bake.displace.isEnabled = _map == 2;
			_bake.displace.useBlur = _blur;
			_bake.displace.blurDownSample = 1;

			Mesh mesh = _bake.Run(renderer);
			// Colours (four floats each) and then positions (three each) are joined, so one
			// comparison also covers vertices moved by the displace map.
			return mesh.colors.SelectMany(c => new[] { c.r, c.g, c.b, c.a }).Concat(mesh.vertices.SelectMany(v => new[] { v.x, v.y, v.z })).ToArray();
		}

		[Fact]
		public void Blur_BakesTheDownsampledReadBackOfEachMap_AndWithoutTheShaderReportsIt()
		{
			Texture2D source = TestScene.Gradient(8, 4);
			// Unblurred baselines for maps 0 to 2, indexed by map code.
			float[][] plain = Enumerable.Range(0, 3).Select(map => BakeMap(map, source, false, out _)).ToArray();

			// Without the copied shader file, Shader.Find misses the Blur shader.
			string[] files = Directory.GetFiles(System.AppContext.BaseDirectory, "*.shader", SearchOption.AllDirectories)
				.Where(f => File.ReadAllText(f).Contains("\"Hidden/ZennoLors/Mesh Materializer/Blur\"")).ToArray();
			// The Blur shader must have been copied to the output. Renaming it makes the engine's
			// shader lookup fail.
			Assert.NotEmpty(files);
			foreach (string file in files) File.Move(file, file + ".hidden");
			try
			{
				for (int map = 0; map < 3; map++)
				{
					float[] missing = BakeMap(map, source, true, out Bake bake);
					Assert.True(bake.info.Contains(Info.Missing_Blur_Shader), "map " + map + ": no Missing_Blur_Shader");
					// Without the shader, the blur step is reported and skipped, so the result
					// matches the unblurred bake.
					AssertClose(plain[map], missing);
				}
			}
			finally { foreach (string file in files) File.Move(file + ".hidden", file, true); }

			// Downsample 1: the read-back is the 4 x 2 bilinear resample of the 8 x 4 source.
			Texture2D half = Resample(source, 4, 2);
			for (int map = 0; map < 3; map++)
			{
				float[] blurred = BakeMap(map, source, true, out Bake bake);
				Assert.DoesNotContain(Info.Missing_Blur_Shader, bake.info);
				// A blurred bake must equal an unblurred bake of the already-resampled texture.
				AssertClose(BakeMap(map, half, false, out _), blurred);
				// At least one value must differ from the plain bake by more than 0.01, so the
				// equality above is not met trivially.
				Assert.Contains(blurred.Select((v, i) => System.Math.Abs(v - plain[map][i])), d => d > 0.01f);
			}
		}

		[Fact]
		public void Blur_WithMipmapsOnForAMapThatHasNone_LeavesTheMapAsItWas()
		{
			// Indexed by map code 0 to 3, in the same order as BakeMap.
			Info[] noMipmaps = { Info.Mesh_Texture_1_Has_No_Mipmaps, Info.Lightmap_Has_No_Mipmaps, Info.Displace_Texture_Has_No_Mipmaps, Info.Mesh_Texture_2_Has_No_Mipmaps };
			for (int map = 0; map < 4; map++)
			{
				Texture2D source = TestScene.Gradient(8, 4);
				Color[] pixels = source.GetPixels();
				BakeMap(map, source, true, out Bake bake, true);
				Assert.Contains(noMipmaps[map], bake.info);
				// The source's size and pixels must be unchanged after the bake.
				Assert.Equal(8, source.width);
				Assert.Equal(pixels, source.GetPixels());
			}
		}

		[Fact]
		public void OcclusionRenderAO_RendersFromATemporaryCameraPerVertex_AndLeavesNothingInTheScene()
		{
			MeshRenderer renderer = TestScene.Renderer(TestScene.Quad(), TestScene.Material(null, Color.white));
			Bake bake = new Bake();
			bake.texture.isEnabled = false;
			bake.ao.isEnabled = true;
			bake.ao.solver = MMData_AmbientOcclusion.SOLVER.OcclusionRender;

			// Counts before the run, compared with the counts the callback records during it.
			int cameras = Count<Camera>(), renderCameras = Count<OcclusionRenderCamera>(), objects = Count<GameObject>();
			int[] during = null;
			Mesh mesh = bake.Run(renderer, (name, value) =>
			{
				// The counts are taken when the progress text names the AO step.
				if (name.Contains("Ambient Occlusion")) during = new[] { Count<Camera>(), Count<OcclusionRenderCamera>(), Count<GameObject>() };
			});

			Assert.DoesNotContain(Info.Missing_Ambient_Occlusion_Shader, bake.info);
			// While it runs: the camera with OcclusionRenderCamera and the object showing the mesh.
			Assert.Equal(new[] { cameras + 1, renderCameras + 1, objects + 2 }, during);
			Assert.Equal(cameras, Count<Camera>());
			Assert.Equal(objects, Count<GameObject>());
			// Nothing is drawn on the white background, so every vertex is unoccluded.
			Assert.Equal(4, mesh.colors.Length);
			foreach (Color color in mesh.colors) AssertColor(Color.white, color);
		}

		[Fact]
		public async Task SceneSkyboxIndirectLight_BakesTheRenderedColourThroughOcclusionRenderCamera()
		{
			MeshRenderer renderer = TestScene.Renderer(TestScene.Quad(), TestScene.Material(null, Color.white));
			Bake bake = new Bake();
			bake.texture.isEnabled = false;
			bake.indirect.isEnabled = true;
			bake.indirect.solver = MMData_IndirectLighting.SOLVER.SceneSkybox;
			// SolidColor's value: the skybox solver bakes what the camera renders instead.
			bake.indirect.skyColor = new Color(0.2f, 0.4f, 0.6f);

			// Starting at -1 makes the assertion fail if the callback never fires for the indirect
			// step.
			int renderCameras = Count<OcclusionRenderCamera>(), objects = Count<GameObject>(), during = -1;
			// The solver waits for OnPostRender to clear isRendering; a broken join would hang.
			Task<Mesh> run = Task.Run(() => bake.Run(renderer, (name, value) =>
			{
				if (name.Contains("Indirect Lighting")) during = Count<OcclusionRenderCamera>();
			}));
			Assert.True(await Task.WhenAny(run, Task.Delay(30000)) == run, "SceneSkybox bake did not finish");
			Mesh mesh = await run;

			Assert.Equal(renderCameras + 1, during);
			Assert.Equal(objects, Count<GameObject>());
			// The stand-in renders the camera's white background, and that mean is baked.
			Assert.Equal(4, mesh.colors.Length);
			foreach (Color color in mesh.colors) AssertColor(Color.white, color);
		}

		/// <summary>
		/// The four texels of the 2 x 2 procedural texture, one for each quad corner.
		/// </summary>
		static readonly Color32[] Substance = { new Color32(51, 102, 153, 255), new Color32(204, 0, 102, 255), new Color32(0, 255, 17, 255), new Color32(128, 64, 32, 255) };

		static Mesh BakeProcedural(bool _readable, TextureFormat _format, out Bake _bake)
		{
			ProceduralMaterial material = new ProceduralMaterial(null) { name = "Substance", isReadable = _readable };
			// Clamp keeps each corner texel from blending with the opposite edge.
			material.SetTexture("_MainTex", new ProceduralTexture(2, 2, _format, Substance) { wrapMode = TextureWrapMode.Clamp });
			material.SetColor("_Color", Color.white);
			_bake = new Bake();
			return _bake.Run(TestScene.Renderer(TestScene.Quad(), material));
		}

		[Fact]
		public void ProceduralMaterial_BakesItsReadableTexture()
		{
			// Quad vertex i sits on uv corner i, which is texel i of the 2 x 2 clamped texture.
			Mesh mesh = BakeProcedural(true, TextureFormat.RGBA32, out Bake bake);
			// A readable RGBA32 texture gives Ok as the only info.
			Assert.Equal(new[] { Info.Ok }, bake.info);
			for (int i = 0; i < 4; i++) AssertColor(Substance[i], mesh.colors[i]);
		}

		[Fact]
		public void ProceduralMaterial_UnreadableOrUnsupportedFormat_IsReportedAndNotBaked()
		{
			Mesh unreadable = BakeProcedural(false, TextureFormat.RGBA32, out Bake bake);
			Assert.Contains(Info.Procedural_Material_Is_Not_Readable, bake.info);
			// Every colour stays white, showing the texture contributed nothing.
			foreach (Color color in unreadable.colors) AssertColor(Color.white, color);

			// This texture is readable, so only the half-float format can cause the second report.
			Mesh half = BakeProcedural(true, TextureFormat.RGBAHalf, out bake);
			Assert.Contains(Info.Procedural_Material_Has_Unsupported_Format, bake.info);
			foreach (Color color in half.colors) AssertColor(Color.white, color);
		}
	}
}
