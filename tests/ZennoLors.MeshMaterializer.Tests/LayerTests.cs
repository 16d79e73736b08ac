/*
 * Bakes lightmaps, indirect light, raycast ambient occlusion and displacement through Bake.Run and
 * checks each output vertex against a value worked out from the source vertex it came from. The
 * constructor resets the engine before each test, since xUnit builds a new instance per test and
 * Lightmapped writes the global LightmapSettings.lightmaps. Scenes come from TestScene plus the
 * mesh and cube map builders below, and settings from New and the builders that call it. With a
 * Flat surface the result has one vertex per triangle corner, so Sources maps each baked index
 * back to its source vertex and AssertEach compares every colour through Near at 1e-4.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Info = ZennoLors.MeshMaterializer.MMGenerator.CONVERTION_INFO;
using Surface = ZennoLors.MeshMaterializer.MMData_SurfaceInfo.SURFACE_TYPE;

namespace ZennoLors.MeshMaterializer.Tests
{
	/// <summary>Lightmap, indirect light, raycast AO and displacement baked through GenerateMesh.</summary>
	public class LayerTests
	{
		/// <summary>
		/// Material tint of every plain renderer; each expected colour is multiplied by it, so a
		/// layer that adds nothing leaves exactly Tint.
		/// </summary>
		static readonly Color Tint = new Color(0.8f, 0.6f, 1f, 1f);
		// Texel (x, y) of a 2 x 2 RGBM lightmap; scale-offset (0.5, 0.5, 0.25, 0.25) puts uv corner (x, y) on its centre.
		static readonly Color[] Texels = { new Color(0.4f, 0.2f, 0.1f, 0.5f), new Color(0.1f, 0.2f, 0.3f, 0.4f), new Color(0.1f, 0.05f, 0.02f, 1f), new Color(0.3f, 0.3f, 0.1f, 0.2f) };
		// Cube map faces in CubemapFace order: +X, -X, +Y, -Y, +Z, -Z.
		static readonly Color[] Faces = { new Color(0.8f, 0.2f, 0.2f), new Color(0.2f, 0.8f, 0.2f), new Color(0.2f, 0.2f, 0.8f), new Color(0.7f, 0.6f, 0.3f), new Color(0.3f, 0.6f, 0.7f), new Color(0.4f, 0.4f, 0.4f) };

		public LayerTests() { TestScene.ResetEngine(); }

		[Theory, InlineData(Surface.Smooth), InlineData(Surface.Flat)]
		public void Lightmap_BakesTheDecodedTexelAtUv2ThroughScaleOffset(Surface surface)
		{
			Mesh quad = TestScene.Quad();
			// Each uv2 corner lands on the centre of one lightmap texel through the scale-offset
			// set in Lightmapped, and Decoded picks that same texel from the corner.
			quad.uv2 = new[] { new Vector2(1, 1), new Vector2(0, 1), new Vector2(1, 0), new Vector2(0, 0) };
			Bake bake = New(surface);
			bake.lightmap.isEnabled = true;
			AssertEach(bake.Run(Lightmapped(quad, 0)), quad, surface, i => Tint * Decoded(quad.uv2[i]));
		}

		[Theory, InlineData(Surface.Smooth), InlineData(Surface.Flat)]
		public void Lightmap_FallsBackToUv_AndAnIndexOutsideTheLightmapsBakesNone(Surface surface)
		{
			Mesh quad = TestScene.Quad();
			Bake bake = New(surface);
			bake.lightmap.isEnabled = true;
			// The quad has no uv2 here, so the lightmap can only be read because this flag
			// switches the read to uv.
			bake.lightmap.readLightmapUsingUV1 = true;
			AssertEach(bake.Run(Lightmapped(quad, 0)), quad, surface, i => Tint * Decoded(quad.uv[i]));

			// Index 1 with a single entry in LightmapSettings.lightmaps is reported as
			// Invalid_Lightmap_Index, and the layer then adds nothing: the colour is the plain
			// tint.
			Mesh baked = bake.Run(Lightmapped(quad, 1));
			Assert.Contains(Info.Invalid_Lightmap_Index, bake.info);
			AssertEach(baked, quad, surface, i => Tint);
		}

		[Theory, InlineData(Surface.Smooth), InlineData(Surface.Flat)]
		public void Indirect_SolidColorAndANullCubeMapBakeSkyColor(Surface surface)
		{
			Mesh quad = TestScene.Quad();
			Color sky = new Color(0.5f, 0.7f, 0.9f, 1f);
			Bake bake = New(surface);
			bake.indirect.isEnabled = true;
			bake.indirect.skyColor = sky;
			// Without the cube map solver every vertex gets Tint * sky, whatever its normal.
			AssertEach(bake.Run(Plain(quad)), quad, surface, i => Tint * sky);

			// Switching to the cube map solver with no cube map assigned reports Invalid_Cubemap
			// and falls back to the sky colour.
			bake.indirect.solver = MMData_IndirectLighting.SOLVER.CubeMap;
			Mesh baked = bake.Run(Plain(quad));
			Assert.Contains(Info.Invalid_Cubemap, bake.info);
			AssertEach(baked, quad, surface, i => Tint * sky);
		}

		[Fact]
		public void Indirect_CubeMapBakesTheTexelByWorldNormalWithContrastAndIntensity()
		{
			Mesh quad = Pointing(TestScene.Quad());
			MeshRenderer renderer = Plain(quad);
			renderer.transform.rotation = Quaternion.Euler(0, 90, 0); // -z turns to -x, +x to -z
			Color sky = new Color(1f, 0.8f, 0.6f, 1f);
			Bake bake = CubeBake(Surface.Smooth, Sky());
			bake.indirect.skyColor = sky;
			bake.indirect.contrast = 1.5f;
			bake.indirect.intensity = 0.5f;
			// +y stays +y and (0.2, -1, 0.3) stays mostly -y after the turn. Worked for face -X =
			// (0.2, 0.8, 0.2): red is 1 * ((0.2 - 0.5) * 1.5 + 0.5) * 0.5 = 0.025 and green is 0.8
			// * ((0.8 - 0.5) * 1.5 + 0.5) * 0.5 = 0.38.
			CubemapFace[] hit = { CubemapFace.NegativeX, CubemapFace.NegativeZ, CubemapFace.PositiveY, CubemapFace.NegativeY };
			AssertEach(bake.Run(renderer), quad, Surface.Smooth, i => Tint * Lit(sky, Faces[(int)hit[i]], 1.5f, 0.5f));
		}

		[Fact]
		public void Indirect_UseMipMapsReadsTheChosenLevel()
		{
			// 8 x 8 has 4 levels; bias 0.5 chooses (int)Lerp(1, 3, 0.5) = 2. Each level is one colour on every face.
			Func<int, Color> level = m => new Color(0.1f + 0.2f * m, 0.7f - 0.2f * m, 0.3f + 0.1f * m, 1f);
			// Level m of an 8 x 8 face is 8 >> m texels wide, so the four levels hold 64, 16, 4
			// and 1 pixels.
			Cubemap cube = new Cubemap(8, TextureFormat.RGBA32, true);
			for (int m = 0; m < 4; m++)
			{
				for (int f = 0; f < 6; f++) cube.SetPixels(Fill(level(m), (8 >> m) * (8 >> m)), (CubemapFace)f, m);
				// Apply runs once, right after level 0: with its default argument it rebuilds the
				// smaller levels from level 0, so a later call would replace the levels written by
				// hand.
				if (m == 0) cube.Apply();
			}
			Mesh quad = Pointing(TestScene.Quad());
			Bake bake = CubeBake(Surface.Smooth, cube);
			bake.indirect.useMipMps = true;
			bake.indirect.mipmapBias = 0.5f;
			AssertEach(bake.Run(Plain(quad)), quad, Surface.Smooth, i => Tint * level(2));
		}

		[Theory, InlineData(false), InlineData(true)]
		public void FlatIndirect_SmoothKeepsTheCornersAndFlatGivesTheTriangleMean_WhateverTheAoSampling(bool flatSampling)
		{
			Mesh quad = Pointing(TestScene.Quad());
			Bake bake = CubeBake(Surface.Flat, Sky());
			// The AO sampling type is set to the opposite of the indirect one in both cases, so
			// the expected colours follow the indirect setting alone.
			bake.indirect.samplingType = flatSampling ? MMData_IndirectLighting.SAMPLING_TYPE.Flat : MMData_IndirectLighting.SAMPLING_TYPE.Smooth;
			bake.ao.samplingType = flatSampling ? MMData_AmbientOcclusion.SAMPLING_TYPE.Smooth : MMData_AmbientOcclusion.SAMPLING_TYPE.Flat;
			Mesh baked = bake.Run(Plain(quad));

			Color[] lit = { Faces[5], Faces[0], Faces[2], Faces[3] }; // -z, +x, +y, -y normals
			int[] tris = quad.triangles;
			// A Flat surface gives one baked vertex per triangle index.
			Assert.Equal(tris.Length, baked.vertexCount);
			for (int k = 0; k < tris.Length; k++)
			{
				// t is the first index of the triangle holding corner k: k = 4 gives t = 3.
				int t = k - k % 3;
				// Flat sampling averages the cube colours of the triangle's three source vertices;
				// Smooth keeps each corner's own colour.
				Near(Tint * (flatSampling ? (lit[tris[t]] + lit[tris[t + 1]] + lit[tris[t + 2]]) / 3f : lit[tris[k]]), baked.colors[k], k);
			}
		}

		[Theory, InlineData(Surface.Smooth), InlineData(Surface.Flat)]
		public void Ao_RaycastDarkensTheConcaveCornerAndLeavesTheOpenFloorWhite(Surface surface)
		{
			Mesh corner = Corner();
			// A white tint and no texture leave the baked colour as the AO term alone.
			Mesh baked = AoBake(surface).Run(TestScene.Renderer(corner, TestScene.Material(null, Color.white)));
			int[] src = Sources(corner, surface);
			for (int k = 0; k < src.Length; k++)
			{
				Color c = baked.colors[k];
				// Source vertices 0 and 1 are open floor and stay white; 2 and 3 sit under the
				// wall and must darken to a grey with equal channels; the wall vertices 4 to 7 are
				// not checked.
				if (src[k] < 2) Near(Color.white, c, k);
				else if (src[k] < 4)
				{
					Assert.InRange(c.r, 0.05f, 0.9f);
					Near(new Color(c.r, c.r, c.r, 1f), c, k);
				}
			}
		}

		[Fact]
		public void Ao_RaycastCountsHitsWithinRangeWhereverTheObjectStands()
		{
			Mesh corner = Corner();
			// Builds a fresh renderer on each call, so the two runs differ only in where the
			// object stands.
			Func<Vector3, Color[]> run = position =>
			{
				MeshRenderer renderer = TestScene.Renderer(corner, TestScene.Material(null, Color.white));
				renderer.transform.position = position;
				return AoBake(Surface.Smooth).Run(renderer).colors;
			};
			// Floor vertex 2 at (0, -1, 0): its rays up toward the wall end near the origin. The wall's
			// bottom vertices lie in the floor's plane, where grazing hits turn on rounding: floor only.
			Color[] nearOrigin = run(new Vector3(0f, -1f, -0.9f)), far = run(new Vector3(50f, 50f, 50f));
			// Only the four floor vertices are compared; with a Smooth surface baked index k is
			// source vertex k.
			for (int k = 0; k < 4; k++) Near(far[k], nearOrigin[k], k);
		}

		[Fact]
		public void Ao_ShadowColorPowerAlphaChannelAndDirtTextureShapeTheCorner()
		{
			Mesh corner = Corner();
			Bake bake = AoBake(Surface.Smooth);
			// Vertex 2 lies on the floor 0.1 in front of the wall, so it is occluded; each call
			// builds a new renderer and reads the bake's current settings.
			Func<Color> run = () => bake.Run(TestScene.Renderer(corner, TestScene.Material(null, Color.white))).colors[2];
			float ao = run().r; // black shadow: rgb = ao
			Assert.InRange(ao, 0.05f, 0.9f);

			// Power 2 squares the occlusion term.
			bake.ao.power = 2f;
			Near(new Color(ao * ao, ao * ao, ao * ao, 1f), run());
			bake.ao.power = 1f;

			bake.ao.shadowColor = Color.red; // Lerp(shadow * (1 - ao), white, ao)
			Near(new Color(1f - ao + ao * ao, ao, ao, 1f), run());

			// Saving to A leaves RGB white and writes the occlusion term into alpha.
			bake.ao.saveChannel = MMData_AmbientOcclusion.SAVE_CHANNEL.A;
			Near(new Color(1f, 1f, 1f, ao), run());
			bake.ao.saveChannel = MMData_AmbientOcclusion.SAVE_CHANNEL.RGB;

			bake.ao.shadowColor = Color.white;
			bake.ao.useDirtTexture = true;
			bake.ao.dirtTextureMaskWithAlpha = true;
			bake.ao.dirtTexture = TestScene.Solid(new Color(0.2f, 0.4f, 0.6f, 0.5f));
			// A dirt alpha of 0.5 halves the darkening, then the remaining darkness is squared and
			// tinted by the dirt colour. Worked for ao = 0.5: masked = 0.75, dark = 0.0625, red =
			// 0.2 * 0.0625 + 0.75 = 0.7625.
			float masked = 1f - (1f - ao) * 0.5f, dark = (1f - masked) * (1f - masked);
			Near(new Color(0.2f * dark + masked, 0.4f * dark + masked, 0.6f * dark + masked, 1f), run());
		}

		[Fact]
		public void ScaledRenderer_NormalsGoToWorldSpaceThroughTheInverseScale()
		{
			// The slope y = 0.8 x scaled (1, 4, 1) is y = 3.2 x in the world: its normal (-3.2, 1, 0) points mostly -x.
			MeshRenderer scaled = Plain(Slope());
			// The mesh normal (-0.8, 1, 0) times the inverse scale (1, 0.25, 1) is (-0.8, 0.25,
			// 0), which is (-3.2, 1, 0) times 0.25, so the -X face, Faces[1], lights every vertex.
			scaled.transform.localScale = new Vector3(1f, 4f, 1f);
			Bake cube = CubeBake(Surface.Smooth, Sky());
			// Sky colour, contrast and intensity are read back from the bake's own settings, not
			// set by the test.
			foreach (Color c in cube.Run(scaled).colors) Near(Tint * Lit(cube.indirect.skyColor, Faces[1], cube.indirect.contrast, cube.indirect.intensity), c);
			// Open ground: no ray around the true normal meets the slope.
			foreach (Color c in AoBake(Surface.Smooth).Run(scaled).colors) Near(Tint, c);
		}

		[Theory, InlineData(Surface.Smooth), InlineData(Surface.Flat)]
		public void Displace_MovesEachVertexAlongItsNormalByPoweredValueTimesStrength(Surface surface)
		{
			Mesh quad = TestScene.Quad();
			Bake bake = DisplaceBake(surface, MMData_MeshDisplace.SAVE_TYPE.DisplaceVertex);
			// Power 2, then strength 0.5: at uv (1, 1) the gray is 0.299 + 0.587 + 0.057 = 0.943,
			// so that vertex moves 0.943^2 * 0.5 = 0.4446 along its normal.
			bake.displace.power = 2f;
			bake.displace.strength = 0.5f;
			Vector3[] moved = bake.Run(Displaced(quad)).vertices;
			int[] src = Sources(quad, surface);
			Assert.Equal(src.Length, moved.Length);
			for (int k = 0; k < src.Length; k++)
			{
				float g = Gray(quad.uv[src[k]]);
				Vector3 expected = quad.vertices[src[k]] + quad.normals[src[k]] * (g * g * 0.5f);
				Assert.True(Vector3.Distance(expected, moved[k]) < 1e-4f, "vertex " + k + ": expected " + expected + ", got " + moved[k]);
			}
		}

		[Fact]
		public void Displace_RecalculatedNormalsAndTangentsFollowTheDisplacedSurfaceAndUv0()
		{
			Mesh quad = TestScene.Quad();
			// With the normals removed, the result's normals must come from recalculation; uv2
			// swaps each uv's x and y, so the UV1 set reads the gradient transposed.
			quad.normals = null;
			quad.uv2 = quad.uv.Select(uv => new Vector2(uv.y, uv.x)).ToArray();
			Bake bake = DisplaceBake(Surface.Smooth, MMData_MeshDisplace.SAVE_TYPE.DisplaceVertex);
			bake.displace.uvSet = MMData_MeshDisplace.UV_SET.UV1;
			bake.displace.recalculateTangents = true;
			Mesh baked = bake.Run(Displaced(quad));

			// Displaced along -z by Gray(uv2) = Gray(y, x): the plane z = -(0.587 x + 0.299 y + 0.057).
			Vector3 normal = -new Vector3(0.587f, 0.299f, 1f).normalized, alongU = new Vector3(1f, 0f, -0.587f).normalized;
			// One normal and one tangent per vertex, all equal because the displaced quad stays
			// planar.
			Assert.Equal(4, baked.normals.Length);
			for (int k = 0; k < 4; k++)
			{
				// Only the tangent's direction is compared; its w is not checked.
				Vector4 t = baked.tangents[k];
				Assert.True(Vector3.Distance(normal, baked.normals[k]) < 1e-3f, "normal " + k + ": " + baked.normals[k]);
				Assert.True(Vector3.Distance(alongU, new Vector3(t.x, t.y, t.z)) < 1e-3f, "tangent " + k + ": " + t);
			}
		}

		[Theory, InlineData(Surface.Smooth), InlineData(Surface.Flat)]
		public void Displace_SaveToColorDarkensByTheValueOverTheStrongest(Surface surface)
		{
			Mesh quad = TestScene.Quad();
			Bake bake = DisplaceBake(surface, MMData_MeshDisplace.SAVE_TYPE.SaveToColor);
			bake.displace.strength = 3f; // normalised away: the strongest vertex keeps the tint
			// The strongest value is the gray at uv (1, 1), 0.943; uv (0, 0) gives 0.057 / 0.943 =
			// 0.0604 of the tint.
			float strongest = Gray(new Vector2(1, 1));
			AssertEach(bake.Run(Displaced(quad)), quad, surface, i => { float n = Gray(quad.uv[i]) / strongest; return Tint * new Color(n, n, n, 1f); });
		}

		[Theory, InlineData(Surface.Smooth), InlineData(Surface.Flat)]
		public void Displace_AMissingUvSetIsReportedAndLeavesTheMeshAsItWas(Surface surface)
		{
			Mesh quad = TestScene.Quad(); // no uv2
			Bake bake = DisplaceBake(surface, MMData_MeshDisplace.SAVE_TYPE.DisplaceVertexAndSaveToColor);
			bake.displace.uvSet = MMData_MeshDisplace.UV_SET.UV1;
			Mesh baked = bake.Run(Displaced(quad));
			// Vertices stay at their source positions, one per corner when Flat, and the colours
			// are the plain tint.
			Assert.Contains(Info.Mesh_Has_No_UV1, bake.info);
			int[] src = Sources(quad, surface);
			Assert.Equal(src.Select(i => quad.vertices[i]).ToArray(), baked.vertices);
			AssertEach(baked, quad, surface, i => Tint);
		}

		// Scenes and settings

		static Bake New(Surface surface)
		{
			// Each Bake here starts from its defaults with only the surface type set; the builders
			// below enable one layer on top.
			Bake bake = new Bake();
			bake.surface.surfaceType = surface;
			return bake;
		}

		static Bake CubeBake(Surface surface, Cubemap cube)
		{
			Bake bake = New(surface);
			bake.indirect.isEnabled = true;
			bake.indirect.solver = MMData_IndirectLighting.SOLVER.CubeMap;
			bake.indirect.cubeMap = cube;
			return bake;
		}

		static Bake AoBake(Surface surface)
		{
			Bake bake = New(surface);
			bake.ao.isEnabled = true;
			return bake;
		}

		static Bake DisplaceBake(Surface surface, MMData_MeshDisplace.SAVE_TYPE saveType)
		{
			Bake bake = New(surface);
			bake.displace.isEnabled = true;
			bake.displace.saveType = saveType;
			return bake;
		}

		static MeshRenderer Plain(Mesh mesh) => TestScene.Renderer(mesh, TestScene.Material(null, Tint));

		static MeshRenderer Lightmapped(Mesh mesh, int index)
		{
			// A 2 x 2 lightmap from Texels, installed as the only entry of the global
			// LightmapSettings.lightmaps; the renderer's index picks that entry, and index 1
			// points past it.
			Texture2D lightmap = new Texture2D(2, 2, TextureFormat.RGBA32, false);
			lightmap.SetPixels(Texels);
			lightmap.Apply();
			LightmapSettings.lightmaps = new[] { new LightmapData { lightmapLight = lightmap } };
			MeshRenderer renderer = Plain(mesh);
			renderer.lightmapIndex = index;
			renderer.lightmapScaleOffset = new Vector4(0.5f, 0.5f, 0.25f, 0.25f);
			return renderer;
		}

		static MeshRenderer Displaced(Mesh mesh)
		{
			MeshRenderer renderer = Plain(mesh);
			// The displacement layer reads its height from _ParallaxMap; Gray gives that map's
			// value at each uv corner.
			renderer.sharedMaterials[0].SetTexture("_ParallaxMap", TestScene.Gradient(2, 2));
			return renderer;
		}

		/// <summary>Quad normals -z, +x, +y and mostly -y, one cube face each.</summary>
		static Mesh Pointing(Mesh quad)
		{
			// The fourth normal is not unit length; it still points mostly along -y.
			quad.normals = new[] { -Vector3.forward, Vector3.right, Vector3.up, new Vector3(0.2f, -1f, 0.3f) };
			return quad;
		}

		static Cubemap Sky()
		{
			// Each face is 4 x 4, so Fill writes 16 pixels of one Faces colour.
			Cubemap cube = new Cubemap(4, TextureFormat.RGBA32, false);
			for (int f = 0; f < 6; f++) cube.SetPixels(Fill(Faces[f], 16), (CubemapFace)f);
			cube.Apply();
			return cube;
		}

		/// <summary>Floor facing +y (0, 1 open at z = 0; 2, 3 at z = 0.9) before a wall at z = 1 facing it.</summary>
		static Mesh Corner()
		{
			Mesh mesh = new Mesh();
			// Triangles 0-2-1 and 1-2-3 form the floor, 4-6-5 and 5-6-7 the wall.
			mesh.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 0, 0.9f), new Vector3(1, 0, 0.9f), new Vector3(0, 0, 1), new Vector3(1, 0, 1), new Vector3(0, 1, 1), new Vector3(1, 1, 1) };
			mesh.normals = new[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up, -Vector3.forward, -Vector3.forward, -Vector3.forward, -Vector3.forward };
			mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 0.9f), new Vector2(1, 0.9f), new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
			mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 6, 5, 5, 6, 7 };
			return mesh;
		}

		/// <summary>An open 5 x 5 grid on the slope y = 0.8 x, facing (-0.8, 1, 0).</summary>
		static Mesh Slope()
		{
			Mesh mesh = new Mesh();
			// Vertex i sits at column i % 5 along x and row i / 5 along z, with y = 0.8 x.
			mesh.vertices = Enumerable.Range(0, 25).Select(i => new Vector3(i % 5, 0.8f * (i % 5), i / 5)).ToArray();
			mesh.uv = Enumerable.Range(0, 25).Select(i => new Vector2(i % 5 / 4f, i / 5 / 4f)).ToArray();
			// Each of the 16 cells, with o its first vertex, becomes the triangles (o, o + 5, o +
			// 6) and (o + 1, o, o + 6).
			mesh.triangles = Enumerable.Range(0, 16).SelectMany(q => { int o = q / 4 * 5 + q % 4; return new[] { o, o + 5, o + 6, o + 1, o, o + 6 }; }).ToArray();
			mesh.RecalculateNormals();
			return mesh;
		}

		// Expected values

		static Color Decoded(Vector2 uv)
		{
			// RGBM decodes as rgb * 5 * alpha. Worked for uv (1, 0), texel 1 = (0.1, 0.2, 0.3,
			// 0.4): (0.2, 0.4, 0.6).
			Color t = Texels[(int)uv.y * 2 + (int)uv.x];
			return new Color(t.r * 5f * t.a, t.g * 5f * t.a, t.b * 5f * t.a, 1f);
		}

		static Color Lit(Color sky, Color face, float contrast, float intensity)
		{
			// Contrast scales the face colour about 0.5, then the sky colour and the intensity
			// multiply it.
			Func<float, float, float> c = (s, f) => s * ((f - 0.5f) * contrast + 0.5f) * intensity;
			return new Color(c(sky.r, face.r), c(sky.g, face.g), c(sky.b, face.b), 1f);
		}

		/// <summary>Grayscale of TestScene.Gradient(2, 2) at a uv corner: pixel (u, v, 0.5).</summary>
		static float Gray(Vector2 uv) => 0.299f * uv.x + 0.587f * uv.y + 0.114f * 0.5f;

		static Color[] Fill(Color color, int count) => Enumerable.Repeat(color, count).ToArray();

		/// <summary>The source vertex of each baked vertex: itself when smooth, the triangle corner when flat.</summary>
		static int[] Sources(Mesh source, Surface surface) => surface == Surface.Flat ? source.triangles : Enumerable.Range(0, source.vertexCount).ToArray();

		static void AssertEach(Mesh baked, Mesh source, Surface surface, Func<int, Color> expected)
		{
			int[] src = Sources(source, surface);
			Color[] colors = baked.colors;
			// The counts must match before any colour is compared.
			Assert.Equal(src.Length, colors.Length);
			for (int k = 0; k < src.Length; k++) Near(expected(src[k]), colors[k], k);
		}

		static void Near(Color expected, Color actual, int vertex = -1)
		{
			// Each channel must lie within 1e-4; the vertex index, -1 when not given, only labels
			// the failure message.
			bool near = Math.Abs(expected.r - actual.r) < 1e-4f && Math.Abs(expected.g - actual.g) < 1e-4f && Math.Abs(expected.b - actual.b) < 1e-4f && Math.Abs(expected.a - actual.a) < 1e-4f;
			Assert.True(near, "vertex " + vertex + ": expected " + expected + ", got " + actual);
		}
	}
}
