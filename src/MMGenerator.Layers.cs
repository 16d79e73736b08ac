/*
 * Computes per-vertex layers for a mesh. It can push vertices along their normals by a sampled
 * texture value, rebuild normals or tangents, produce indirect-lighting colors and produce
 * ambient-occlusion colors. Displacement reads shared static settings (mmMeshDisplace,
 * perSubMeshData and the displaceTextures arrays) and edits the mesh in place. The lighting and
 * occlusion methods return one Color per vertex and leave the mesh geometry alone. Indirect
 * lighting dispatches to a solid color, a cubemap lookup through GetFace, or a skybox render from
 * each vertex. Occlusion either renders from each vertex or casts rays against a temporary
 * MeshCollider. The render and raycast paths seed Random with 1 before and after their work and
 * report progress through the shared callback every 100 vertices.
 */
namespace ZennoLors.MeshMaterializer
{
	using System.Collections.Generic;
	using UnityEngine;
	using ZennoLors.MeshMaterializer.Internal;

	public static partial class MMGenerator
	{
		//	MESH DISPLACE
		private static void GenerateDisplace(Mesh _mesh, ref float[] _displaceValues, ref float _maxDisplaceValue)
		{
			Vector3[] newVertices = _mesh.vertices;
			bool normalRecalculated = false;

			// Missing or mismatched normals are generated for displacement only. The flag lets the
			// end of the method clear them again, unless recalculated normals were asked for.
			if (_mesh.normals == null || _mesh.normals.Length != _mesh.vertexCount) { _mesh.RecalculateNormals(); normalRecalculated = true; }
			Vector3[] meshNormals = _mesh.normals;

			Vector2[] uvForDisplace = _mesh.uv;
			// The enum names are one lower than the Mesh properties they read: UV1 reads uv2, UV2
			// reads uv3 and UV3 reads uv4, while any other value keeps uv. A missing or short set
			// clears isEnabled and returns before any vertex is written.
			if (mmMeshDisplace.uvSet == MMData_MeshDisplace.UV_SET.UV1)
			{
				if (_mesh.uv2 == null || _mesh.uv2.Length != _mesh.vertexCount) { mmMeshDisplace.isEnabled = false; return; }
				uvForDisplace = _mesh.uv2;
			}
			else if (mmMeshDisplace.uvSet == MMData_MeshDisplace.UV_SET.UV2)
			{
				if (_mesh.uv3 == null || _mesh.uv3.Length != _mesh.vertexCount) { mmMeshDisplace.isEnabled = false; return; }
				uvForDisplace = _mesh.uv3;
			}
			else if (mmMeshDisplace.uvSet == MMData_MeshDisplace.UV_SET.UV3)
			{
				if (_mesh.uv4 == null || _mesh.uv4.Length != _mesh.vertexCount) { mmMeshDisplace.isEnabled = false; return; } 
				uvForDisplace = _mesh.uv4;
			}

			// Filled by walking triangle indices, not vertices, so a vertex referenced by several
			// triangles or submeshes is written once per reference and the last submesh to reach
			// it decides its stored position.
			Vector3[] displacedVertices = new Vector3[_mesh.vertexCount];
			// Stays an empty, non-null array when the save type stores no values, so callers can
			// always read its Length.
			_displaceValues = new float[0];

			if (mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.SaveToColor || mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.DisplaceVertexAndSaveToColor)
			{
				_displaceValues = new float[_mesh.vertexCount];
			}

			for (int s = 0; s < _mesh.subMeshCount; s++)
			{
				int[] triangles = _mesh.GetTriangles(s);

				foreach (int i in triangles)
				{
					if (perSubMeshData[s].displace)
					{
						// Each submesh samples its own texture through displaceTexturesIDs, with
						// that texture's scale applied before its offset.
						Vector2 uv_displace = Vector2.Scale(displaceTextures_Scale[displaceTexturesIDs[s]], uvForDisplace[i]) + displaceTextures_Offset[displaceTexturesIDs[s]];

						Color displaceValue = displaceTextures[displaceTexturesIDs[s]].GetPixelBilinear(uv_displace.x, uv_displace.y);
						float displaceValueFloat = 0f;

						switch (mmMeshDisplace.readFrom)
						{
							case MMData_MeshDisplace.READ_FROM.R: displaceValueFloat = displaceValue.r; break;
							case MMData_MeshDisplace.READ_FROM.G: displaceValueFloat = displaceValue.g; break;
							case MMData_MeshDisplace.READ_FROM.B: displaceValueFloat = displaceValue.b; break;
							case MMData_MeshDisplace.READ_FROM.A: displaceValueFloat = displaceValue.a; break;
							case MMData_MeshDisplace.READ_FROM.Grayscale: displaceValueFloat = displaceValue.grayscale; break;
						}

						// Power shapes the 0..1 channel value before strength scales it: a sample
						// of 0.5 with power 2 and strength 0.4 gives 0.25 * 0.4 = 0.1.
						displaceValueFloat = Mathf.Pow(displaceValueFloat, mmMeshDisplace.power);
						displaceValueFloat = displaceValueFloat * mmMeshDisplace.strength;

						if (mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.DisplaceVertex || mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.DisplaceVertexAndSaveToColor)
						{
							// Built from the unmodified position and the pre-displacement normal,
							// so repeated visits to a shared vertex give the same result and never
							// accumulate.
							displacedVertices[i] = newVertices[i] + (meshNormals[i] * displaceValueFloat);
						}

						if (mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.SaveToColor || mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.DisplaceVertexAndSaveToColor)
						{
							// Values and the maximum are kept only for save modes that store to
							// color; _maxDisplaceValue is never reset here, so the value passed in
							// acts as a floor.
							_displaceValues[i] = displaceValueFloat;

							//	get maximum
							if (displaceValueFloat > _maxDisplaceValue) { _maxDisplaceValue = displaceValueFloat; }
						}
					}
					else
					{
						// Needed because displacedVertices later replaces the whole vertex array,
						// and unset entries would otherwise stay at zero.
						displacedVertices[i] = newVertices[i];
					}
				}
			}

			if (mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.DisplaceVertex || mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.DisplaceVertexAndSaveToColor)
			{
				// In SaveToColor mode the positions are left unchanged and only _displaceValues
				// carries the result.
				_mesh.vertices = displacedVertices;
			}

			if (mmMeshDisplace.recalculateNormals)
			{
				// Runs after the displaced vertices are assigned, so the new normals describe the
				// displaced surface.
				_mesh.RecalculateNormals();
			}

			if(mmMeshDisplace.recalculateTangents)
			{
				int[] meshTriangles = _mesh.triangles;
				Vector4[] newTangents;
				// Tangents follow the final mesh: its displaced vertices, its normals and UV0 (the
				// displacement UV set when the mesh has no UV0).
				GenerateTangents(_mesh.vertices, meshTriangles, _mesh.normals, _mesh.uv.Length == _mesh.vertexCount ? _mesh.uv : uvForDisplace, out newTangents);
				_mesh.tangents = newTangents;
			}

			// Comes after the tangent step so the temporary normals were still available to it.
			if(normalRecalculated && !mmMeshDisplace.recalculateNormals) { _mesh.normals = null; }

			// Bounds must follow the moved vertices, or culling would use the old extents.
			_mesh.RecalculateBounds();
		}

