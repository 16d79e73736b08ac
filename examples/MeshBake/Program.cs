/*
 * Builds a two-material quad pair and a heightmapped terrain in code, passes each to MMGenerator
 * and prints what comes back. The quad mesh is generated twice, once per surface type, with one
 * shared MMData_MeshTextureAndColor instance, so a setting made in one pass stays for every later
 * pass. The terrain gets two splat layers split down the middle and is cut into a 2 by 2 grid of
 * chunks, and the first and last vertex colour of each chunk is printed.
 */
using System;
using UnityEngine;
using ZennoLors.MeshMaterializer;

// The host's part: a small scene built in code, baked by the library.
static class Program
{
	static void Main()
	{
		//MESH
		GameObject go = new GameObject("Quad Pair");
		Mesh mesh = new Mesh();
		mesh.name = "QuadPair";
		// Six vertices make two unit quads side by side: 0 to 3 cover x 0 to 1, and 1, 3, 4, 5
		// cover x 1 to 2, so vertices 1 and 3 belong to both quads.
		mesh.vertices = new Vector3[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(1, 1, 0), new Vector3(2, 0, 0), new Vector3(2, 1, 0) };
		mesh.normals = new Vector3[] { Vector3.forward, Vector3.forward, Vector3.forward, Vector3.forward, Vector3.forward, Vector3.forward };
		// The left quad maps u 0 to 0.5 and the right quad 0.5 to 1, so the shared edge at u = 0.5
		// lies on the border between the texture's two columns.
		mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(0.5f, 0), new Vector2(0, 1), new Vector2(0.5f, 1), new Vector2(1, 0), new Vector2(1, 1) };
		// Only vertices 4 and 5 are bluish, and they only show once vertex colour is included.
		mesh.colors = new Color[] { Color.white, Color.white, Color.white, Color.white, new Color(0.5f, 0.5f, 1f), new Color(0.5f, 0.5f, 1f) };
		mesh.subMeshCount = 2;
		// Sub-mesh 0 is the left quad and sub-mesh 1 the right one; their indices pair with
		// sharedMaterials below.
		mesh.SetTriangles(new int[] { 0, 2, 1, 1, 2, 3 }, 0);
		mesh.SetTriangles(new int[] { 1, 3, 4, 4, 3, 5 }, 1);
		go.AddComponent<MeshFilter>().sharedMesh = mesh;

		//MATERIALS: a 2 x 2 texture, left half red-ish, right half green-ish, and two tints
		Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
		// SetPixels fills left to right and then bottom to top, so pixels 0 and 2 form the red
		// column at x = 0 and pixels 1 and 3 form the green column.
		texture.SetPixels(new Color[] { new Color(1f, 0.2f, 0.2f), new Color(0.2f, 1f, 0.2f), new Color(1f, 0.2f, 0.2f), new Color(0.2f, 1f, 0.2f) });
		texture.Apply();
		texture.wrapMode = TextureWrapMode.Clamp;

		// No shader is needed here: the materials only have to hold "_MainTex" and "_Color", the
		// names the texture settings read by default.
		Material left = new Material((Shader)null);
		left.name = "Left";
		left.SetTexture("_MainTex", texture);
		left.SetColor("_Color", Color.white);
		Material right = new Material((Shader)null);
		right.name = "Right";
		right.SetTexture("_MainTex", texture);
		right.SetColor("_Color", new Color(1f, 1f, 0.5f));

		MeshRenderer renderer = go.AddComponent<MeshRenderer>();
		// Order matters: Left goes to sub-mesh 0 and Right, with its yellow tint (1, 1, 0.5), to
		// sub-mesh 1.
		renderer.sharedMaterials = new Material[] { left, right };

		MMData_MeshTextureAndColor textureAndColor = new MMData_MeshTextureAndColor();
		textureAndColor.includeVertexColor = true;

