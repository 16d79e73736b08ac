/*
 * Tests MMGenerator.GenerateTerrain on small synthetic terrains: chunk geometry and seams, splat
 * blending with each alpha mode, per-triangle sampling on flat surfaces, lightmap and indirect
 * multiplication, ambient occlusion, problem reporting, and the optimize options. Run holds one
 * settings object per section and passes them in GenerateTerrain's order, filling the out info
 * arrays. MakeTerrain builds an 8 x 1 x 8 terrain from a height function and splat textures. Flat
 * makes it level. Near and AllNear compare colours per channel within a tolerance.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using ZennoLors.MeshMaterializer;
using INFO = ZennoLors.MeshMaterializer.MMGenerator.CONVERTION_INFO;

namespace ZennoLors.MeshMaterializer.Tests
{
	public class TerrainTests
	{
		/// <summary>
		/// Resets before every test, since xUnit makes a new instance per test.
		/// </summary>
		public TerrainTests() { TestScene.ResetEngine(); }

		/// <summary>The settings of one GenerateTerrain call: one chunk of 3 x 3 vertices, the rest as new.</summary>
		class Run
		{
			/// <summary>
			/// The other sections start from their defaults, and tests change only the fields they
			/// exercise.
			/// </summary>
			public MMData_TerrainToMesh toMesh = new MMData_TerrainToMesh { vertexCountHorizontal = 3, vertexCountVertical = 3 };
			public MMData_SurfaceInfo surface = new MMData_SurfaceInfo();
			public MMData_TerrainTexture texture = new MMData_TerrainTexture();
			public MMData_Lightmap lightmap = new MMData_Lightmap();
			public MMData_IndirectLighting indirect = new MMData_IndirectLighting();
			public MMData_AmbientOcclusion ao = new MMData_AmbientOcclusion();
			public MMData_Optimize optimize = new MMData_Optimize();
			public INFO[] info;
			public string[] infoFull;

			public Mesh[] Go(Terrain _terrain, MMGenerator.ProgressFunction _callback = null)
			{
				// info and infoFull are overwritten on every call.
				return MMGenerator.GenerateTerrain(_terrain, toMesh, surface, texture, lightmap, indirect, ao, optimize, _callback, out info, out infoFull);
			}
		}

		/// <summary>8 x 1 x 8 terrain of 17 x 17 heights; one splat prototype per texture, tiled once over it.</summary>
		static Terrain MakeTerrain(Func<int, int, float> _height, params Texture2D[] _splats)
		{
			TerrainData data = new TerrainData();
			data.heightmapResolution = 17;
			data.size = new Vector3(8, 1, 8);
			// Heights are indexed [row, column], so row y runs along z. With a size height of 1, a
			// stored height equals the world y.
			float[,] heights = new float[17, 17];
			for (int y = 0; y < 17; y++)
				for (int x = 0; x < 17; x++) heights[y, x] = _height(x, y);
			data.SetHeights(0, 0, heights);
			// A tile size equal to the 8 x 8 terrain maps each texture once over the whole
			// surface.
			data.splatPrototypes = _splats.Select(t => new SplatPrototype { texture = t, tileSize = new Vector2(8, 8) }).ToArray();
			// Each alphamap cell covers 1 x 1 unit.
			data.alphamapResolution = 8;
			Terrain terrain = new GameObject("Terrain").AddComponent<Terrain>();
			terrain.terrainData = data;
			return terrain;
		}

		static Terrain Flat(params Texture2D[] _splats) => MakeTerrain((x, y) => 0f, _splats);

		static void Near(Color _expected, Color _actual, float _tolerance = 1e-3f)
		{
			// Passes only when every channel, alpha included, is within the absolute tolerance.
			Assert.True(Mathf.Abs(_expected.r - _actual.r) < _tolerance && Mathf.Abs(_expected.g - _actual.g) < _tolerance
				&& Mathf.Abs(_expected.b - _actual.b) < _tolerance && Mathf.Abs(_expected.a - _actual.a) < _tolerance, "expected " + _expected + ", got " + _actual);
		}

		static void AllNear(Color _expected, Mesh[] _chunks)
		{
			foreach (Mesh chunk in _chunks)
			{
				// Every chunk must carry one colour per vertex.
				Assert.Equal(chunk.vertexCount, chunk.colors.Length);
				foreach (Color c in chunk.colors) Near(_expected, c);
			}
		}

		[Theory]
		[InlineData(MMData_SurfaceInfo.SURFACE_TYPE.Smooth)]
		[InlineData(MMData_SurfaceInfo.SURFACE_TYPE.Flat)]
		public void Chunks_LieOnTheTerrainsHeightsAndMeetAtTheirEdges(MMData_SurfaceInfo.SURFACE_TYPE _surface)
		{
			// Heights vary from 0.1 to 0.9, so vertices lie at differing heights.
			Terrain terrain = MakeTerrain((x, y) => 0.5f + 0.4f * Mathf.Sin(x * 0.7f) * Mathf.Cos(y * 0.5f), TestScene.Solid(Color.white));
			// Away from the origin: SampleHeight takes world positions, the chunks are local.
			terrain.transform.position = new Vector3(100, 0, 50);
			Run run = new Run();
			run.surface.surfaceType = _surface;
			// Two by two chunks of 5 x 4 vertices, which is 4 x 3 quads. That gives 12 quads, 2
			// triangles each, 3 indices each: 72 indices.
			run.toMesh = new MMData_TerrainToMesh { chunkCountHorizontal = 2, chunkCountVertical = 2, vertexCountHorizontal = 5, vertexCountVertical = 4 };

			Mesh[] chunks = run.Go(terrain);

			Assert.Equal(new[] { INFO.Ok }, run.info);
			Assert.Equal(4, chunks.Length);
			foreach (Mesh chunk in chunks)
			{
				Assert.Equal(4 * 3 * 6, chunk.triangles.Length);
				// Smooth shares the 20 grid vertices. Flat has one vertex per triangle index.
				Assert.Equal(_surface == MMData_SurfaceInfo.SURFACE_TYPE.Smooth ? 5 * 4 : chunk.triangles.Length, chunk.vertexCount);
				foreach (Vector3 v in chunk.vertices)
					Assert.Equal(terrain.SampleHeight(terrain.transform.position + new Vector3(v.x, 0, v.z)), v.y, 4);
			}

			// Chunk (hC, vC) is at hC * 2 + vC and covers x from 4 hC, z from 4 vC.
			Assert.True((Corner(chunks[0], 1) - new Vector3(0, 0, 0)).magnitude < 1e-4f && (Corner(chunks[0], -1) - new Vector3(4, 0, 4)).magnitude < 1e-4f);
			Assert.True((Corner(chunks[2], 1) - new Vector3(4, 0, 0)).magnitude < 1e-4f && (Corner(chunks[1], 1) - new Vector3(0, 0, 4)).magnitude < 1e-4f);
			// Chunks 0 and 2 meet at x = 4, chunks 0 and 1 at z = 4, and chunks 1 and 3 at x = 4.
			AssertSameEdge(chunks[0], chunks[2], v => v.x, 4f);
			AssertSameEdge(chunks[0], chunks[1], v => v.z, 4f);
			AssertSameEdge(chunks[1], chunks[3], v => v.x, 4f);
		}

		/// <summary>The lowest (1) or highest (-1) x, z corner of a chunk, y dropped.</summary>
		static Vector3 Corner(Mesh _chunk, int _sign)
		{
			Vector3[] v = _chunk.vertices;
			// With sign -1 the minimum of -x is -max, and multiplying by -1 again gives the
			// maximum. For x values {0, 4}, sign 1 gives 0 and sign -1 gives 4.
			return new Vector3(_sign * v.Min(p => _sign * p.x), 0, _sign * v.Min(p => _sign * p.z));
		}

		static void AssertSameEdge(Mesh _a, Mesh _b, Func<Vector3, float> _axis, float _at)
		{
			// Keeps the vertices lying on the plane where the axis value equals _at.
			Vector3[] a = _a.vertices.Where(v => Mathf.Abs(_axis(v) - _at) < 1e-4f).ToArray();
			Vector3[] b = _b.vertices.Where(v => Mathf.Abs(_axis(v) - _at) < 1e-4f).ToArray();
			Assert.NotEmpty(a);
			Assert.Equal(a.Length, b.Length);
			// Equal counts and a match for every point mean the two edges share their vertices,
			// leaving no gap.
			foreach (Vector3 p in a) Assert.Contains(b, q => (p - q).magnitude < 1e-4f);
		}

		[Theory]
		[InlineData(MMData_TerrainTexture.ALPHA.TextureAlpha, 0.4f, 1f)]
		[InlineData(MMData_TerrainTexture.ALPHA.TextureAlphaInvert, 0.6f, 0f)]
		[InlineData(MMData_TerrainTexture.ALPHA.One, 1f, 1f)]
		[InlineData(MMData_TerrainTexture.ALPHA.Zero, 0f, 0f)]
		public void TerrainTexture_IsTheAlphamapWeightedSumWithTheAlphaMode(MMData_TerrainTexture.ALPHA _alpha, float _leftAlpha, float _rightAlpha)
		{
			// Opaque red and blue with alpha 0.2. On the left half the TextureAlpha mode gives
			// 0.25 x 1 + 0.75 x 0.2 = 0.4, and the inverted mode gives 0.6.
			Terrain terrain = Flat(TestScene.Solid(new Color(1, 0, 0, 1)), TestScene.Solid(new Color(0, 0, 1, 0.2f)));
			// Left half of the alphamap 1/4 red + 3/4 blue, right half red only.
			float[,,] alphas = new float[8, 8, 2];
			for (int y = 0; y < 8; y++)
				for (int x = 0; x < 8; x++) { alphas[y, x, 0] = x < 4 ? 0.25f : 1f; alphas[y, x, 1] = x < 4 ? 0.75f : 0f; }
			terrain.terrainData.SetAlphamaps(0, 0, alphas);
			Run run = new Run();
			run.texture.alpha = _alpha;

			Mesh chunk = run.Go(terrain)[0];

			Vector3[] vertices = chunk.vertices;
			Color[] colors = chunk.colors;
			for (int i = 0; i < vertices.Length; i++)
			{
				// Only the x = 0 and x = 8 columns are checked. The middle column at x = 4 sits on
				// the boundary between the halves.
				if (vertices[i].x < 1e-4f) Near(new Color(0.25f, 0, 0.75f, _leftAlpha), colors[i]);
				else if (vertices[i].x > 8 - 1e-4f) Near(new Color(1, 0, 0, _rightAlpha), colors[i]);
			}
		}

		[Theory]
		[InlineData(MMData_TerrainTexture.SAMPLING_TYPE.Smooth)]
		[InlineData(MMData_TerrainTexture.SAMPLING_TYPE.FlatHard)]
		[InlineData(MMData_TerrainTexture.SAMPLING_TYPE.FlatSmooth)]
		[InlineData(MMData_TerrainTexture.SAMPLING_TYPE.FlatSmoother)]
		public void FlatTerrainTexture_FollowsTheSamplingTypePerTriangle(MMData_TerrainTexture.SAMPLING_TYPE _sampling)
		{
			// An uneven 3 x 3 texture tiled once, so colours are not linear across a triangle.
			float[] r = { 0.1f, 0.9f, 0.3f, 0.7f, 0f, 0.5f, 1f, 0.2f, 0.6f };
			// Red differs from texel to texel, and green is 1 minus red, so wrong weighting shows
			// in both channels.
			Texture2D texture = new Texture2D(3, 3, TextureFormat.RGBA32, false);
			texture.SetPixels(r.Select(v => new Color(v, 1 - v, 0.5f, 1)).ToArray());
			texture.Apply();
			Run run = new Run();
			run.surface.surfaceType = MMData_SurfaceInfo.SURFACE_TYPE.Flat;
			run.texture.samplingType = _sampling;
			// Four by four vertices give 3 x 3 quads, 18 triangles, 54 indices.
			run.toMesh.vertexCountHorizontal = run.toMesh.vertexCountVertical = 4;

			Mesh chunk = run.Go(Flat(texture))[0];

			// The code samples at uv * 0.999: at each corner, and at the triangle's centroid.
			Func<Vector2, Color> sample = uv => texture.GetPixelBilinear(uv.x * 0.999f, uv.y * 0.999f);
			Vector2[] uvs = chunk.uv;
			Color[] colors = chunk.colors;
			int[] tris = chunk.triangles;
			Assert.Equal(3 * 3 * 6, tris.Length);
			for (int t = 0; t < tris.Length; t += 3)
			{
				Color[] corner = { sample(uvs[tris[t]]), sample(uvs[tris[t + 1]]), sample(uvs[tris[t + 2]]) };
				Color centre = sample((uvs[tris[t]] + uvs[tris[t + 1]] + uvs[tris[t + 2]]) / 3f);
				Color mean = (corner[0] + corner[1] + corner[2]) / 3f;
				for (int k = 0; k < 3; k++)
				{
					// Smooth uses the vertex's own corner. FlatHard uses the centroid. FlatSmooth
					// uses the mean of the three corners. FlatSmoother averages the three corners
					// with the centroid.
					Color expected = _sampling == MMData_TerrainTexture.SAMPLING_TYPE.Smooth ? corner[k]
						: _sampling == MMData_TerrainTexture.SAMPLING_TYPE.FlatHard ? centre
						: _sampling == MMData_TerrainTexture.SAMPLING_TYPE.FlatSmooth ? mean
						: (corner[0] + corner[1] + corner[2] + centre) / 4f;
					// Flat surfaces give each corner its own vertex, so each triangle can hold its
					// own colour.
					Near(expected, colors[tris[t + k]]);
				}
			}
		}

		[Fact]
		public void LightmapAndIndirectLight_MultiplyTheChunkColours()
		{
			Terrain terrain = Flat(TestScene.Solid(new Color(0.8f, 0.6f, 0.4f)));
			// Index 1 selects the second entry. The white first entry makes index 0 valid but
			// unused.
			terrain.lightmapIndex = 1;
			LightmapSettings.lightmaps = new[] { new LightmapData { lightmapLight = TestScene.Solid(Color.white) }, new LightmapData { lightmapLight = TestScene.Solid(new Color(0.2f, 0.1f, 0.05f, 0.5f)) } };
			Run run = new Run();
			run.lightmap.isEnabled = true;
			run.indirect.isEnabled = true;
			run.indirect.skyColor = new Color(0.5f, 1f, 0.8f);
			int progress = 0;

			Mesh[] chunks = run.Go(terrain, (_info, _value) => progress++);

			// Lightmap decoded: rgb x 5 x a = (0.5, 0.25, 0.125).
			Assert.Equal(new[] { INFO.Ok }, run.info);
			// Decoding 0.2 x 5 x 0.5 and so on gives (0.5, 0.25, 0.125). Times texture and sky,
			// this is (0.2, 0.15, 0.04) with alpha 1.
			AllNear(new Color(0.8f * 0.5f * 0.5f, 0.6f * 0.25f * 1f, 0.4f * 0.125f * 0.8f, 1f), chunks);
			// The callback must have been called at least once.
			Assert.True(progress > 0);
		}

		[Fact]
		public void Ao_DarkensATrenchAndLeavesOpenGroundWhite()
		{
			// A trench 1 unit deep along z at x = 3.5 .. 4.5, flat ground at height 1 elsewhere.
			Terrain terrain = MakeTerrain((x, y) => x >= 7 && x <= 9 ? 0f : 1f);
			Run run = new Run();
			// With the texture off, only ambient occlusion shapes the colours.
			run.texture.isEnabled = false;
			// Nine vertices across 8 units are 1 unit apart, so vertices land at x = 4 (in the
			// trench) and x = 1 (open ground).
			run.toMesh.vertexCountHorizontal = run.toMesh.vertexCountVertical = 9;
			run.ao.isEnabled = true;
			run.ao.rayCount = 16;

			Mesh chunk = run.Go(terrain)[0];

			Vector3[] vertices = chunk.vertices;
			Color[] colors = chunk.colors;
			int trench = Array.FindIndex(vertices, v => v.x == 4 && v.z == 4);
			int open = Array.FindIndex(vertices, v => v.x == 1 && v.z == 4);
			Assert.Equal(0f, vertices[trench].y, 4);
			Near(Color.white, colors[open]);
			Assert.True(colors[trench].r < 0.9f, "trench " + colors[trench]);
			// Ambient occlusion darkens all three colour channels equally and keeps alpha at 1.
			Near(new Color(colors[trench].r, colors[trench].r, colors[trench].r, 1), colors[trench]);
		}

		[Theory]
		[InlineData("no terrain-to-mesh", INFO.TerrainToMesh_Is_Not_Active)]
		[InlineData("no terrain", INFO.Terrain_Is_Not_Valid)]
		[InlineData("no terrain data", INFO.Terrain_Is_Not_Valid)]
		[InlineData("no splat prototypes", INFO.Terrain_Has_No_Textures)]
		[InlineData("null splat texture", INFO.Terrain_Splatmap_Is_Null)]
		[InlineData("unreadable splat texture", INFO.Terrain_Splatmap_Is_Not_Readable)]
		[InlineData("lightmap index outside", INFO.Terrain_Invalid_Lightmap_Index)]
		[InlineData("unreadable lightmap", INFO.Terrain_Lightmap_Is_Not_Readable)]
		[InlineData("null cube map", INFO.Invalid_Cubemap)]
		public void Problem_IsReportedAndSwitchesItsOptionOff(string _case, INFO _expected)
		{
			Texture2D unreadable = TestScene.Solid(Color.red);
			// Passing true as the second argument makes the texture no longer readable.
			unreadable.Apply(false, true);
			Terrain terrain = Flat(TestScene.Solid(Color.red));
			Run run = new Run();
			// When a problem switches its option off, the chunks are expected to take this default
			// colour.
			run.surface.defaultColor = new Color(0.3f, 0.6f, 0.9f);
			Color expected = run.surface.defaultColor;
			switch (_case)
			{
				case "no terrain-to-mesh": run.toMesh = null; break;
				case "no terrain": terrain = null; break;
				case "no terrain data": terrain.terrainData = null; break;
				case "no splat prototypes": terrain.terrainData.splatPrototypes = new SplatPrototype[0]; break;
				case "null splat texture": terrain.terrainData.splatPrototypes = new[] { new SplatPrototype() }; break;
				case "unreadable splat texture": terrain.terrainData.splatPrototypes = new[] { new SplatPrototype { texture = unreadable } }; break;
				case "lightmap index outside":
					// Only one lightmap exists, so index 1 is out of range. With the texture off,
					// the colour comes from the default alone.
					terrain.lightmapIndex = 1;
					LightmapSettings.lightmaps = new[] { new LightmapData { lightmapLight = TestScene.Solid(Color.white) } };
					run.lightmap.isEnabled = true; run.texture.isEnabled = false; break;
				case "unreadable lightmap":
					terrain.lightmapIndex = 0;
					LightmapSettings.lightmaps = new[] { new LightmapData { lightmapLight = unreadable } };
					run.lightmap.isEnabled = true; run.texture.isEnabled = false; break;
				case "null cube map":
					run.indirect.isEnabled = true; run.indirect.solver = MMData_IndirectLighting.SOLVER.CubeMap;
					// For the missing cube map, the expected colour becomes the sky colour instead
					// of the default.
					run.indirect.skyColor = expected = new Color(0.9f, 0.5f, 0.2f); run.texture.isEnabled = false; break;
			}

			Mesh[] chunks = run.Go(terrain);

			Assert.Equal(new[] { _expected }, run.info);
			// Each problem gives exactly one info code and one full text.
			Assert.Single(run.infoFull);
			// All three cases beginning "no terrain", including the one without terrain-to-mesh
			// settings, return null instead of chunks.
			if (_case.StartsWith("no terrain")) Assert.Null(chunks);
			else AllNear(expected, chunks);
		}

		[Fact]
		public void OptimizeWithoutUv_KeepsColours_AndIndirectLightRunsWithoutACallback()
		{
			Run run = new Run();
			run.optimize.isEnabled = true;
			// The UVs are dropped, yet colours must still reflect the texture and sky.
			run.optimize.saveUV = false;
			run.indirect.isEnabled = true;
			run.indirect.skyColor = new Color(0.5f, 0.25f, 1f);

			Mesh[] chunks = run.Go(Flat(TestScene.Solid(new Color(0.8f, 0.8f, 0.4f))), null);

			Assert.Empty(chunks[0].uv);
			Assert.Equal(9, chunks[0].vertexCount);
			// Texture times sky: 0.8 x 0.5 = 0.4, 0.8 x 0.25 = 0.2, 0.4 x 1 = 0.4.
			AllNear(new Color(0.4f, 0.2f, 0.4f, 1f), chunks);
		}

		[Fact]
		public void FlatWithoutSavedColours_IsStillOneVertexPerTriangleCorner()
		{
			Run run = new Run();
			run.surface.surfaceType = MMData_SurfaceInfo.SURFACE_TYPE.Flat;
			run.optimize.isEnabled = true;
			run.optimize.saveColor = false;

			Mesh chunk = run.Go(Flat(TestScene.Solid(Color.white)))[0];

			Assert.Empty(chunk.colors);
			// Three by three vertices make 2 x 2 quads, 8 triangles. Indices 0 to 23 in order mean
			// every corner keeps its own vertex even without saved colours.
			Assert.Equal(Enumerable.Range(0, 24), chunk.triangles);
		}
	}
}