		private static void GenerateNormals(Vector3[] _vertices, int[] _triangles, out Vector3[] _normals)
		{
			// Each triangle's face normal is the normalized cross product of its two edges from
			// the first corner, so its direction follows the winding order. Every corner vertex
			// collects it, and each vertex gets the plain mean of its collected normals.
			_normals = new Vector3[_vertices.Length];

			List<List<Vector3>> normalsCalcTemp = new List<List<Vector3>>();
			for(int i = 0; i < _vertices.Length; i++) { normalsCalcTemp.Add(new List<Vector3>()); }

			for(int i = 0; i < _triangles.Length; i += 3)
			{
				Vector3 v1 = _vertices[_triangles[i]];
				Vector3 v2 = _vertices[_triangles[i + 1]];
				Vector3 v3 = _vertices[_triangles[i + 2]];

				Vector3 e1 = v2 - v1;
				Vector3 e2 = v3 - v1;
				Vector3 polyNormal = Vector3.Cross(e1, e2);
				polyNormal.Normalize();

				normalsCalcTemp[_triangles[i + 0]].Add(polyNormal);
				normalsCalcTemp[_triangles[i + 1]].Add(polyNormal);
				normalsCalcTemp[_triangles[i + 2]].Add(polyNormal);
			}


			for (int i = 0; i < _vertices.Length; i++)
			{
				Vector3 avg = Vector3.zero;
				for (int j = 0; j < normalsCalcTemp[i].Count; j++)
				{
					avg += normalsCalcTemp[i][j];
				}
				// The mean is not renormalized: two perpendicular unit normals (1,0,0) and (0,1,0)
				// average to (0.5,0.5,0), of length about 0.707.
				_normals[i] = avg / normalsCalcTemp[i].Count;
			}
		}