		foreach (MMData_SurfaceInfo.SURFACE_TYPE surface in new[] { MMData_SurfaceInfo.SURFACE_TYPE.Smooth, MMData_SurfaceInfo.SURFACE_TYPE.Flat })
		{
			MMData_SurfaceInfo surfaceInfo = new MMData_SurfaceInfo();
			surfaceInfo.surfaceType = surface;
			// The Smooth pass runs first and keeps the default Smooth sampling; FlatSmooth is set
			// only in the Flat pass, so reordering the array would carry it into the Smooth pass
			// too.
			if (surface == MMData_SurfaceInfo.SURFACE_TYPE.Flat) textureAndColor.samplingType = MMData_MeshTextureAndColor.SAMPLING_TYPE.FlatSmooth;

			MMGenerator.CONVERTION_INFO[] info;
			string[] infoFull;
			// The other settings are fresh instances, and the lightmap, indirect lighting, ambient
			// occlusion, displace and optimize steps all start disabled.
			Mesh baked = MMGenerator.GenerateMesh(renderer, surfaceInfo, textureAndColor, new MMData_Lightmap(), new MMData_IndirectLighting(), new MMData_AmbientOcclusion(), new MMData_MeshDisplace(), new MMData_Optimize(), null, out info, out infoFull);

			Console.WriteLine("== " + surface + ": " + string.Join(", ", info) + " | " + string.Join(" | ", infoFull));
			Color[] colors = baked.colors;
			for (int i = 0; i < colors.Length; i++)
				Console.WriteLine("  vertex " + i + ": " + colors[i]);
		}


		//TERRAIN: 33 x 33 heights, two splat textures split along x
		GameObject terrainGO = new GameObject("Hill");
		Terrain terrain = terrainGO.AddComponent<Terrain>();
		TerrainData data = new TerrainData();
		data.heightmapResolution = 33;
		// A height of 1 maps to 2 units over a 10 by 10 area.
		data.size = new Vector3(10, 2, 10);
		float[,] heights = new float[33, 33];
		for (int y = 0; y < 33; y++)
			for (int x = 0; x < 33; x++)
				heights[y, x] = 0.5f + 0.5f * Mathf.Sin(x * 0.2f) * Mathf.Cos(y * 0.2f);
		data.SetHeights(0, 0, heights);

		SplatPrototype grass = new SplatPrototype();
		grass.texture = SolidTexture(new Color(0.2f, 0.6f, 0.1f));
		grass.tileSize = new Vector2(5, 5);
		SplatPrototype rock = new SplatPrototype();
		rock.texture = SolidTexture(new Color(0.5f, 0.5f, 0.5f));
		rock.tileSize = new Vector2(5, 5);
		data.splatPrototypes = new SplatPrototype[] { grass, rock };
		data.alphamapResolution = 16;
		float[,,] alphas = new float[16, 16, 2];
		for (int y = 0; y < 16; y++)
			for (int x = 0; x < 16; x++)
			{
				// The two weights add up to 1 in every cell: columns 0 to 7 are all grass and
				// columns 8 to 15 are all rock.
				alphas[y, x, 0] = x < 8 ? 1f : 0f;
				alphas[y, x, 1] = x < 8 ? 0f : 1f;
			}
		data.SetAlphamaps(0, 0, alphas);
		terrain.terrainData = data;

		MMData_TerrainToMesh terrainToMesh = new MMData_TerrainToMesh();
		// These settings ask for 2 by 2 chunks with 5 by 5 vertices each.
		terrainToMesh.chunkCountHorizontal = 2;
		terrainToMesh.chunkCountVertical = 2;
		terrainToMesh.vertexCountHorizontal = 5;
		terrainToMesh.vertexCountVertical = 5;

		MMGenerator.CONVERTION_INFO[] terrainInfo;
		string[] terrainInfoFull;
		Mesh[] chunks = MMGenerator.GenerateTerrain(terrain, terrainToMesh, new MMData_SurfaceInfo(), new MMData_TerrainTexture(), new MMData_Lightmap(), new MMData_IndirectLighting(), new MMData_AmbientOcclusion(), new MMData_Optimize(), null, out terrainInfo, out terrainInfoFull);

		Console.WriteLine("== Terrain: " + string.Join(", ", terrainInfo) + " | " + string.Join(" | ", terrainInfoFull));
		foreach (Mesh chunk in chunks)
			Console.WriteLine("  " + chunk.name + ": " + chunk.vertexCount + " vertices, first colour " + chunk.colors[0] + ", last colour " + chunk.colors[chunk.vertexCount - 1]);
	}

	/// <summary>
	/// Returns a 4 by 4 texture with all 16 pixels set to _color.
	/// </summary>
	static Texture2D SolidTexture(Color _color)
	{
		Texture2D texture = new Texture2D(4, 4, TextureFormat.RGBA32, false);
		Color[] pixels = new Color[16];
		for (int i = 0; i < pixels.Length; i++) pixels[i] = _color;
		texture.SetPixels(pixels);
		texture.Apply();
		return texture;
	}
}
