/*
 * Runs the texture and colour path of mesh conversion end to end and checks the codes it reports.
 * Each test builds a mesh and material through TestScene, configures a Bake, calls Run on a
 * renderer and recomputes the expected colours from the same textures with GetPixelBilinear,
 * comparing them through AssertColor at 1e-4 per channel. The info list is expected to hold
 * exactly Ok, exactly one stop code beside a null mesh, or a problem code beside a mesh baked
 * without the failing input.
 */
using UnityEngine;
using Xunit;
using ZennoLors.MeshMaterializer;
using Info = ZennoLors.MeshMaterializer.MMGenerator.CONVERTION_INFO;

namespace ZennoLors.MeshMaterializer.Tests
{
	/// <summary>Mesh conversion through MMGenerator.GenerateMesh, as a host calls it.</summary>
	public class MeshConversionTests
	{
		/// <summary>
		/// Resets engine state before each test; xUnit builds a new instance for every test.
		/// </summary>
		public MeshConversionTests() { TestScene.ResetEngine(); }

		[Fact]
		public void Smooth_EachVertexIsTextureAtScaledUvTimesTintAndVertexColour()
		{
			Texture2D texture = TestScene.Gradient(4, 4);
			Color tint = new Color(0.5f, 0.8f, 1f, 0.6f);
			Material material = TestScene.Material(texture, tint);
			// The main texture is read at scale * uv + offset: corner (1, 1) reads at (0.7, 0.85).
			Vector2 scale = new Vector2(0.5f, 0.75f), offset = new Vector2(0.2f, 0.1f);
			material.SetTextureScale("_MainTex", scale);
			material.SetTextureOffset("_MainTex", offset);
			Mesh source = TestScene.Quad();
			Color[] sourceColors = source.colors;
			Bake bake = new Bake();
			// Vertex colours join the product only because this flag is set.
			bake.texture.includeVertexColor = true;

			Mesh mesh = bake.Run(TestScene.Renderer(source, material));

			Assert.Equal(new[] { Info.Ok }, bake.info);
			Assert.Equal(4, mesh.vertexCount);
			Color[] colors = mesh.colors;
			for (int i = 0; i < 4; i++)
			{
				Vector2 uv = Vector2.Scale(scale, source.uv[i]) + offset;
				// ALPHA One sets the texel's alpha to 1; the vertex colour's alpha is forced to 1.
				Color expected = Opaque(texture.GetPixelBilinear(uv.x, uv.y)) * tint * Opaque(sourceColors[i]);
				AssertColor(expected, colors[i]);
			}
			// The source mesh's own colours are left as they were.
			Assert.Equal(sourceColors, source.colors);
		}

		[Fact]
		public void FlatHard_EachCornerGetsTheTextureAtTheTriangleCentroid()
		{
			Texture2D texture = TestScene.Gradient(4, 4);
			Color tint = new Color(0.9f, 0.7f, 0.5f, 1f);
			Mesh source = TestScene.Quad();
			Bake bake = new Bake();
			bake.surface.surfaceType = MMData_SurfaceInfo.SURFACE_TYPE.Flat;
			bake.texture.samplingType = MMData_MeshTextureAndColor.SAMPLING_TYPE.FlatHard;
			bake.texture.includeVertexColor = true;

			Mesh mesh = bake.Run(TestScene.Renderer(source, TestScene.Material(texture, tint)));

			int[] indices = source.triangles;
			// A Flat surface gives one vertex per triangle index, numbered in order.
			Assert.Equal(indices.Length, mesh.vertexCount);
			Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, mesh.triangles);
			Vector2[] uv = source.uv;
			Color[] vc = source.colors;
			for (int k = 0; k < indices.Length; k++)
			{
				// t is the first index of corner k's triangle; a, b and c are its three source
				// vertices.
				int t = k - k % 3, a = indices[t], b = indices[t + 1], c = indices[t + 2];
				Vector2 centroid = (uv[a] + uv[b] + uv[c]) / 3f;
				// Flat sampling gives the vertex colour the triangle's mean, alpha 1.
				Color expected = Opaque(texture.GetPixelBilinear(centroid.x, centroid.y)) * tint * Opaque((vc[a] + vc[b] + vc[c]) / 3f);
				// Each corner keeps the position of its source vertex.
				Assert.Equal(source.vertices[indices[k]], mesh.vertices[k]);
				AssertColor(expected, mesh.colors[k]);
			}
		}