		private static void GenerateTangents(Vector3[] _vertices, int[] _triangles, Vector3[] _normals, Vector2[] _texcoords, out Vector4[] _tangents)
		{
			// Needs _normals and _texcoords indexed like _vertices. Each triangle yields one
			// direction along increasing u (sDir) and one along increasing v (tDir). These are
			// summed into tan1 and tan2 for its three corners and resolved per vertex afterwards.
			int vertexCount = _vertices.Length;
			int triangleCount = _triangles.Length / 3;

			_tangents = new Vector4[vertexCount];

			Vector3[] tan1 = new Vector3[vertexCount];
			Vector3[] tan2 = new Vector3[vertexCount];

			int currentIndex = 0;
			for (int i = 0; i < triangleCount; i++)
			{
				//Get indices of the triangle
				int idx0 = _triangles[currentIndex++];
				int idx1 = _triangles[currentIndex++];
				int idx2 = _triangles[currentIndex++];

				//Get vertices of the triangle
				Vector3 v0 = _vertices[idx0];
				Vector3 v1 = _vertices[idx1];
				Vector3 v2 = _vertices[idx2];

				//Get uv of the triangle
				Vector2 uv0 = _texcoords[idx0];
				Vector2 uv1 = _texcoords[idx1];
				Vector2 uv2 = _texcoords[idx2];

				//Get the edges of the triangle
				float x1 = v1.x - v0.x;
				float x2 = v2.x - v0.x;
				float y1 = v1.y - v0.y;
				float y2 = v2.y - v0.y;
				float z1 = v1.z - v0.z;
				float z2 = v2.z - v0.z;

				float s1 = uv1.x - uv0.x;
				float s2 = uv2.x - uv0.x;
				float t1 = uv1.y - uv0.y;
				float t2 = uv2.y - uv0.y;

				// This is the determinant of the triangle's UV edges. It is zero when the three
				// UVs are collinear, and then r stays 0, so the triangle adds zero vectors and
				// cannot produce infinities.
				float div = s1 * t2 - s2 * t1;

				float r = 0f;
				if(div != 0f) { r = 1f / div; }

				// With uv0 (0,0), uv1 (1,0) and uv2 (0,1), div is 1, so sDir equals edge v1 - v0
				// and tDir equals edge v2 - v0.
				Vector3 sDir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
				Vector3 tDir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

				//Add to temporary buffer, we will orthogonalize this later
				tan1[idx0] += sDir;
				tan1[idx1] += sDir;
				tan1[idx2] += sDir;
				tan2[idx0] += tDir;
				tan2[idx1] += tDir;
				tan2[idx2] += tDir;
			}


			for (int i = 0; i < vertexCount; i++)
			{
				Vector3 n = _normals[i];
				Vector3 t = tan1[i];

				//Gram-Schmidt orthogonalize
				Vector3.OrthoNormalize(ref n, ref t);

				// n and t are local copies of the structs, so OrthoNormalize normalizes them
				// without touching _normals or tan1.
				_tangents[i].x = t.x;
				_tangents[i].y = t.y;
				_tangents[i].z = t.z;

				//Calculate handedness
				_tangents[i].w = Vector3.Dot(Vector3.Cross(n, t), tan2[i]) < 0.0f ? -1.0f : 1.0f;
			}
		}