		[Fact]
		public void SecondTexture_DecalBlendAndSecondTextureAlpha()
		{
			Texture2D main = TestScene.Gradient(4, 4);
			Texture2D detail = new Texture2D(2, 2, TextureFormat.RGBA32, false);
			detail.SetPixels(new[] { new Color(1, 0, 0, 0.2f), new Color(0, 1, 0, 0.9f), new Color(0, 0, 1, 0.5f), new Color(1, 1, 0, 0f) });
			detail.Apply();
			// uv2 reaches 0.8, past the last texel centre at 0.75, where Clamp keeps a bilinear
			// read on the edge texel instead of wrapping to the far side.
			detail.wrapMode = TextureWrapMode.Clamp;
			Color tint = new Color(0.8f, 0.6f, 1f, 1f);
			Material material = TestScene.Material(main, tint);
			material.SetTexture("_Detail", detail);
			Vector2 scale = new Vector2(0.5f, 0.5f), offset = new Vector2(0.3f, 0.2f);
			material.SetTextureScale("_Detail", scale);
			material.SetTextureOffset("_Detail", offset);
			Mesh source = TestScene.Quad();
			Bake bake = new Bake();
			bake.texture.texture_2_Name = "_Detail";
			bake.texture.texture_2_blendType = MMData_MeshTextureAndColor.BLEND_TYPE.Decal;
			bake.texture.alpha = MMData_MeshTextureAndColor.ALPHA.SeconTextureAlpha;

			Mesh mesh = bake.Run(TestScene.Renderer(source, material));

			Assert.Equal(new[] { Info.Ok }, bake.info);
			for (int i = 0; i < 4; i++)
			{
				// uv2 runs from (0.3, 0.2) at corner (0, 0) to (0.8, 0.7) at corner (1, 1).
				Vector2 uv = source.uv[i], uv2 = Vector2.Scale(scale, uv) + offset;
				Color second = detail.GetPixelBilinear(uv2.x, uv2.y);
				// Decal lerps from the main texel to the second by the second's alpha, and
				// SeconTextureAlpha then takes the alpha from the second texture.
				Color blended = Color.Lerp(main.GetPixelBilinear(uv.x, uv.y), second, second.a);
				blended.a = second.a;
				AssertColor(blended * tint, mesh.colors[i]);
			}
		}

		[Theory]
		[InlineData(MMData_SurfaceInfo.SURFACE_TYPE.Smooth)]
		[InlineData(MMData_SurfaceInfo.SURFACE_TYPE.Flat)]
		public void NoVertexColours_ReadAsWhiteInTheVertexAlphaBlendAndAlphaModes(MMData_SurfaceInfo.SURFACE_TYPE _surface)
		{
			Color second = new Color(0.9f, 0.7f, 0.1f, 0.3f);
			Material material = TestScene.Material(TestScene.Solid(new Color(0.2f, 0.4f, 0.6f, 0.5f)), Color.white);
			material.SetTexture("_Detail", TestScene.Solid(second));
			Mesh source = TestScene.Quad();
			source.colors = null;
			Bake bake = new Bake();
			bake.surface.surfaceType = _surface;
			bake.texture.texture_2_Name = "_Detail";
			bake.texture.texture_2_blendType = MMData_MeshTextureAndColor.BLEND_TYPE.VertexColorAlpha;
			bake.texture.alpha = MMData_MeshTextureAndColor.ALPHA.VertexAlphaInvert;

			Mesh mesh = bake.Run(TestScene.Renderer(source, material));

			// Vertex alpha 1: the blend gives the second texture and the inverted alpha is 0.
			Assert.Equal(_surface == MMData_SurfaceInfo.SURFACE_TYPE.Flat ? 6 : 4, mesh.colors.Length);
			foreach (Color color in mesh.colors) AssertColor(new Color(second.r, second.g, second.b, 0f), color);
		}

		[Fact]
		public void SharedTexture_EachMaterialKeepsItsOwnScaleAndOffset()
		{
			Texture2D texture = TestScene.Gradient(4, 4);
			Vector2 scale = new Vector2(0.25f, 0.25f), offset = new Vector2(0.5f, 0.1f);
			// Both materials share one texture under all three names; only the second gets scale
			// and offset, so a match at vertex 3 shows that submesh 1 used its own material's
			// values.
			Material[] materials = { TestScene.Material(texture, Color.white), TestScene.Material(texture, Color.white) };
			foreach (Material material in materials) { material.SetTexture("_Detail", texture); material.SetTexture("_ParallaxMap", texture); }
			foreach (string name in new[] { "_MainTex", "_Detail", "_ParallaxMap" }) { materials[1].SetTextureScale(name, scale); materials[1].SetTextureOffset(name, offset); }
			Mesh source = TestScene.Quad();
			source.subMeshCount = 2;
			// Vertices 1 and 2 sit in both submeshes; vertex 3 only in submesh 1.
			source.SetTriangles(new[] { 0, 2, 1 }, 0);
			source.SetTriangles(new[] { 1, 2, 3 }, 1);
			Bake bake = new Bake();
			bake.texture.texture_2_Name = "_Detail";
			bake.texture.texture_2_blendType = MMData_MeshTextureAndColor.BLEND_TYPE.Multiply;
			bake.displace.isEnabled = true;
			// Displacement reads the red channel, so vertex 3 moves along its normal by texel.r.
			bake.displace.readFrom = MMData_MeshDisplace.READ_FROM.R;

			Mesh mesh = bake.Run(TestScene.Renderer(source, materials));

			// Vertex 3, uv (1, 1), is in submesh 1 only: all three maps are read at scale + offset.
			Color texel = texture.GetPixelBilinear(scale.x + offset.x, scale.y + offset.y);
			AssertColor(Opaque(texel * texel), mesh.colors[3]);
			Assert.True(Vector3.Distance(source.vertices[3] + source.normals[3] * texel.r, mesh.vertices[3]) < 1e-4f, "vertex 3: " + mesh.vertices[3]);
		}

		[Fact]
		public void DisabledTextureSection_BakesTheDefaultColourWhateverItsVertexColourFlag()
		{
			Bake bake = new Bake();
			bake.texture.isEnabled = false;
			bake.texture.includeVertexColor = true;
			bake.surface.defaultColor = new Color(0.3f, 0.6f, 0.9f, 0.7f);

			Mesh mesh = bake.Run(TestScene.Renderer(TestScene.Quad(), TestScene.Material(TestScene.Solid(Color.red), Color.white)));

			// Every colour equals the default, alpha 0.7 included; the vertex colour flag has no
			// effect.
			foreach (Color color in mesh.colors) AssertColor(bake.surface.defaultColor, color);
		}

		[Fact]
		public void SkinnedRenderer_MeshAndMaterialsComeFromTheSkinnedMeshRenderer()
		{
			Color texel = new Color(0.2f, 0.4f, 0.6f, 0.5f), tint = new Color(1f, 0.5f, 0.25f, 0.8f);
			Mesh source = TestScene.Quad();
			// Four bone weights and one bind pose, which the result must carry through.
			source.boneWeights = new BoneWeight[4];
			source.bindposes = new[] { Matrix4x4.identity };
			// The mesh is reached through the SkinnedMeshRenderer's sharedMesh; this GameObject
			// has no MeshFilter.
			SkinnedMeshRenderer skinned = new GameObject("Skinned").AddComponent<SkinnedMeshRenderer>();
			skinned.sharedMesh = source;
			skinned.sharedMaterials = new[] { TestScene.Material(TestScene.Solid(texel), tint) };

			Mesh mesh = new Bake().Run(skinned);

			Assert.NotNull(mesh);
			Assert.Equal(4, mesh.boneWeights.Length);
			Assert.Single(mesh.bindposes);
			// The texel's alpha 0.5 becomes 1, so the result's alpha is the tint's 0.8.
			foreach (Color color in mesh.colors) AssertColor(Opaque(texel) * tint, color);
		}