		//	INDIRECT LIGHTING
		private static Color[] GenerateIndirectLighting(Vector3[] _vertices, Vector3[] _normals, Transform _transform, MMData_IndirectLighting _indirectLighting)
		{
			// Bad geometry input logs an error and returns null. A disabled pass, or a skybox pass
			// on a device without render textures, returns all white. SolidColor, or CubeMap
			// without a cubemap, fills every vertex with skyColor.
			if (_vertices == null || _vertices.Length == 0 || _normals == null || _normals.Length != _vertices.Length || _transform == null)
			{
				Debug.LogError("Error GenerateIndirectLighting()\n");
				return null;
			}
			else if(_indirectLighting == null || _indirectLighting.isEnabled == false || (_indirectLighting.solver == MMData_IndirectLighting.SOLVER.SceneSkybox && SystemInfo.supportsRenderTextures == false))
			{
				// Only the render-texture case warns, so a disabled pass falls back to white
				// silently.
				if (_indirectLighting != null && _indirectLighting.solver == MMData_IndirectLighting.SOLVER.SceneSkybox && SystemInfo.supportsRenderTextures == false)
				{
					Debug.LogWarning("Target device does not support RenderTextures. Indirect Lighting can not be calculated.\n");
				}

				Color[] whiteColors = new Color[_vertices.Length];
				for (int i = 0; i < _vertices.Length; i++) { whiteColors[i] = Color.white; }
				return whiteColors;
			}
			else if (_indirectLighting.solver == MMData_IndirectLighting.SOLVER.SolidColor || (_indirectLighting.solver == MMData_IndirectLighting.SOLVER.CubeMap && _indirectLighting.cubeMap == null))
			{
				//	return vertex color
				Color[] vertexColor = new Color[_vertices.Length];
				for (int i = 0; i < _vertices.Length; i++) { vertexColor[i] = _indirectLighting.skyColor; }
				return vertexColor;
			}
			else if(_indirectLighting.solver == MMData_IndirectLighting.SOLVER.CubeMap)
			{
				return GenerateIndirectLighting_CubeMap(_vertices, _normals, _transform, _indirectLighting);
			}
			else if(_indirectLighting.solver == MMData_IndirectLighting.SOLVER.SceneSkybox)
			{
				return GenerateIndirectLighting_SceneSkybox(_vertices, _normals, _transform, _indirectLighting);
			}

			// Reached only for a solver value none of the branches above handles.
			return null;
		}
		private static Color[] GenerateIndirectLighting_CubeMap(Vector3[] _vertices, Vector3[] _normals, Transform _transform, MMData_IndirectLighting _indirectLighting)
		{
			// Each cubemap face is copied into a clamped Texture2D so GetPixelBilinear can sample
			// it.
			Texture2D cubemapPositiveXTex = new Texture2D(_indirectLighting.cubeMap.width, _indirectLighting.cubeMap.height, TextureFormat.RGB24, true);
			// Every face texture uses the cubemap's width and height, and RGB24 drops the alpha
			// channel.
			Texture2D cubemapPositiveYTex = new Texture2D(_indirectLighting.cubeMap.width, _indirectLighting.cubeMap.height, TextureFormat.RGB24, true);
			Texture2D cubemapPositiveZTex = new Texture2D(_indirectLighting.cubeMap.width, _indirectLighting.cubeMap.height, TextureFormat.RGB24, true);
			Texture2D cubemapNegativeXTex = new Texture2D(_indirectLighting.cubeMap.width, _indirectLighting.cubeMap.height, TextureFormat.RGB24, true);
			Texture2D cubemapNegativeYTex = new Texture2D(_indirectLighting.cubeMap.width, _indirectLighting.cubeMap.height, TextureFormat.RGB24, true);
			Texture2D cubemapNegativeZTex = new Texture2D(_indirectLighting.cubeMap.width, _indirectLighting.cubeMap.height, TextureFormat.RGB24, true);

			cubemapPositiveXTex.wrapMode = TextureWrapMode.Clamp;
			cubemapPositiveYTex.wrapMode = TextureWrapMode.Clamp;
			cubemapPositiveZTex.wrapMode = TextureWrapMode.Clamp;
			cubemapNegativeXTex.wrapMode = TextureWrapMode.Clamp;
			cubemapNegativeYTex.wrapMode = TextureWrapMode.Clamp;
			cubemapNegativeZTex.wrapMode = TextureWrapMode.Clamp;

			cubemapPositiveXTex.SetPixels(_indirectLighting.cubeMap.GetPixels(CubemapFace.PositiveX));
			cubemapPositiveXTex.Apply();
			
			cubemapPositiveYTex.SetPixels(_indirectLighting.cubeMap.GetPixels(CubemapFace.PositiveY));
			cubemapPositiveYTex.Apply();
			
			cubemapPositiveZTex.SetPixels(_indirectLighting.cubeMap.GetPixels(CubemapFace.PositiveZ));
			cubemapPositiveZTex.Apply();
			
			cubemapNegativeXTex.SetPixels(_indirectLighting.cubeMap.GetPixels(CubemapFace.NegativeX));
			cubemapNegativeXTex.Apply();
			
			cubemapNegativeYTex.SetPixels(_indirectLighting.cubeMap.GetPixels(CubemapFace.NegativeY));
			cubemapNegativeYTex.Apply();
			
			cubemapNegativeZTex.SetPixels(_indirectLighting.cubeMap.GetPixels(CubemapFace.NegativeZ));
			cubemapNegativeZTex.Apply();

			// HideAndDontSave keeps these temporary textures out of the hierarchy and out of saved
			// scenes; they are destroyed explicitly below.
			cubemapPositiveXTex.hideFlags = HideFlags.HideAndDontSave;
			cubemapPositiveYTex.hideFlags = HideFlags.HideAndDontSave;
			cubemapPositiveZTex.hideFlags = HideFlags.HideAndDontSave;
			cubemapNegativeXTex.hideFlags = HideFlags.HideAndDontSave;
			cubemapNegativeYTex.hideFlags = HideFlags.HideAndDontSave;
			cubemapNegativeZTex.hideFlags = HideFlags.HideAndDontSave;

			Color[] newVertexColor = new Color[_vertices.Length];

			for (int i = 0; i < _vertices.Length; i++)
			{
				//	Get normal in world space
				Vector3 normalWorldSpace = NormalToWorld(_transform, _normals[i]);

				//	Get destination face
				CubemapFace cubemapFace;
				Vector2 xy;
				// GetFace turns the world-space normal into the face to read and a 0..1 coordinate
				// on that face.
				GetFace(normalWorldSpace, out cubemapFace, out xy);

				Color faceColor;
				switch (cubemapFace)
				{
					case CubemapFace.PositiveX: faceColor = cubemapPositiveXTex.GetPixelBilinear(xy.x, xy.y); break;
					case CubemapFace.PositiveY: faceColor = cubemapPositiveYTex.GetPixelBilinear(xy.x, xy.y); break;
					case CubemapFace.PositiveZ: faceColor = cubemapPositiveZTex.GetPixelBilinear(xy.x, xy.y); break;
					case CubemapFace.NegativeX: faceColor = cubemapNegativeXTex.GetPixelBilinear(xy.x, xy.y); break;
					case CubemapFace.NegativeY: faceColor = cubemapNegativeYTex.GetPixelBilinear(xy.x, xy.y); break;
					case CubemapFace.NegativeZ: faceColor = cubemapNegativeZTex.GetPixelBilinear(xy.x, xy.y); break;
					default: faceColor = Color.white; break;
				}

				//	Apply contrast around mid grey, then tint with sky color and scale by intensity
				newVertexColor[i] = _indirectLighting.skyColor * (((faceColor - Color.grey) * _indirectLighting.contrast) + Color.grey) * _indirectLighting.intensity;
				// The contrast formula also runs on alpha, so alpha is forced back to 1. Per
				// channel, a face value of 0.8 with contrast 2 gives (0.8 - 0.5) * 2 + 0.5 = 1.1,
				// which is not clamped here.
				newVertexColor[i].a = 1;
			}

			//	Free memory
			Object.DestroyImmediate(cubemapPositiveXTex);
			Object.DestroyImmediate(cubemapPositiveYTex);
			Object.DestroyImmediate(cubemapPositiveZTex);
			Object.DestroyImmediate(cubemapNegativeXTex);
			Object.DestroyImmediate(cubemapNegativeYTex);
			Object.DestroyImmediate(cubemapNegativeZTex);

			return newVertexColor;
		}
		private static Color[] GenerateIndirectLighting_SceneSkybox(Vector3[] _vertices, Vector3[] _normals, Transform _transform, MMData_IndirectLighting _indirectLighting)
		{
			// Fixes Random's sequence at seed 1 for the length of the render, and it is reset
			// again before returning.
			Random.InitState(1);

			// The camera object is kept in a shared static field and exists only for the duration
			// of this call.
			occlusionGO = new GameObject("occlusionGO");

			Camera occlusionCamera = occlusionGO.AddComponent<Camera>();
			// A disabled camera draws only when Render is called explicitly below.
			occlusionCamera.enabled = false;

			OcclusionRenderCamera occlusionRenderCamera = occlusionCamera.gameObject.AddComponent<OcclusionRenderCamera>();

			// Skybox clearing with a culling mask of 0 leaves only the sky in the image, with no
			// scene objects drawn.
			occlusionCamera.clearFlags = CameraClearFlags.Skybox;
			occlusionCamera.backgroundColor = Color.white;
			occlusionCamera.cullingMask = 0;
			occlusionCamera.fieldOfView = 75;
			occlusionCamera.nearClipPlane = 0.001f;
			occlusionCamera.farClipPlane = 1000;
			occlusionCamera.renderingPath = RenderingPath.Forward;
			occlusionCamera.aspect = 1;

			// Each vertex is rendered into a 128x128 ARGB32 target with a 16-bit depth buffer,
			// through a 75 degree square view.
			RenderTexture renderTexture = new RenderTexture(128, 128, 16, RenderTextureFormat.ARGB32);
			// The caller's active render texture is saved here and restored after the loop.
			RenderTexture lastActiveTexture = RenderTexture.active;

			RenderTexture.active = renderTexture;

			occlusionCamera.targetTexture = renderTexture;
			occlusionCamera.pixelRect = new Rect(0, 0, RenderTexture.active.width, RenderTexture.active.height);

			Color[] vertexColor = new Color[_vertices.Length];

			for (int i = 0; i < _vertices.Length; i++)
			{
				// Progress is reported every 100 vertices as a fraction: at vertex 300 of 1200 it
				// reports 0.25.
				if (callback != null) { if (i % 100 == 0) { callback("Generating Indirect Lighting ", (float)i / _vertices.Length); } }

				Vector3 vertexWorldSpace = _transform.TransformPoint(_vertices[i]);
				Vector3 normalWorldSpace = NormalToWorld(_transform, _normals[i]);

				occlusionGO.transform.position = vertexWorldSpace;
				// The camera sits at the vertex and looks along its normal, so the image shows the
				// sky that the vertex faces.
				occlusionGO.transform.LookAt(vertexWorldSpace + normalWorldSpace);

				// The flag is raised before Render. The loop below waits until the
				// OcclusionRenderCamera component clears it, then reads the vertexAOValue that the
				// component holds.
				occlusionRenderCamera.isRendering = true;
				occlusionCamera.Render();

				//	Wait for image to render
				do {  } while (occlusionRenderCamera.isRendering);

				vertexColor[i] = occlusionRenderCamera.vertexAOValue;
			}

			//	Reset camera
			RenderTexture.active = null;
			occlusionCamera.targetTexture = null;

			// The target is released before it is destroyed, and only after the camera no longer
			// points at it.
			renderTexture.Release();
			Object.DestroyImmediate(renderTexture);
			renderTexture = null;

			//	Restore lastActiveTexture
			RenderTexture.active = lastActiveTexture;

			//	Destroy GO
			Object.DestroyImmediate(occlusionGO);

			Random.InitState(1);
			return vertexColor;
		}
		private static void GetFace(Vector3 _normalWorldSpace, out CubemapFace _face, out Vector2 _uv)
		{
			// The face is picked by the largest absolute component, and ties go to x first, then
			// y. The other two components are divided by that magnitude, which puts them in -1..1,
			// then halved and offset by halfVector. The per-face flips set which way u and v run
			// on each face's pixel array.
			if (Mathf.Abs(_normalWorldSpace.x) >= Mathf.Abs(_normalWorldSpace.y) && Mathf.Abs(_normalWorldSpace.x) >= Mathf.Abs(_normalWorldSpace.z))
			{
				// For example, the normal (1, 0.2, -0.4) is x-dominant and gives (-0.4, 0.2)
				// before the remap, and then both axes are flipped for PositiveX.
				_uv = new Vector2(_normalWorldSpace.z, _normalWorldSpace.y);
				_uv = _uv / Mathf.Abs(_normalWorldSpace.x);
				_uv = (_uv * 0.5f) + halfVector;

				if (_normalWorldSpace.x > 0)
				{
					_face = CubemapFace.PositiveX;
					_uv.x = 1.0f - _uv.x;
					_uv.y = 1.0f - _uv.y;
					return;
				}

				_face = CubemapFace.NegativeX;
				_uv.y = 1.0f - _uv.y;
			}
			else if (Mathf.Abs(_normalWorldSpace.y) >= Mathf.Abs(_normalWorldSpace.x) && Mathf.Abs(_normalWorldSpace.y) >= Mathf.Abs(_normalWorldSpace.z))
			{
				_uv = new Vector2(_normalWorldSpace.x, _normalWorldSpace.z);
				_uv = _uv / Mathf.Abs(_normalWorldSpace.y);
				_uv = (_uv * 0.5f) + halfVector;

				if (_normalWorldSpace.y > 0)
				{
					_face = CubemapFace.PositiveY;
					return;
				}

				_face = CubemapFace.NegativeY;
				_uv.y = 1.0f - _uv.y;
			}
			else
			{
				_uv = new Vector2(_normalWorldSpace.x, _normalWorldSpace.y);
				_uv = _uv / Mathf.Abs(_normalWorldSpace.z);
				_uv = (_uv * 0.5f) + halfVector;

				if (_normalWorldSpace.z > 0)
				{
					_face = CubemapFace.PositiveZ;
					_uv.y = 1.0f - _uv.y;
					return;
				}

				_face = CubemapFace.NegativeZ;
				_uv.x = 1.0f - _uv.x;
				_uv.y = 1.0f - _uv.y;
			}
		}
		//	AMBIENT OCCLUSION
		private static Color[] GenerateMeshAmbientOcclusion(Mesh _mesh, Transform _transform, MMData_AmbientOcclusion _mmAmbientOcclusion)
		{
			// Gets raw per-vertex values from the chosen solver, then normalizes them to 0..1 with
			// 1 meaning unoccluded. It then applies power and an optional dirt mask, and writes
			// either an RGB color or white with the result in alpha.
			float[] aoValues = new float[_mesh.vertexCount];
			Color[] vertexColor = new Color[_mesh.vertexCount];
			Vector2[] meshUV = _mesh.uv;

			bool useDirtTexture = false;
			if(_mmAmbientOcclusion.useDirtTexture)
			{
				// The dirt texture is used only when TextureCanBeBaked accepts it for this mesh;
				// otherwise sampling falls back to white.
				useDirtTexture = TextureCanBeBaked(_mmAmbientOcclusion.dirtTexture, _mesh);
			}

			if (_mmAmbientOcclusion == null || _mmAmbientOcclusion.isEnabled == false)
			{
				Debug.LogWarning("_mmAmbientOcclusion == null || _mmAmbientOcclusion.isEnabled == false.\n");
				for (int i = 0; i < _mesh.vertexCount; i++) { aoValues[i] = 1; }
			}
			else
			{
				if (_mmAmbientOcclusion.solver == MMData_AmbientOcclusion.SOLVER.OcclusionRender)
				{
					if (SystemInfo.supportsRenderTextures)
					{
						aoValues = GenerateMeshAO_OcclusionRender(_mesh, _transform, _mmAmbientOcclusion);
					}
					else
					{
						Debug.LogWarning("Target device does not support RenderTextures. Calculating Ambient Occlusion using Raycast solver.\n");
						// The fallback rewrites the caller's settings object: the solver, 64 rays,
						// range 1 and no smoothing stay set after this call returns.
						_mmAmbientOcclusion.solver = MMData_AmbientOcclusion.SOLVER.Raycast;
						_mmAmbientOcclusion.rayCount = 64;
						_mmAmbientOcclusion.range = 1;
						_mmAmbientOcclusion.useSmooth = false;
						aoValues = GenerateMeshAO_RayCast(_mesh, _transform, _mmAmbientOcclusion);
					}
				}
				else
				{
					aoValues = GenerateMeshAO_RayCast(_mesh, _transform, _mmAmbientOcclusion);
				}
			}

			for(int i = 0; i < _mesh.vertexCount; i++)
			{
				//	intensify
				if(_mmAmbientOcclusion.isEnabled == false || (_mmAmbientOcclusion.solver == MMData_AmbientOcclusion.SOLVER.OcclusionRender && SystemInfo.supportsRenderTextures))
				{
					// Occlusion-render values (and the neutral 1 of a disabled pass) are already
					// 0..1 with 1 meaning unoccluded, so intensity scales only the darkness: 0.8
					// with intensity 2 gives 1 - 0.4 = 0.6.
					aoValues[i] = 1f - Mathf.Clamp01((1f - aoValues[i]) * _mmAmbientOcclusion.intensity);
				}
				else
				{
					// Raycast values are sums of per-ray closeness between 0 and rayCount, and
					// they fall into this branch even after the fallback above. For example, 64
					// rays summing to 16 with intensity 2 give 1 - 32/64 = 0.5.
					aoValues[i] = Mathf.Clamp01(1f - ((aoValues[i] * _mmAmbientOcclusion.intensity) / _mmAmbientOcclusion.rayCount));
				}

				//	power
				aoValues[i] = Mathf.Pow(aoValues[i], _mmAmbientOcclusion.power);

				//	sample dirt texture
				Color dirtTextureValue = useDirtTexture ? _mmAmbientOcclusion.dirtTexture.GetPixelBilinear(meshUV[i].x * _mmAmbientOcclusion.dirtTextureUVScale, (meshUV[i].y * _mmAmbientOcclusion.dirtTextureUVScale)) : Color.white;

				//	mask dirt texture with alpha
				if (useDirtTexture && _mmAmbientOcclusion.dirtTextureMaskWithAlpha)
				{
					// Alpha scales the remaining darkness: an occlusion value of 0.4 under alpha
					// 0.5 gives 1 - 0.6 * 0.5 = 0.7, and alpha 0 removes occlusion entirely.
					aoValues[i] = 1f - (1f - aoValues[i]) * dirtTextureValue.a;
				}

				if(_mmAmbientOcclusion.saveChannel == MMData_AmbientOcclusion.SAVE_CHANNEL.RGB)
				{
					//	calculate ao color for RGB
					if (useDirtTexture) { vertexColor[i] = Color.Lerp((_mmAmbientOcclusion.shadowColor * dirtTextureValue) * (1f - aoValues[i]), Color.white, aoValues[i]); }
					else { vertexColor[i] = Color.Lerp((_mmAmbientOcclusion.shadowColor * (1f - aoValues[i])), Color.white, aoValues[i]); }
					
					vertexColor[i].a = 1;
				}
				else
				{
					//	calculate ao color for grayscale
					if (useDirtTexture) { vertexColor[i] = new Color(1,1,1, Color.Lerp((dirtTextureValue * _mmAmbientOcclusion.shadowColor), Color.white, aoValues[i]).grayscale); }
					else { vertexColor[i] = new Color(1, 1, 1, aoValues[i]); }
				}
			}

			return vertexColor;
		}
		private static float[] GenerateMeshAO_RayCast(Mesh _mesh, Transform _transform, MMData_AmbientOcclusion _mmAmbientOcclusion)
		{
			// The clamps write back into the settings, so a rayCount of 0 or a too-small range is
			// corrected for the caller as well.
			if (_mmAmbientOcclusion.rayCount < 1) { _mmAmbientOcclusion.rayCount = 1; }
			if(_mmAmbientOcclusion.range < MMData_AmbientOcclusion.GetMinRange()) { _mmAmbientOcclusion.range = MMData_AmbientOcclusion.GetMinRange(); }
			// Seed 1 makes the ray directions the same on every run for the same mesh.
			Random.InitState(1);

			Vector3[] meshVertices = _mesh.vertices;
			bool normalRecalculated = false;
			if (_mesh.normals == null || _mesh.normals.Length != _mesh.vertexCount) { _mesh.RecalculateNormals(); normalRecalculated = true; }
			Vector3[] meshNormals = _mesh.normals;

			// The collider is added to the mesh's own object, and meshCollider.Raycast tests only
			// that collider, so only this mesh can occlude. It is removed after the loop.
			MeshCollider meshCollider = _transform.gameObject.AddComponent<MeshCollider>();
			meshCollider.sharedMesh = _mesh;

			float[] aoValues = new float[_mesh.vertexCount];

			for (int i = 0; i < _mesh.vertexCount; i++)
			{
				if (callback != null) { if (i % 100 == 0) { callback("Generating Ambient Occlusion ", (float)i / _mesh.vertexCount); } }

				Vector3 vertexNormal = meshNormals[i];
				Vector3 vertexWorld = _transform.TransformPoint(meshVertices[i]);
				Vector3 normalWorld = NormalToWorld(_transform, vertexNormal);

				float vertexDistanceValue = 0f;

				for (int j = 0; j < _mmAmbientOcclusion.rayCount; j++)
				{
					// Each ray tilts Vector3.up by random angles in -90..90 on each axis, then
					// rotates it so that up maps onto the vertex normal.
					float rotX = Random.Range(0f, 180f) - 90f;
					float rotY = Random.Range(0f, 180f) - 90f;
					float rotZ = Random.Range(0f, 180f) - 90f;

					Vector3 tiltedUp = Quaternion.Euler(rotX, rotY, rotZ) * Vector3.up;
					Quaternion upToNormal = Quaternion.FromToRotation(Vector3.up, normalWorld);
					Vector3 rayDir = upToNormal * tiltedUp;

					Vector3 reflectDir = Vector3.Reflect(rayDir, normalWorld);
		
					rayDir = rayDir * (_mmAmbientOcclusion.range / rayDir.magnitude);
					RaycastHit hit;
					// Ray starts 0.1 units back along the normal's reflection so it does not hit
					// the vertex's own surface at distance zero. The max distance is the range;
					// hits beyond it would add 0 through the clamp anyway.
					if (meshCollider.Raycast(new Ray(vertexWorld - (reflectDir * 0.1f), rayDir), out hit, _mmAmbientOcclusion.range))
					{
						// Hits closer than the minimum range are ignored, so touching neighbouring
						// faces add nothing.
						if (hit.distance > MMData_AmbientOcclusion.GetMinRange())
						{
							// Closer hits weigh more: with range 1, a hit at 0.25 adds 0.75.
							vertexDistanceValue += Mathf.Clamp01(1f - (hit.distance / _mmAmbientOcclusion.range));
						}
					}
				}

				aoValues[i] = vertexDistanceValue;
			}

			Object.DestroyImmediate(meshCollider);
			// Normals are cleared only when this method generated them.
			if (normalRecalculated) { _mesh.normals = null; }

			if (_mmAmbientOcclusion.useSmooth)
			{
				// For each vertex, the values of all vertices within smoothRadius in object space
				// are averaged and written back to all of them. Updates happen in place, so later
				// groups average already-smoothed values and the result depends on vertex order. A
				// radius of 0 still merges vertices that share a position. The cost is quadratic
				// in vertex count.
				for (int i = 0; i < _mesh.vertexCount; i++)
				{
					if (callback != null) { if (i % 100 == 0) { callback("Generating Ambient Occlusion ", (float)i / _mesh.vertexCount); } }

					List<int> vertices = new List<int>();
					vertices.Add(i);

					for (int j = 0; j < _mesh.vertexCount; j++)
					{
						if (i == j) { continue; }
						if (Vector3.Distance(meshVertices[i], meshVertices[j]) <= _mmAmbientOcclusion.smoothRadius)
						{
							vertices.Add(j);
						}
					}

					if (vertices.Count > 1)
					{
						float avg = 0f;
						for (int j = 0; j < vertices.Count; j++)
						{
							avg += aoValues[vertices[j]];
						}
						avg /= vertices.Count;

						for (int j = 0; j < vertices.Count; j++)
						{
							aoValues[vertices[j]] = avg;
						}
					}
				}
			}

			// Reseeding on exit leaves Random at the same state whatever the ray count was.
			Random.InitState(1);
			return aoValues;
		}
	}
}