		[Fact]
		public void Mipmap_ColoursComeFromTheLevelChosenByTheBias()
		{
			// An 8 x 8 texture with a mip chain: levels of 8, 4, 2 and 1 texels, a mipmapCount of
			// 4.
			Texture2D chained = TestScene.Gradient(8, 8, true);
			Bake bake = new Bake();
			bake.texture.texture_1_useMipmap = true;
			// (int)Mathf.Lerp(1, mipmapCount - 1 = 3, 0.9) = (int)2.8 = level 2, of 2 x 2 texels.
			bake.texture.texture_1_mipmapBias = 0.9f;
			// Level 2 copied into its own clamped 2 x 2 texture, so GetPixelBilinear on it gives
			// the colours expected from that level.
			Texture2D level = new Texture2D(2, 2, TextureFormat.RGBA32, false);
			level.SetPixels(chained.GetPixels(2));
			level.Apply();
			level.wrapMode = TextureWrapMode.Clamp;
			Mesh source = TestScene.Quad();

			Mesh mesh = bake.Run(TestScene.Renderer(source, TestScene.Material(chained, Color.white)));

			Assert.Equal(new[] { Info.Ok }, bake.info);
			for (int i = 0; i < 4; i++)
				AssertColor(Opaque(level.GetPixelBilinear(source.uv[i].x, source.uv[i].y)), mesh.colors[i]);

			// Without a mip chain the problem is reported and level 0 is baked.
			Texture2D plain = TestScene.Gradient(8, 8);
			mesh = bake.Run(TestScene.Renderer(source, TestScene.Material(plain, Color.white)));
			Assert.Equal(new[] { Info.Mesh_Texture_1_Has_No_Mipmaps }, bake.info);
			for (int i = 0; i < 4; i++)
				AssertColor(Opaque(plain.GetPixelBilinear(source.uv[i].x, source.uv[i].y)), mesh.colors[i]);
		}

		[Theory]
		[InlineData(MMData_SurfaceInfo.SURFACE_TYPE.Smooth)]
		[InlineData(MMData_SurfaceInfo.SURFACE_TYPE.Flat)]
		public void OptimizeAndForceOneSubMaterial_DropChannelsAndMergeSubmeshes(MMData_SurfaceInfo.SURFACE_TYPE _surface)
		{
			Mesh source = TestScene.Quad();
			// Two submeshes that share vertices 1 and 2, each drawn with its own solid colour.
			source.subMeshCount = 2;
			source.SetTriangles(new[] { 0, 2, 1 }, 0);
			source.SetTriangles(new[] { 1, 2, 3 }, 1);
			Color first = new Color(1f, 0.2f, 0.1f, 1f), second = new Color(0.1f, 0.3f, 0.9f, 1f);
			MeshRenderer renderer = TestScene.Renderer(source, TestScene.Material(TestScene.Solid(first), Color.white), TestScene.Material(TestScene.Solid(second), Color.white));
			Bake bake = new Bake();
			bake.surface.surfaceType = _surface;
			// forceOneSubMaterial merges both submeshes into one of 6 indices; optimize with
			// saveUV and saveNormal off drops those channels.
			bake.surface.forceOneSubMaterial = true;
			bake.optimize.isEnabled = true;
			bake.optimize.saveUV = false;
			bake.optimize.saveNormal = false;

			Mesh mesh = bake.Run(renderer);

			Assert.Equal(1, mesh.subMeshCount);
			int[] triangles = mesh.GetTriangles(0);
			Assert.Equal(6, triangles.Length);
			Assert.Empty(mesh.uv);
			Assert.Empty(mesh.normals);
			// The first corner is only in submesh 0, the last only in submesh 1.
			AssertColor(first, mesh.colors[triangles[0]]);
			AssertColor(second, mesh.colors[triangles[5]]);

			// Dropping colours as well leaves an empty colour array but the same vertex count: 4
			// when Smooth, 6 when Flat.
			bake.optimize.saveColor = false;
			mesh = bake.Run(renderer);
			Assert.Empty(mesh.colors);
			Assert.Equal(_surface == MMData_SurfaceInfo.SURFACE_TYPE.Flat ? 6 : 4, mesh.vertexCount);
		}

		[Theory]
		[InlineData(Info.Renderer_Is_Not_Valid)]
		[InlineData(Info.Mesh_Is_Null)]
		[InlineData(Info.Mesh_Is_Not_Readable)]
		[InlineData(Info.Vertex_Count_Limit_21666_Exceeded)]
		public void Stop_ReturnsNullAndReportsOnlyItsCode(Info _code)
		{
			Mesh source = TestScene.Quad();
			MeshRenderer renderer = TestScene.Renderer(source, TestScene.Material(TestScene.Solid(Color.red), Color.white));
			Bake bake = new Bake();
			// Each case breaks one input: no renderer, no mesh on the MeshFilter, a mesh made
			// unreadable by UploadMeshData(true), or too many output vertices.
			if (_code == Info.Renderer_Is_Not_Valid) renderer = null;
			if (_code == Info.Mesh_Is_Null) renderer.GetComponent<MeshFilter>().sharedMesh = null;
			if (_code == Info.Mesh_Is_Not_Readable) source.UploadMeshData(true);
			if (_code == Info.Vertex_Count_Limit_21666_Exceeded)
			{
				// 21667 triangles baked Flat make 65001 vertices, three more than 21666 * 3 =
				// 64998.
				source.triangles = RepeatedTriangles(21667);
				bake.surface.surfaceType = MMData_SurfaceInfo.SURFACE_TYPE.Flat;
			}

			// A stop returns null and leaves exactly one entry in both info and infoFull.
			Assert.Null(bake.Run(renderer));
			Assert.Equal(new[] { _code }, bake.info);
			Assert.Single(bake.infoFull);
		}

		[Fact]
		public void VertexLimit_CountsTheIndicesOfAFlatMeshOnly()
		{
			Mesh source = TestScene.Quad();
			// Smooth keeps the quad's 4 vertices however many indices there are, so this bake
			// succeeds.
			source.triangles = RepeatedTriangles(21667);
			Bake bake = new Bake();
			Assert.NotNull(bake.Run(TestScene.Renderer(source, TestScene.Material(TestScene.Solid(Color.red), Color.white))));
			Assert.Equal(new[] { Info.Ok }, bake.info);

			// 21666 triangles baked Flat give 64998 vertices, which is still baked.
			source.triangles = RepeatedTriangles(21666);
			bake.surface.surfaceType = MMData_SurfaceInfo.SURFACE_TYPE.Flat;
			Mesh mesh = bake.Run(TestScene.Renderer(source, TestScene.Material(TestScene.Solid(Color.red), Color.white)));
			Assert.Equal(64998, mesh.vertexCount);
		}

		[Theory]
		[InlineData(Info.Material_Has_No_Variable_Texture)]
		[InlineData(Info.Mesh_Texture_1_Is_Not_Readable)]
		[InlineData(Info.Mesh_Has_No_UV1)]
		public void Problem_IsReportedAndTheMeshIsBakedWithoutTheTexture(Info _code)
		{
			Texture2D texture = TestScene.Solid(Color.red);
			Color tint = new Color(0.2f, 0.4f, 0.6f, 0.8f);
			Material material = TestScene.Material(texture, tint);
			Bake bake = new Bake();
			bake.surface.defaultColor = new Color(0.3f, 0.6f, 0.9f, 0.7f);
			Color expected = tint;
			if (_code == Info.Material_Has_No_Variable_Texture)
			{
				// Neither texture nor tint: the surface's default colour.
				material = new Material((Shader)null);
				expected = bake.surface.defaultColor;
			}
			// Apply(false, true) marks the texture no longer readable, so its pixels cannot be
			// sampled.
			if (_code == Info.Mesh_Texture_1_Is_Not_Readable) texture.Apply(false, true);
			// The quad has no uv2, so asking for UV1 reports Mesh_Has_No_UV1.
			if (_code == Info.Mesh_Has_No_UV1) bake.texture.texture_1_UVSet = MMData_MeshTextureAndColor.UV_SET.UV1;

			Mesh mesh = bake.Run(TestScene.Renderer(TestScene.Quad(), material));

			Assert.NotNull(mesh);
			Assert.Contains(_code, bake.info);
			Assert.Equal(4, mesh.colors.Length);
			// Without the texture each vertex gets the tint, or the surface's default colour when
			// the material has no texture property.
			foreach (Color color in mesh.colors) AssertColor(expected, color);
		}

		[Fact]
		public void Call_LeavesTheCallersSettingsAsTheyWere()
		{
			Mesh source = TestScene.Quad();
			source.colors = null;
			Color tint = new Color(0.5f, 0.25f, 1f, 0.75f);
			Material material = TestScene.Material(TestScene.Solid(Color.red), tint);
			material.SetTexture("_Detail", TestScene.Solid(Color.blue));
			Bake bake = new Bake();
			// Each of these settings meets a missing input of this scene and is reported; the
			// assertions after the run check that the caller's values survive it.
			bake.texture.texture_1_UVSet = MMData_MeshTextureAndColor.UV_SET.UV2;
			bake.texture.texture_2_Name = "_Detail";
			bake.texture.includeVertexColor = true;
			bake.texture.alpha = MMData_MeshTextureAndColor.ALPHA.VertexAlpha;
			bake.lightmap.isEnabled = true;
			bake.ao.isEnabled = true;
			bake.ao.rayCount = 0;
			bake.ao.range = 0f;

			Mesh mesh = bake.Run(TestScene.Renderer(source, material));

			// Inside, the copies were downgraded: no main texture, no vertex colour, no lightmap.
			Assert.Contains(Info.Mesh_Has_No_UV2, bake.info);
			Assert.Contains(Info.Invalid_Vertex_Color, bake.info);
			Assert.Contains(Info.Mesh_uv2_Has_Problems, bake.info);
			foreach (Color color in mesh.colors) AssertColor(tint, color);

			// texture_1_Name is still "_MainTex" after a bake that could not use the main texture.
			Assert.Equal("_MainTex", bake.texture.texture_1_Name);
			Assert.Equal("_Detail", bake.texture.texture_2_Name);
			Assert.True(bake.texture.includeVertexColor);
			Assert.Equal(MMData_MeshTextureAndColor.ALPHA.VertexAlpha, bake.texture.alpha);
			Assert.True(bake.lightmap.isEnabled);
			Assert.Equal(0, bake.ao.rayCount);
			Assert.Equal(0f, bake.ao.range);
		}

		private static int[] RepeatedTriangles(int _count)
		{
			// Every triangle reuses vertices 0, 1 and 2, so the index count grows to _count * 3
			// while the vertex count stays that of the quad.
			int[] indices = new int[_count * 3];
			for (int i = 0; i < indices.Length; i++) indices[i] = i % 3;
			return indices;
		}

		private static Color Opaque(Color _color)
		{
			// Color is a struct, so this changes only the copy passed in.
			_color.a = 1f;
			return _color;
		}

		private static void AssertColor(Color _expected, Color _actual)
		{
			// Each channel must lie within 1e-4; the message prints both colours.
			Assert.True(Mathf.Abs(_expected.r - _actual.r) < 1e-4f && Mathf.Abs(_expected.g - _actual.g) < 1e-4f
				&& Mathf.Abs(_expected.b - _actual.b) < 1e-4f && Mathf.Abs(_expected.a - _actual.a) < 1e-4f,
				"expected " + _expected + ", got " + _actual);
		}
	}
}
