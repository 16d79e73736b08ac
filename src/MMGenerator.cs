/*
 * Turns a renderer's mesh, or a terrain, into new meshes that carry baked material textures, tint,
 * vertex colour, lightmap, indirect lighting, ambient occlusion and displacement. A public entry
 * point copies the caller's settings into static fields. A check pass then validates the input,
 * switches off every option it cannot serve, records the reason as a code and a message, and
 * prepares the textures (mipmap copies, blurred copies, a terrain occlusion texture). The
 * generators then read the same static fields, and Cleanup releases them. Because all stages share
 * static state, only one conversion can run at a time, and the check must always run before
 * generation.
 */
using UnityEngine;

using System.Collections.Generic;

namespace ZennoLors.MeshMaterializer
{
	public static partial class MMGenerator
	{
		//DATA
		#region DATA
		// The state of the conversion that is running. The public entry points set it, the checks
		// and the generators read it, and Cleanup drops it again.
		private static Renderer renderer;
		private static Mesh origMesh;
		private static Terrain terrain;

		/// <summary>
		/// One code per recorded problem. It is returned as the caller's _convertionInfo array. It
		/// is not paired one to one with buildInfoFull, because some messages, such as the material
		/// count warnings, add no code.
		/// </summary>
		private static List<CONVERTION_INFO> buildInfo;
		/// <summary>
		/// Readable messages for the caller, returned as _convertionInfoFull. It is rebuilt by each
		/// check call, so messages from an earlier conversion never carry over.
		/// </summary>
		private static List<string> buildInfoFull;

		/// <summary>
		/// The caller's progress delegate, kept so that the generators can report progress during
		/// the long baking steps.
		/// </summary>
		private static ProgressFunction callback;

		//settings
		private static MMData_SurfaceInfo mmSurfaceInfo;
		private static MMData_MeshTextureAndColor mmMeshMainTexture;
		private static MMData_Lightmap mmLightmap;
		private static MMData_IndirectLighting mmIndirectLighting;
		private static MMData_AmbientOcclusion mmAmbientOcclusion;
		private static MMData_MeshDisplace mmMeshDisplace;
		private static MMData_Optimize mmOptimize;
		private static MMData_TerrainToMesh mmTerrainToMesh;
		private static MMData_TerrainTexture mmTerrainTexture;

		//per submesh
		private static PerSubMeshData[] perSubMeshData;
		/// <summary>
		/// Tint colour per submesh, read from the material's colour property. An entry whose
		/// material is null or lacks the property keeps its default value, and its perSubMeshData
		/// flag says whether it is valid.
		/// </summary>
		private static Color[] tintColors;

		//textures
		private static Texture2D[] mainTextures;
		/// <summary>
		/// Scale and offset from the material's _ST values for each slot of mainTextures. They are
		/// parallel to mainTextures and are Vector2.zero for empty or shared slots.
		/// </summary>
		private static Vector2[] mainTextures_Scale;
		private static Vector2[] mainTextures_Offset;
		/// <summary>
		/// Per submesh, the slot of mainTextures to sample. Several submeshes may point to one slot
		/// when they share a texture with the same scale and offset.
		/// </summary>
		private static int[] mainTexturesIDs;

		private static Texture2D[] secondTextures;
		private static Vector2[] secondTextures_Scale;
		private static Vector2[] secondTextures_Offset;
		private static int[] secondTexturesIDs;

		private static Texture2D[] displaceTextures;
		private static Vector2[] displaceTextures_Scale;
		private static Vector2[] displaceTextures_Offset;
		private static int[] displaceTexturesIDs;

		//lightmap
		private static Texture2D lightMapTexture;
		/// <summary>
		/// The renderer's lightmapScaleOffset, holding the scale in x and y and the offset in z and
		/// w. It maps the mesh's lightmap uv into its region of the lightmap atlas.
		/// </summary>
		private static Vector4 lightMapTextureOffset;

		//indirect lighting
		private static Cubemap indirectLightingMipmapCube;

		//ambient occlusion
		private static bool aoDirtTextureCanBeBaked;
		/// <summary>
		/// The occlusion of the whole terrain, one texel per output vertex, filled in by
		/// CheckForTerrainErrors when ambient occlusion is on.
		/// </summary>
		private static Texture2D terrainAmbientOcclusionTexture;

		//terrain
		private static Texture2D[] splatmaps;
		/// <summary>
		/// Tile size and tile offset of each splat prototype, parallel to splatmaps and in alphamap
		/// layer order.
		/// </summary>
		private static Vector2[] splatmapSize;
		private static Vector2[] splatmapOffset;

		//render
		private static GameObject occlusionGO;

		private static readonly Vector2 halfVector = new Vector2(0.5f, 0.5f);
		// A flattened mesh gets one vertex per triangle index and may not pass 65,000 vertices.
		private const int maxVertexCount = 65000;
		#endregion



		//PUBLIC
		#region PUBLIC
		public static Mesh GenerateMesh(Renderer _renderer, MMData_SurfaceInfo _surfaceInfo, MMData_MeshTextureAndColor _meshTextureAndColor, MMData_Lightmap _lightmap, MMData_IndirectLighting _indirectLighting, MMData_AmbientOcclusion _ambientOcclusion, MMData_MeshDisplace _meshDisplace, MMData_Optimize _optimize, ProgressFunction _callback, out CONVERTION_INFO[] _convertionInfo, out string[] _convertionInfoFull)
		{
			// Stored first, because CheckForMeshErrors reads the renderer and its components from
			// this field instead of a parameter.
			renderer = _renderer;
			callback = _callback;

			// The checks switch options off and a mip-mapped cube map replaces its setting, so
			// they work on copies and the caller's settings stay as they were.
			mmSurfaceInfo = new MMData_SurfaceInfo(_surfaceInfo);
			mmMeshMainTexture = new MMData_MeshTextureAndColor(_meshTextureAndColor);
			mmLightmap = new MMData_Lightmap(_lightmap);
			mmIndirectLighting = new MMData_IndirectLighting(_indirectLighting);
			mmAmbientOcclusion = new MMData_AmbientOcclusion(_ambientOcclusion);
			mmMeshDisplace = new MMData_MeshDisplace(_meshDisplace);
			mmOptimize = new MMData_Optimize(_optimize);

			Mesh mesh = null;
			// Anything other than Ok means the input cannot be converted at all: no renderer, no
			// mesh, an unreadable mesh, or too many vertices for a flat surface. The generators
			// are then skipped and mesh stays null. Problems that only disable an option still
			// return Ok.
			if(CheckForMeshErrors() == CONVERTION_INFO.Ok)
			{
				// Flat output is built by GenerateFlat and everything else by GenerateOriginal.
				// Both take origMesh, which the check has just taken from the MeshFilter or
				// SkinnedMeshRenderer.
				if(mmSurfaceInfo.surfaceType == MMData_SurfaceInfo.SURFACE_TYPE.Flat)
					mesh = GenerateFlat(ref origMesh);
				else
					mesh = GenerateOriginal(ref origMesh);
			}

			// Both arrays are filled on success and on failure alike, so the caller always gets
			// the codes and messages, including the single failure code that stopped the
			// conversion.
			_convertionInfo = buildInfo.ToArray();
			_convertionInfoFull = buildInfoFull.ToArray();

			// The generators clean up after themselves; a stopped conversion is cleaned here.
			if(mesh == null) Cleanup();

			return mesh;
		}

		public static Mesh[] GenerateTerrain(Terrain _terrain, MMData_TerrainToMesh _terrainToMesh, MMData_SurfaceInfo _surfaceInfo, MMData_TerrainTexture _terrainTexture, MMData_Lightmap _lightmap, MMData_IndirectLighting _indirectLighting, MMData_AmbientOcclusion _ambientOcclusion, MMData_Optimize _optimize, ProgressFunction _callback, out CONVERTION_INFO[] _convertionInfo, out string[] _convertionInfoFull)
		{
			// Read by CheckForTerrainErrors and by the chunk generators, so it must be set before
			// the check runs.
			terrain = _terrain;
			callback = _callback;

			// Copies, as in GenerateMesh. Missing terrain-to-mesh settings stay null, so that the
			// check can report TerrainToMesh_Is_Not_Active.
			mmTerrainToMesh = _terrainToMesh == null ? null : new MMData_TerrainToMesh(_terrainToMesh);
			mmSurfaceInfo = new MMData_SurfaceInfo(_surfaceInfo);
			mmTerrainTexture = new MMData_TerrainTexture(_terrainTexture);
			mmLightmap = new MMData_Lightmap(_lightmap);
			mmIndirectLighting = new MMData_IndirectLighting(_indirectLighting);
			mmAmbientOcclusion = new MMData_AmbientOcclusion(_ambientOcclusion);
			mmOptimize = new MMData_Optimize(_optimize);

			Mesh[] meshes = null;
			// On failure meshes stays null and is returned as null, after Cleanup has run.
			if(CheckForTerrainErrors() == CONVERTION_INFO.Ok)
			{
				// Fills meshes with one grid mesh per chunk. The loop below then completes each of
				// them in place through the ref element.
				GenerateTerrainChunkGrid(ref meshes);

				// Same loop order, index and chunk extents as GenerateTerrainChunkGrid, so each
				// chunk is finished with the values it was built from.
				for(int hC = 0; hC < mmTerrainToMesh.chunkCountHorizontal; hC++)
				for(int vC = 0; vC < mmTerrainToMesh.chunkCountVertical; vC++)
				{
					// Each chunk covers an equal share of the terrain. Example: a terrain 1000
					// wide with 4 horizontal chunks gives chunks 250 wide, so chunk hC = 2 starts
					// at 500.
					float chunkWidth = terrain.terrainData.size.x / mmTerrainToMesh.chunkCountHorizontal;
					float chunkLength = terrain.terrainData.size.z / mmTerrainToMesh.chunkCountVertical;

					// Chunks are stored column by column. Example: with 3 vertical chunks, hC = 2
					// and vC = 1 give index 7.
					int meshIndex = hC * mmTerrainToMesh.chunkCountVertical + vC;

					GenerateTerrainFinalChunks(ref meshes[meshIndex], meshIndex, chunkWidth, hC * chunkWidth, chunkLength, vC * chunkLength);
				}
			}

			// As in GenerateMesh, the info arrays are returned whatever the outcome.
			_convertionInfo = buildInfo.ToArray();
			_convertionInfoFull = buildInfoFull.ToArray();

			// The chunk generators do not clean up, so the conversion is cleaned here in every case.
			Cleanup();

			return meshes;
		}
		#endregion





			//check for errors - texture null, renderer null, cube map not readable...
			private static CONVERTION_INFO CheckForMeshErrors()
			{
				// Both lists are rebuilt on every call. Early returns leave exactly one code and
				// one message in them, and later checks only add warnings while clearing option
				// flags on the copied settings.
				buildInfo = new List<CONVERTION_INFO>();
				buildInfoFull = new List<string>();



				//Renderer check
				if(renderer == null) 
				{
					buildInfo.Add(CONVERTION_INFO.Renderer_Is_Not_Valid);
					buildInfoFull.Add("Renderer is null.");
					return CONVERTION_INFO.Renderer_Is_Not_Valid;
				}

				// The components are looked up on the renderer's GameObject. A MeshFilter wins
				// over a SkinnedMeshRenderer when both are present, because the skinned branch is
				// only an else.
				MeshFilter filter = renderer.GetComponent<MeshFilter>();
				MeshRenderer meshRenderer = renderer.GetComponent<MeshRenderer>();
				
				SkinnedMeshRenderer skinnedRenderer = renderer.GetComponent<SkinnedMeshRenderer>();


				//check for renderer type
				if(filter == null && skinnedRenderer == null)
				{
					buildInfo.Add(CONVERTION_INFO.Renderer_Is_Not_Valid);
					buildInfoFull.Add("("+renderer.name+") has no component for mesh rendering.");
					return CONVERTION_INFO.Renderer_Is_Not_Valid;
				}

				//for simple Mesh objects
				if(filter != null)
				{
					origMesh = filter.sharedMesh;

					if(origMesh == null)
					{
						buildInfo.Add(CONVERTION_INFO.Mesh_Is_Null);
						buildInfoFull.Add("("+renderer.name+") has no mesh.");
						return CONVERTION_INFO.Mesh_Is_Null;
					}

					// A MeshFilter alone is not enough. Its materials are read from the
					// MeshRenderer below, so a missing MeshRenderer stops the conversion.
					if(meshRenderer == null)
					{
						buildInfo.Add(CONVERTION_INFO.Renderer_Is_Not_Valid);
						buildInfoFull.Add("("+renderer.name+") has no MeshRenderer component");
						return CONVERTION_INFO.Renderer_Is_Not_Valid;
					}
				}
				//for skinned Mesh objects
				else if(skinnedRenderer != null)
				{
					origMesh = skinnedRenderer.sharedMesh;

					if(origMesh == null)
					{
						buildInfo.Add(CONVERTION_INFO.Mesh_Is_Null);
						buildInfoFull.Add("("+renderer.name+") has no mesh");
						return CONVERTION_INFO.Mesh_Is_Null;
					}
				}





				//Mesh read/write check
				if(!origMesh.isReadable)
				{
					buildInfo.Add(CONVERTION_INFO.Mesh_Is_Not_Readable);
					buildInfoFull.Add("("+renderer.name+") mesh is not readable.");
					return CONVERTION_INFO.Mesh_Is_Not_Readable;
				}






				//VERTEX COUNT LIMIT CHECK
				if(mmSurfaceInfo.surfaceType == MMData_SurfaceInfo.SURFACE_TYPE.Flat)
				{
					if(origMesh.triangles.Length > maxVertexCount)
					{
						buildInfo.Add(CONVERTION_INFO.Vertex_Count_Limit_21666_Exceeded);
						buildInfoFull.Add("("+renderer.name+") mesh can not be flattened bacause its vertex count will be more than 65,000");
						return CONVERTION_INFO.Vertex_Count_Limit_21666_Exceeded;
					}
				}
				
		

				// Materials come from whichever renderer component was found. The
				// SkinnedMeshRenderer is used only when there is no MeshRenderer.
				Material[] mats = null;

				//Material check
				if(meshRenderer!=null)
				{
					mats = meshRenderer.sharedMaterials;
				}
				else if(skinnedRenderer!=null)
				{
					mats = skinnedRenderer.sharedMaterials;
				}

				// Without a material array, every option that reads materials or per-submesh data
				// is switched off. As a result, none of the loops below that index mats or
				// perSubMeshData can run.
				if(mats == null)//materials do not exist - warning
				{
					buildInfo.Add(CONVERTION_INFO.Material_Is_Null);
					buildInfoFull.Add("("+renderer.name+") has no materials");

					mmMeshMainTexture.isEnabled = false;
					mmAmbientOcclusion.isEnabled = false;
					mmMeshDisplace.isEnabled = false;
					mmIndirectLighting.isEnabled = false;
					mmLightmap.isEnabled = false;
				}
				else
				{
					// After this if/else, mats.Length always equals subMeshCount, so mats,
					// perSubMeshData and the texture ID arrays can all be indexed by submesh.
					// Example: 3 materials on 2 submeshes keep materials 0 and 1.
					if(mats.Length > origMesh.subMeshCount)
					{
						buildInfoFull.Add("("+renderer.name+") has more materials ("+mats.Length+") than subsets ("+origMesh.subMeshCount+"). Shrinked material array will be used.");
					
						Material[] sharedMaterialsShrink = new Material[origMesh.subMeshCount];
						for (int n = 0; n < origMesh.subMeshCount; n++) 
						{
							sharedMaterialsShrink[n] = mats[n];
						}

						mats = sharedMaterialsShrink;
					}
					else if(origMesh.subMeshCount > mats.Length)
					{
						buildInfoFull.Add("("+renderer.name+") has more submeshes ("+origMesh.subMeshCount+") than shared materials ("+mats.Length+").");

						Material[] validArray = new Material[origMesh.subMeshCount];
						mats.CopyTo(validArray, 0);
						
						for(int i = mats.Length; i < origMesh.subMeshCount; i++)
						{
							validArray[i] = mats.Length > 0 ? mats[mats.Length-1] : null;
						}

						mats = validArray;
					}
					

					// One entry per submesh. DisableAll is called on each entry before the checks
					// below set its tint, texture and displace flags one submesh at a time.
					perSubMeshData = new PerSubMeshData[mats.Length];
					for (int i = 0; i < mats.Length; i++)
					{
						perSubMeshData[i] = new PerSubMeshData();
						perSubMeshData[i].DisableAll();
					}
				}



				
				// When optimisation runs without keeping colour, every option that only produces
				// colour is switched off. Displacement is left as it is, because it can also move
				// vertices.
				if(mmOptimize.isEnabled && mmOptimize.saveColor == false)
				{
					mmMeshMainTexture.isEnabled = 
					mmIndirectLighting.isEnabled = 
					mmLightmap.isEnabled = 
					mmAmbientOcclusion.isEnabled = false;
				}




				// A disabled section bakes no vertex colour, so the flag must not hold back the
				// default colour.
				if(mmMeshMainTexture.isEnabled == false) mmMeshMainTexture.includeVertexColor = false;
				
			//MAIN TEXTURE CHECK
				if(mmMeshMainTexture.isEnabled)
				{			
						
					//Tint color field check
					if(string.IsNullOrEmpty(mmMeshMainTexture.colorName) == false)
					{
						// Sized by mats.Length, which equals subMeshCount here, so the generators
						// can index tint colours by submesh.
						tintColors = new Color[mats.Length];
						for(int i = 0; i < tintColors.Length; i++)
						{
							//material check
							if(mats[i] == null)
							{
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Material_Is_Null);
								buildInfoFull.Add("("+renderer.name+") materials["+i+"] is null. Tint color will not be baked.");
							}
							else
							{
								if(mats[i].HasProperty(mmMeshMainTexture.colorName))
								{
									perSubMeshData[i].tintColor = true;
									tintColors[i] = mats[i].GetColor(mmMeshMainTexture.colorName);
								}
								else
								{
									perSubMeshData[i].tintColor = false;
									
									buildInfo.Add(MMGenerator.CONVERTION_INFO.Material_Has_No_Variable_Color);
									buildInfoFull.Add("("+renderer.name+") material ("+mats[i].name+") has no color parameter with name \""+mmMeshMainTexture.colorName+"\". Tint color will not be baked");
								}
							}
						}
					}


			
					//Main texture UV check. UV valid.
					if(string.IsNullOrEmpty(mmMeshMainTexture.texture_1_Name) == false)
					{
						if(mmMeshMainTexture.texture_1_UVSet == MMData_MeshTextureAndColor.UV_SET.UV)
						{
							if(origMesh.uv == null || origMesh.uv.Length != origMesh.vertexCount)
							{
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_Has_No_UV);
								buildInfoFull.Add("("+renderer.name+") mesh ("+origMesh.name+") has no UV. Main texture will not be baked.");

								mmMeshMainTexture.texture_1_Name = string.Empty;
							}
						}
						else if(mmMeshMainTexture.texture_1_UVSet == MMData_MeshTextureAndColor.UV_SET.UV1)
						{
							if(origMesh.uv2 == null || origMesh.uv2.Length != origMesh.vertexCount)
							{
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_Has_No_UV1);
								buildInfoFull.Add("("+renderer.name+") mesh ("+origMesh.name+") has no UV1. Main texture will not be baked.");

								mmMeshMainTexture.texture_1_Name = string.Empty;
							}
						}
						else if(mmMeshMainTexture.texture_1_UVSet == MMData_MeshTextureAndColor.UV_SET.UV2)
						{
							if(origMesh.uv3 == null || origMesh.uv3.Length != origMesh.vertexCount)
							{
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_Has_No_UV2);
								buildInfoFull.Add("("+renderer.name+") mesh ("+origMesh.name+") has no UV2. Main texture will not be baked.");

								mmMeshMainTexture.texture_1_Name = string.Empty;
							}
						}
						else if(mmMeshMainTexture.texture_1_UVSet == MMData_MeshTextureAndColor.UV_SET.UV3)
						{
							if(origMesh.uv4 == null || origMesh.uv4.Length != origMesh.vertexCount)
							{
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_Has_No_UV3);
								buildInfoFull.Add("("+renderer.name+") mesh ("+origMesh.name+") has no UV3. Main texture will not be baked.");

								mmMeshMainTexture.texture_1_Name = string.Empty;
							}
						}
					}




					
					//Main texture check
					if(string.IsNullOrEmpty(mmMeshMainTexture.texture_1_Name) == false)
					{
						//textures
						List<Texture2D> textures = new List<Texture2D>();
					
						//_ST varable
						List<Vector2> scale = new List<Vector2>();
						List<Vector2> offset = new List<Vector2>();
	

						// Entries for submeshes that fail a check keep the default 0. Whether a
						// submesh is really textured is read from perSubMeshData[i].mainTexture,
						// not from this array.
						mainTexturesIDs = new int[origMesh.subMeshCount];
						for(int i = 0; i < mats.Length; i++)
						{		
							//material check
							if(mats[i] == null)
							{
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Material_Is_Null);
								buildInfoFull.Add("("+renderer.name+") materials["+i+"] is null. Main texture will not be baked.");

								textures.Add(null);
								scale.Add(Vector2.zero);
								offset.Add(Vector2.zero);
								continue;
							}


							if(mats[i].HasProperty(mmMeshMainTexture.texture_1_Name) == false)
							{
								perSubMeshData[i].mainTexture = false;
									
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Material_Has_No_Variable_Texture);
								buildInfoFull.Add("("+renderer.name+") material ("+mats[i].name+") has no texture parameter with name \""+mmMeshMainTexture.texture_1_Name+"\". Main texture will not be baked.");

								textures.Add(null);
								scale.Add(Vector2.zero);
								offset.Add(Vector2.zero);
								continue;
							}



							Texture2D texture = null;
							// The cast throws when the property holds a texture that is not a
							// Texture2D. The exception is swallowed, so such a texture is treated
							// as absent and then tried through TryProceduralMaterial.
							try {	texture = (Texture2D)mats[i].GetTexture(mmMeshMainTexture.texture_1_Name);	}
							catch {}

							// TryProceduralMaterial is asked to fill the texture through the ref
							// argument. If it leaves it null, the null branch below disables this
							// submesh.
							if(texture == null)
							{
                                TryProceduralMaterial(mats[i], mmMeshMainTexture.texture_1_Name, ref texture);
                            }

							//texture null
							if(texture == null)
							{
                                                      
								perSubMeshData[i].mainTexture = false;
									
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_Texture_1_Is_Null);
								buildInfoFull.Add("("+renderer.name+") materials["+i+"] texture parameter ("+mmMeshMainTexture.texture_1_Name+") is empty. Main texture will not be baked.");


								textures.Add(null);
								scale.Add(Vector2.zero);
								offset.Add(Vector2.zero);
								continue;
							}
							else if(IsTextureReadable(texture) == false)
							{
								perSubMeshData[i].mainTexture = false;
									
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_Texture_1_Is_Not_Readable);
								buildInfoFull.Add("("+renderer.name+") materials["+i+"] texture parameter ("+mmMeshMainTexture.texture_1_Name+") is not readable. Main texture will not be baked.\nThe texture must have the Read/Write Enabled flag set in the import settings.");


								textures.Add(null);
								scale.Add(Vector2.zero);
								offset.Add(Vector2.zero);
								continue;
							}

							// A one-pixel read catches textures that IsTextureReadable accepts but
							// whose pixels still cannot be read. Such a texture is treated like an
							// unreadable one.
							try {	texture.GetPixel(0,0);}
							catch 
							{
								perSubMeshData[i].mainTexture = false;
									
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_Texture_1_Is_Not_Readable);
								buildInfoFull.Add("("+renderer.name+") materials["+i+"] texture parameter ("+mmMeshMainTexture.texture_1_Name+") is not readable. Main texture will not be baked.");


								textures.Add(null);
								scale.Add(Vector2.zero);
								offset.Add(Vector2.zero);
								continue;
							}




							//add or link unique texture
							perSubMeshData[i].mainTexture = true;			
							// Each submesh adds exactly one entry per pass, so the list index
							// equals i here. The first submesh that uses a texture stores it in
							// its own slot. Later submeshes with the same texture point back to
							// that slot and add a null, so each distinct texture is mipmapped and
							// blurred only once. Example: submeshes 0 and 2 share A and 1 uses B,
							// giving textures [A, B, null] and IDs [0, 1, 0]. A slot is shared
							// only where the scale and offset match too.
							int sharedID = FindSharedTexture(textures, scale, offset, texture, mats[i].GetTextureScale(mmMeshMainTexture.texture_1_Name), mats[i].GetTextureOffset(mmMeshMainTexture.texture_1_Name));
							// A negative result means no earlier slot matches, so this submesh
							// becomes the owner of a new slot.
							if(sharedID < 0)
							{
								textures.Add(texture);
								scale.Add(mats[i].GetTextureScale(mmMeshMainTexture.texture_1_Name));
								offset.Add(mats[i].GetTextureOffset(mmMeshMainTexture.texture_1_Name));

								mainTexturesIDs[i] = i;
							}
							else
							{
								mainTexturesIDs[i] = sharedID;

								textures.Add(null);
								scale.Add(Vector2.zero);
								offset.Add(Vector2.zero);
							}
						}


						//check if final mainTextures are valid
						for(int i = 0; i < textures.Count; i++)
						{		
							//Mipmap check stuff
							if(textures[i] == null) continue;
							Texture2D sourceTexture = textures[i];

							if(mmMeshMainTexture.texture_1_useMipmap)
							{
								// A texture with a single level is baked at full size, and the
								// problem is reported as a warning only.
								if(textures[i].mipmapCount == 1)
								{
									buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_Texture_1_Has_No_Mipmaps);
									buildInfoFull.Add("("+renderer.name+") materials["+i+"] texture parameter ("+mmMeshMainTexture.texture_1_Name+") has no mipmaps. Main texture will be baked without mipmaps.");
								}
								else
								{
									// The level is chosen between 1 and the last level by the
									// bias. Mathf.Lerp clamps the bias to 0–1. Example: 10 levels
									// with bias 0.5 give Lerp(1, 9, 0.5) = 5. Bias 0 picks level
									// 1, the first reduced level, and bias 1 picks level 9.
									int mipMapIndex = (int)Mathf.Lerp(1, textures[i].mipmapCount-1, mmMeshMainTexture.texture_1_mipmapBias);
                                    textures[i] = GetTextureByMipmap(textures[i], mipMapIndex);
								}
							}




							//Blur stuff
							if(mmMeshMainTexture.texture_1_useBlur)
							{
								// The support checks clear the flag itself, so once they fail,
								// blur stays off for the remaining slots and the messages are not
								// repeated.
								if(SystemInfo.supportsRenderTextures == false)
								{
									buildInfo.Add(MMGenerator.CONVERTION_INFO.Target_Device_Has_No_Support_Of_RenderTextures);
									buildInfoFull.Add("Target device does not support RenderTextures. Blur will be disabled");

									mmMeshMainTexture.texture_1_useBlur = false;
								}
								else if(Shader.Find("Hidden/ZennoLors/Mesh Materializer/Blur") == null)
								{
									buildInfo.Add(MMGenerator.CONVERTION_INFO.Missing_Blur_Shader);
									buildInfoFull.Add("Shader 'Hidden/ZennoLors/Mesh Materializer/Blur' is missing. Blur will be disabled");

									mmMeshMainTexture.texture_1_useBlur = false;
								}
							}

							if(mmMeshMainTexture.texture_1_useBlur)
							{
                                Texture2D blurResult = null;
                                // The result is returned through the ref argument as a separate
                                // texture. Its pixels are copied into the slot below, and the
                                // result itself is then destroyed.
                                BlurTexture(textures[i], mmMeshMainTexture.texture_1_blurAmount, mmMeshMainTexture.texture_1_blurDownSample, ref blurResult);


								if(textures[i] == sourceTexture)
								{
									// Without a mipmap copy (mipmaps off, or the texture has none)
									// the slot still refers to the material's own texture. The
									// blurred pixels therefore go into a new Texture2D instead of
									// changing that asset.
									textures[i] = new Texture2D(blurResult.width, blurResult.height);
								}
								else
								{
									// The slot holds the copy made by GetTextureByMipmap, which
									// belongs to this conversion and can be resized and
									// overwritten in place.
									textures[i].Resize(blurResult.width, blurResult.height);
								}
	
								textures[i].SetPixels(blurResult.GetPixels());
								textures[i].Apply();
								
								// Clamp keeps uv values at the texture border from sampling the
								// opposite edge of the blurred image.
								textures[i].wrapMode = TextureWrapMode.Clamp;


								Object.DestroyImmediate(blurResult);
							}
						}

						//convert to array
						mainTextures = textures.ToArray();
						mainTextures_Scale = scale.ToArray();
						mainTextures_Offset = offset.ToArray();
					}






				
				
					//Second texture check

					if(string.IsNullOrEmpty(mmMeshMainTexture.texture_1_Name) && string.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name) == false)
					{
						// This is a message only, with no code. The second texture is always
						// sampled together with the main one, so it cannot be baked without it.
						buildInfoFull.Add("("+renderer.name+") mesh ("+origMesh.name+") Main texture is not valid, Second texture will not be baked.");
						mmMeshMainTexture.texture_2_Name = string.Empty;
					}

					// The second texture is cleared whenever the main texture name is empty,
					// whether it was never set or a uv check cleared it above.
					if(mmMeshMainTexture.isEnabled == false || string.IsNullOrEmpty(mmMeshMainTexture.texture_1_Name))
					{
						mmMeshMainTexture.texture_2_Name = string.Empty;
					}
					
					

					//Second texture UV check. UV valid.
					if(string.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name) == false)
					{
						if(mmMeshMainTexture.texture_2_UVSet == MMData_MeshTextureAndColor.UV_SET.UV)
						{
							if(origMesh.uv == null || origMesh.uv.Length != origMesh.vertexCount)
							{
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_Has_No_UV);
								buildInfoFull.Add("("+renderer.name+") mesh ("+origMesh.name+") has no UV. Second texture will not be baked.");

								mmMeshMainTexture.texture_2_Name = string.Empty;
							}
						}
						else if(mmMeshMainTexture.texture_2_UVSet == MMData_MeshTextureAndColor.UV_SET.UV1)
						{
							if(origMesh.uv2 == null || origMesh.uv2.Length != origMesh.vertexCount)
							{
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_Has_No_UV1);
								buildInfoFull.Add("("+renderer.name+") mesh ("+origMesh.name+") has no UV1. Second texture will not be baked.");

								mmMeshMainTexture.texture_2_Name = string.Empty;
							}
						}
						else if(mmMeshMainTexture.texture_2_UVSet == MMData_MeshTextureAndColor.UV_SET.UV2)
						{
							if(origMesh.uv3 == null || origMesh.uv3.Length != origMesh.vertexCount)
							{
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_Has_No_UV2);
								buildInfoFull.Add("("+renderer.name+") mesh ("+origMesh.name+") has no UV2. Second texture will not be baked.");

								mmMeshMainTexture.texture_2_Name = string.Empty;
							}
						}
						else if(mmMeshMainTexture.texture_2_UVSet == MMData_MeshTextureAndColor.UV_SET.UV3)
						{
							if(origMesh.uv4 == null || origMesh.uv4.Length != origMesh.vertexCount)
							{
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_Has_No_UV3);
								buildInfoFull.Add("("+renderer.name+") mesh ("+origMesh.name+") has no UV3. Second texture will not be baked.");

								mmMeshMainTexture.texture_2_Name = string.Empty;
							}
						}
					}




					
					//Second texture validity check
					if(string.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name) == false)
					{
						//textures
						List<Texture2D> textures = new List<Texture2D>();
					
						//_ST varable
						List<Vector2> scale = new List<Vector2>();
						List<Vector2> offset = new List<Vector2>();

						// Same slot and ID scheme as mainTexturesIDs, built with the second
						// texture's own name, scale and offset.
						secondTexturesIDs = new int[origMesh.subMeshCount];
						for(int i = 0; i < mats.Length; i++)
						{	
							//skip this texture
							if(perSubMeshData[i].mainTexture == false)
							{
								perSubMeshData[i].secondTexture = false;
									
								textures.Add(null);
								scale.Add(Vector2.zero);
								offset.Add(Vector2.zero);
								continue;
							}



							//material check
							if(mats[i] == null)
							{
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Material_Is_Null);
								buildInfoFull.Add("("+renderer.name+") materials["+i+"] is null. Second texture will not be baked.");

								textures.Add(null);
								scale.Add(Vector2.zero);
								offset.Add(Vector2.zero);
								continue;
							}


							if(mats[i].HasProperty(mmMeshMainTexture.texture_2_Name) == false)
							{
								perSubMeshData[i].secondTexture = false;
									
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Material_Has_No_Variable_Texture);
								buildInfoFull.Add("("+renderer.name+") material ("+mats[i].name+") has no texture parameter with name \""+mmMeshMainTexture.texture_2_Name+"\". Second texture will not be baked.");

								textures.Add(null);
								scale.Add(Vector2.zero);
								offset.Add(Vector2.zero);
								continue;
							}



							Texture2D texture = null;
							try {	texture = (Texture2D)mats[i].GetTexture(mmMeshMainTexture.texture_2_Name);	}
							catch {}
							
							if(texture == null)
							{
                                TryProceduralMaterial(mats[i], mmMeshMainTexture.texture_2_Name, ref texture);
                            }


							//texture null
							if(texture == null)
							{
								perSubMeshData[i].secondTexture = false;
									
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_Texture_2_Is_Null);
								buildInfoFull.Add("("+renderer.name+") materials["+i+"] texture parameter ("+mmMeshMainTexture.texture_2_Name+") is empty. Second texture will not be baked.");


								textures.Add(null);
								scale.Add(Vector2.zero);
								offset.Add(Vector2.zero);
								continue;
							}
							else if(IsTextureReadable(texture) == false)
							{
								perSubMeshData[i].secondTexture = false;
									
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_Texture_2_Is_Not_Readable);
								buildInfoFull.Add("("+renderer.name+") materials["+i+"] texture parameter ("+mmMeshMainTexture.texture_2_Name+") is not readable. Second texture will not be baked.\nThe texture must have the Read/Write Enabled flag set in the import settings.");


								textures.Add(null);
								scale.Add(Vector2.zero);
								offset.Add(Vector2.zero);
								continue;
							}

							try {	texture.GetPixel(0,0);}
							catch 
							{
								perSubMeshData[i].secondTexture = false;
									
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_Texture_2_Is_Not_Readable);
								buildInfoFull.Add("("+renderer.name+") materials["+i+"] texture parameter ("+mmMeshMainTexture.texture_2_Name+") is not readable. Second texture will not be baked.");


								textures.Add(null);
								scale.Add(Vector2.zero);
								offset.Add(Vector2.zero);
								continue;
							}



							//add or link unique texture
							perSubMeshData[i].secondTexture = true;				
							int sharedID = FindSharedTexture(textures, scale, offset, texture, mats[i].GetTextureScale(mmMeshMainTexture.texture_2_Name), mats[i].GetTextureOffset(mmMeshMainTexture.texture_2_Name));
							if(sharedID < 0)
							{
								textures.Add(texture);
								scale.Add(mats[i].GetTextureScale(mmMeshMainTexture.texture_2_Name));
								offset.Add(mats[i].GetTextureOffset(mmMeshMainTexture.texture_2_Name));

								secondTexturesIDs[i] = i;
							}
							else
							{
								secondTexturesIDs[i] = sharedID;

								textures.Add(null);
								scale.Add(Vector2.zero);
								offset.Add(Vector2.zero);
							}

						}


						//check if final second textures are valid
						for(int i = 0; i < textures.Count; i++)
						{		
							if(textures[i] == null) continue;
							Texture2D sourceTexture = textures[i];
							//Mipmap resolution check
							if(mmMeshMainTexture.texture_2_useMipmap)
							{
								if(textures[i].mipmapCount == 1)
								{
									buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_Texture_2_Has_No_Mipmaps);
									buildInfoFull.Add("("+renderer.name+") materials["+i+"] texture parameter ("+mmMeshMainTexture.texture_2_Name+") has no mipmaps. Second texture will be baked without mipmaps.");
								}
								else
								{
									// Same level choice as for the main texture, driven by the
									// second texture's own bias. Example: 6 levels with bias 1
									// give Lerp(1, 5, 1) = 5.
									int mipMapIndex = (int)Mathf.Lerp(1, textures[i].mipmapCount-1, mmMeshMainTexture.texture_2_mipmapBias);
                                    textures[i] = GetTextureByMipmap(textures[i], mipMapIndex);
								}
							}




							//Blur stuff
							if(mmMeshMainTexture.texture_2_useBlur)
							{
								if(SystemInfo.supportsRenderTextures == false)
								{
									buildInfo.Add(MMGenerator.CONVERTION_INFO.Target_Device_Has_No_Support_Of_RenderTextures);
									buildInfoFull.Add("Target device does not support RenderTextures. Blur will be disabled");

									mmMeshMainTexture.texture_2_useBlur = false;
								}
								else if(Shader.Find("Hidden/ZennoLors/Mesh Materializer/Blur") == null)
								{
									buildInfo.Add(MMGenerator.CONVERTION_INFO.Missing_Blur_Shader);
									buildInfoFull.Add("Shader 'Hidden/ZennoLors/Mesh Materializer/Blur' is missing. Blur will be disabled");

									mmMeshMainTexture.texture_2_useBlur = false;
								}
							}


							if(mmMeshMainTexture.texture_2_useBlur)
							{
                                Texture2D blurResult = null;
                                BlurTexture(textures[i], mmMeshMainTexture.texture_2_blurAmount, mmMeshMainTexture.texture_2_blurDownSample, ref blurResult);
								


								// As for the main texture, a slot that still refers to the
								// material's texture gets a new Texture2D, so the asset itself is
								// never overwritten.
								if(textures[i] == sourceTexture)
								{
									textures[i] = new Texture2D(blurResult.width, blurResult.height);
								}
								else
								{
									textures[i].Resize(blurResult.width, blurResult.height);
								}

								textures[i].SetPixels(blurResult.GetPixels());
								textures[i].Apply();
								
								textures[i].wrapMode = TextureWrapMode.Clamp;


								Object.DestroyImmediate(blurResult);
							}
						}


						//convert to array
						secondTextures = textures.ToArray();
						secondTextures_Scale = scale.ToArray();
						secondTextures_Offset = offset.ToArray();
					}



					//vertex color
					if(mmMeshMainTexture.includeVertexColor)
					{
						// Vertex colour needs one colour per vertex. When it is missing, alpha
						// modes that read vertex alpha are replaced by constants: VertexAlpha
						// becomes One and VertexAlphaInvert becomes Zero, so the alpha setting no
						// longer depends on the missing data.
						if(origMesh.colors == null || origMesh.colors.Length != origMesh.vertexCount)
						{
							buildInfo.Add(MMGenerator.CONVERTION_INFO.Invalid_Vertex_Color);
							buildInfoFull.Add("("+renderer.name+") mesh ("+origMesh.name+") has no vertex color. Vertex color will not be baked.");

							mmMeshMainTexture.includeVertexColor = false;
							if(mmMeshMainTexture.alpha == MMData_MeshTextureAndColor.ALPHA.VertexAlpha)
							{
								mmMeshMainTexture.alpha = MMData_MeshTextureAndColor.ALPHA.One;
							}
							else if(mmMeshMainTexture.alpha == MMData_MeshTextureAndColor.ALPHA.VertexAlphaInvert)
							{
								mmMeshMainTexture.alpha = MMData_MeshTextureAndColor.ALPHA.Zero;
							}
						}
					}
			}









			//INDIRECT LIGHTING CHECK
				if(mmIndirectLighting.isEnabled)
				{
					//Validity check
					if(mmIndirectLighting.solver == MMData_IndirectLighting.SOLVER.SceneSkybox)
					{
						//RenderTexture support check
						if(SystemInfo.supportsRenderTextures == false)
						{
							buildInfo.Add(MMGenerator.CONVERTION_INFO.Target_Device_Has_No_Support_Of_RenderTextures);
							buildInfoFull.Add("Indirect Lighting solver 'SceneSkybox' requires RenderTexture support.\nIndirect Lighting will not be calculated.");

							mmIndirectLighting.isEnabled = false;
						}
					}


					if(mmIndirectLighting.isEnabled)
					{						
						//Normal check for IndirectLighting calculation
						if(origMesh.normals == null || origMesh.normals.Length != origMesh.vertexCount)
						{
							buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_Has_No_Normals);
							buildInfoFull.Add("("+renderer.name+") mesh ("+origMesh.name+") has no normals. MeshMaterializer will try to recalculate normals for IBL backing.");
						}

						if(mmIndirectLighting.solver == MMData_IndirectLighting.SOLVER.CubeMap)
						{
							//cubemap validity check
							if(mmIndirectLighting.cubeMap == null)
							{
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Invalid_Cubemap);
								buildInfoFull.Add("IBL cube map is null. IBL will not be baked.");
								
								mmIndirectLighting.solver = MMData_IndirectLighting.SOLVER.SolidColor;
							}
							else if(IsTextureReadable(mmIndirectLighting.cubeMap))
							{
								//readable check
								try	{	mmIndirectLighting.cubeMap.GetPixels(CubemapFace.NegativeX);	}
								catch 
								{
									buildInfo.Add(MMGenerator.CONVERTION_INFO.Cubemap_Is_Not_Readable);
									buildInfoFull.Add("IBL cube map ("+mmIndirectLighting.cubeMap.name+") texture is not readable. IBL will not be baked.");
									
									mmIndirectLighting.isEnabled = false;
								}


								//mipmap
								if(mmIndirectLighting.useMipMps)
								{
									// Example: a cube map with 8 levels and bias 0.25 gives
									// Lerp(1, 7, 0.25) = 2.5, truncated to level 2.
									int mipMapIndex = (int)Mathf.Lerp(1, mmIndirectLighting.cubeMap.mipmapCount-1, mmIndirectLighting.mipmapBias);
									// The copy is kept in a static field and also replaces the
									// cube map in the copied settings, so the generators sample it
									// without knowing that a mipmap was chosen.
									indirectLightingMipmapCube = GetTextureByMipmap(mmIndirectLighting.cubeMap, mipMapIndex);

									mmIndirectLighting.cubeMap = indirectLightingMipmapCube;
								}
							}
							else
							{
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Cubemap_Is_Not_Readable);
								buildInfoFull.Add("IBL cube map ("+mmIndirectLighting.cubeMap.name+") texture is not readable. IBL will not be baked.\nThe texture must have the Read/Write Enabled flag set in the import settings.");

								mmIndirectLighting.solver = MMData_IndirectLighting.SOLVER.SolidColor;
							}
						}
					}
				}



				


				
			//AMBIENT OCCLUSION COLOR CHECK
				if(mmAmbientOcclusion.isEnabled)
				{
					//Occlusion Render solver requirements
					if(mmAmbientOcclusion.solver == MMData_AmbientOcclusion.SOLVER.OcclusionRender)
					{						
						//RenderTexture support check
						if(SystemInfo.supportsRenderTextures == false)
						{
							buildInfo.Add(MMGenerator.CONVERTION_INFO.Target_Device_Has_No_Support_Of_RenderTextures);
							buildInfoFull.Add("Ambient Occlusion solver 'Occlusion Render' requires RenderTexture support.\nAmbient Occlusion will be calculated using 'Raycast' solver.");

							mmAmbientOcclusion.solver = MMData_AmbientOcclusion.SOLVER.Raycast;
							mmAmbientOcclusion.rayCount = 64;
							mmAmbientOcclusion.range = 1;
						}
						else if(Shader.Find("Hidden/ZennoLors/Per-Vertex Ambient Occlusion") == null)
						{
							buildInfo.Add(MMGenerator.CONVERTION_INFO.Missing_Ambient_Occlusion_Shader);
							buildInfoFull.Add("Ambient Occlusion solver 'Occlusion Render' requires 'Hidden/ZennoLors/Per-Vertex Ambient Occlusion' shader.\nAmbient Occlusion will be calculated using 'Raycast' solver.");

							mmAmbientOcclusion.solver = MMData_AmbientOcclusion.SOLVER.Raycast;
							mmAmbientOcclusion.rayCount = 64;
							mmAmbientOcclusion.range = 1;
						}
					}


					//Normal check for AmbientOcclusionTexture calculation
					if(origMesh.normals == null || origMesh.normals.Length != origMesh.vertexCount)
					{
						buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_Has_No_Normals);
						buildInfoFull.Add("("+renderer.name+") mesh ("+origMesh.name+") has no normals. MeshMaterializer will try to recalculate normals for AO backing.");
					}


					// Starts from the user's option. Each check below can only clear it, and
					// useDirtTexture itself is left unchanged.
					aoDirtTextureCanBeBaked = mmAmbientOcclusion.useDirtTexture;
					//uv check
					if(aoDirtTextureCanBeBaked && origMesh.uv == null | !(origMesh.uv.Length == origMesh.vertexCount))
					{
						buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_Has_No_UV);
						buildInfoFull.Add("("+renderer.name+") mesh ("+origMesh.name+") has no UV. AO DirtTexture will not be baked.");

						aoDirtTextureCanBeBaked = false;
					}

					//texture check
					if(aoDirtTextureCanBeBaked && mmAmbientOcclusion.dirtTexture == null)
					{
						buildInfo.Add(MMGenerator.CONVERTION_INFO.Dirt_Texture_Is_Null);
						buildInfoFull.Add("AO DirtTexture is null. AO DirtTexture will not be baked.");

						aoDirtTextureCanBeBaked = false;
					}
					else if(aoDirtTextureCanBeBaked && IsTextureReadable(mmAmbientOcclusion.dirtTexture) == false)
					{
						buildInfo.Add(MMGenerator.CONVERTION_INFO.Dirt_Texture_Is_Not_Readable);
						buildInfoFull.Add("AO DirtTexture ("+mmAmbientOcclusion.dirtTexture.name+") is not readable. DirtTexture will not be baked.\nThe texture must have the Read/Write Enabled flag set in the import settings.");

						aoDirtTextureCanBeBaked = false;
					}


					//Uv scale check
					if(aoDirtTextureCanBeBaked)
					{
						// A uv scale other than 1 repeats the texture, which a clamped texture
						// cannot do. This is only a warning, and the dirt texture is still baked.
						if(mmAmbientOcclusion.dirtTextureUVScale != 1 && mmAmbientOcclusion.dirtTexture.wrapMode == TextureWrapMode.Clamp)
						{
							buildInfoFull.Add("AO DirtTexture ("+mmAmbientOcclusion.dirtTexture.name+") WrapMode == Clamp, uv scale will have wrong effect.");
						}
					}
				}






				

			//LIGHTMAPPED COLOR CHECK
				if(mmLightmap.isEnabled)
				{
					//uv check
					if(origMesh.uv2 == null || origMesh.uv2.Length != origMesh.vertexCount)
					{
						if(mmLightmap.readLightmapUsingUV1)
						{
							if(origMesh.uv == null || origMesh.uv.Length != origMesh.vertexCount)
							{
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_uv2_Has_Problems);
								buildInfoFull.Add("("+renderer.name+") mesh ("+origMesh.name+") has no UV1/UV2. Lightmap will not be baked.");
								
								mmLightmap.isEnabled = false;
							}
						}
						else
						{
							buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_uv2_Has_Problems);
							buildInfoFull.Add("("+renderer.name+") mesh ("+origMesh.name+") has no UV2. Lightmap will not be baked.");
							
							mmLightmap.isEnabled = false;
						}
					}
				}


				//lightmap data check
				if(mmLightmap.isEnabled)
				{
					LightmapData lightMapData = null;
					// A renderer that is not lightmapped has index -1, and an index past the end
					// of the array is also possible. Both throw, and the catch turns the exception
					// into a disabled lightmap with a message.
					try	{	lightMapData = LightmapSettings.lightmaps[renderer.lightmapIndex];	}
					catch
					{
						buildInfo.Add(MMGenerator.CONVERTION_INFO.Invalid_Lightmap_Index);
						buildInfoFull.Add("("+renderer.name+") is not lightmapped. Lightmap will not be baked.");
						
						mmLightmap.isEnabled = false;
					}


					//lightmap texture null check
					if(mmLightmap.isEnabled && lightMapData.lightmapLight == null)
					{
						buildInfo.Add(MMGenerator.CONVERTION_INFO.Lightmap_Texture_Is_Null);
						buildInfoFull.Add("("+renderer.name+") lightmap texture is null. Lightmap will not be baked.");

						mmLightmap.isEnabled = false;
					}
					
					//readable check
					if(mmLightmap.isEnabled)
					{
						// As for textures, the readable flag is checked first. A texture that
						// passes is then probed with a one-pixel read.
						if(IsTextureReadable(lightMapData.lightmapLight))
						{
							try	{	lightMapData.lightmapLight.GetPixel(0, 0);	}
							catch 
							{
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Lightmap_Is_Not_Readable);
								buildInfoFull.Add("("+renderer.name+") lightmap texture is not readable. Lightmap will not be baked.");
								mmLightmap.isEnabled = false;
							}
						}
						else
						{
							buildInfo.Add(MMGenerator.CONVERTION_INFO.Lightmap_Is_Not_Readable);
							buildInfoFull.Add("("+renderer.name+") lightmap texture is not readable. Lightmap will not be baked.\nThe texture must have the Read/Write Enabled flag set in the import settings.");
							mmLightmap.isEnabled = false;
						}
					}



					//assign texture
					if(mmLightmap.isEnabled && lightMapData!=null && lightMapData.lightmapLight!=null)
					{						
						lightMapTexture = lightMapData.lightmapLight;
						// Example: a scale and offset of (0.5, 0.5, 0.5, 0) place the renderer in
						// the lower-right quarter of the lightmap atlas.
						lightMapTextureOffset = renderer.lightmapScaleOffset;
						//mipmap calculation
						if(mmLightmap.useMipmap)
						{
							if(lightMapTexture.mipmapCount == 1)
							{
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Lightmap_Has_No_Mipmaps);
								buildInfoFull.Add("("+renderer.name+") lightmap texture has no mipmaps. Lightmap will be baked without mipmaps.");
							}
							else
							{
								int mipMapIndex = (int)Mathf.Lerp(1, lightMapTexture.mipmapCount-1, mmLightmap.mipmapBias);
                                lightMapTexture = GetTextureByMipmap(lightMapTexture, mipMapIndex);
								// Clamp on the mipmap copy keeps atlas regions near the border
								// from sampling the far edge.
								lightMapTexture.wrapMode = TextureWrapMode.Clamp;
							}
						}



						//Blur stuff
						if(mmLightmap.useBlur)
						{
							if(SystemInfo.supportsRenderTextures == false)
							{
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Target_Device_Has_No_Support_Of_RenderTextures);
								buildInfoFull.Add("Target device does not support RenderTextures. Blur will be disabled");

								mmLightmap.useBlur = false;
							}
							else if(Shader.Find("Hidden/ZennoLors/Mesh Materializer/Blur") == null)
							{
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Missing_Blur_Shader);
								buildInfoFull.Add("Shader 'Hidden/ZennoLors/Mesh Materializer/Blur' is missing. Blur will be disabled");

								mmLightmap.useBlur = false;
							}
						}
						
						if(mmLightmap.useBlur)
						{
                            Texture2D blurResult = null;
                            BlurTexture(lightMapTexture, mmLightmap.blurAmount, mmLightmap.blurDownSample, ref blurResult);

							// Comparing with the scene's lightmap tells whether lightMapTexture is
							// still the shared lightmap or the private mipmap copy. Only the copy
							// may be resized and overwritten.
							if(lightMapTexture == lightMapData.lightmapLight)
							{
								lightMapTexture = new Texture2D(blurResult.width, blurResult.height);
							}
							else
							{
								lightMapTexture.Resize(blurResult.width, blurResult.height);
							}


							lightMapTexture.SetPixels(blurResult.GetPixels());
							lightMapTexture.Apply();
							
							lightMapTexture.wrapMode = TextureWrapMode.Clamp;


							Object.DestroyImmediate(blurResult);
						}
					}
					else
					{
						mmLightmap.isEnabled = false;
					}
				}






				
			//VERTEX DISPLACE CHECK
				if(mmMeshDisplace.isEnabled)
				{
					// Displacement reads its texture through the chosen uv channel. When that
					// channel is missing or its length is not one entry per vertex, displacement
					// is disabled for the whole mesh.
					if(mmMeshDisplace.uvSet == MMData_MeshDisplace.UV_SET.UV)
					{
						if(origMesh.uv == null || origMesh.uv.Length != origMesh.vertexCount)
						{
							buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_Has_No_UV);
							buildInfoFull.Add("("+renderer.name+") mesh ("+origMesh.name+") has no UV. Displace will not be baked.");
							mmMeshDisplace.isEnabled = false;
						}
					}
					else if(mmMeshDisplace.uvSet == MMData_MeshDisplace.UV_SET.UV1)
					{
						if(origMesh.uv2 == null || origMesh.uv2.Length != origMesh.vertexCount)
						{
							buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_Has_No_UV1);
							buildInfoFull.Add("("+renderer.name+") mesh ("+origMesh.name+") has no UV1. Displace will not be baked.");
							mmMeshDisplace.isEnabled = false;
						}
					}
					else if(mmMeshDisplace.uvSet == MMData_MeshDisplace.UV_SET.UV2)
					{
						if(origMesh.uv3 == null || origMesh.uv3.Length != origMesh.vertexCount)
						{
							buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_Has_No_UV2);
							buildInfoFull.Add("("+renderer.name+") mesh ("+origMesh.name+") has no UV2. Displace will not be baked.");
							mmMeshDisplace.isEnabled = false;
						}
					}
					else if(mmMeshDisplace.uvSet == MMData_MeshDisplace.UV_SET.UV3)
					{
						if(origMesh.uv4 == null || origMesh.uv4.Length != origMesh.vertexCount)
						{
							buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_Has_No_UV3);
							buildInfoFull.Add("("+renderer.name+") mesh ("+origMesh.name+") has no UV3. Displace will not be baked.");
							mmMeshDisplace.isEnabled = false;
						}
					}
				}
				

				//normal check
				if(mmMeshDisplace.isEnabled)
				{
					// Normals matter only for the save types that move vertices. Missing normals
					// are reported as a warning, and displacement is not disabled.
					if(mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.DisplaceVertex 
					|| mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.DisplaceVertexAndSaveToColor)
					{
						if(origMesh.normals == null || origMesh.normals.Length != origMesh.vertexCount)
						{
							buildInfo.Add(MMGenerator.CONVERTION_INFO.Mesh_Has_No_Normals);
							buildInfoFull.Add("("+renderer.name+") mesh ("+origMesh.name+") has no normals. MeshMaterializer will try to recalculate normals for displace backing.");
						}
					}
				}


				//displace texture check
				if(mmMeshDisplace.isEnabled)
				{
					//textures
					List<Texture2D> textures = new List<Texture2D>();
					
					//_ST varable
					List<Vector2> scale = new List<Vector2>();
					List<Vector2> offset = new List<Vector2>();



										
						
					// Same slot and ID scheme as the main texture. Here a per-submesh displace
					// flag records whether the submesh gets a displace texture.
					displaceTexturesIDs = new int[origMesh.subMeshCount];
					for(int i = 0; i < mats.Length; i++)
					{			
						//material check
						if(mats[i] == null)
						{
							buildInfo.Add(MMGenerator.CONVERTION_INFO.Material_Is_Null);
							buildInfoFull.Add("("+renderer.name+") materials["+i+"] is null. Vertex displace will not be baked.");

							textures.Add(null);
							scale.Add(Vector2.zero);
							offset.Add(Vector2.zero);
							continue;
						}


						if(mats[i].HasProperty(mmMeshDisplace.textureName) == false)
						{
							perSubMeshData[i].displace = false;
									
							buildInfo.Add(MMGenerator.CONVERTION_INFO.Material_Has_No_Variable_Texture);
							buildInfoFull.Add("("+renderer.name+") material ("+mats[i].name+") has no texture parameter with name \""+mmMeshDisplace.textureName+"\". Vertex displace will not be baked.");

							textures.Add(null);
							scale.Add(Vector2.zero);
							offset.Add(Vector2.zero);
							continue;
						}



						Texture2D texture = null;
						try {	texture = (Texture2D)mats[i].GetTexture(mmMeshDisplace.textureName);	}
						catch {}

                        if (texture == null)
                        {
                            TryProceduralMaterial(mats[i], mmMeshDisplace.textureName, ref texture);
                        }


						//texture null
						if(texture == null)
						{
							perSubMeshData[i].displace = false;
								
							buildInfo.Add(MMGenerator.CONVERTION_INFO.Displace_Texture_Is_Null);
							buildInfoFull.Add("("+renderer.name+") materials["+i+"] texture parameter ("+mmMeshDisplace.textureName+") is empty. Vertex displace will not be baked.");


							textures.Add(null);
							scale.Add(Vector2.zero);
							offset.Add(Vector2.zero);
							continue;
						}
						else if(IsTextureReadable(texture) == false)
						{
							perSubMeshData[i].displace = false;
								
							buildInfo.Add(MMGenerator.CONVERTION_INFO.Displace_Texture_Is_Not_Readable);
							buildInfoFull.Add("("+renderer.name+") materials["+i+"] texture parameter ("+mmMeshDisplace.textureName+") is not readable. Vertex displace texture will not be baked.\nThe texture must have the Read/Write Enabled flag set in the import settings.");


							textures.Add(null);
							scale.Add(Vector2.zero);
							offset.Add(Vector2.zero);
							continue;
						}

						try {	texture.GetPixel(0,0);}
						catch 
						{
							perSubMeshData[i].displace = false;
								
							buildInfo.Add(MMGenerator.CONVERTION_INFO.Displace_Texture_Is_Not_Readable);
							buildInfoFull.Add("("+renderer.name+") materials["+i+"] texture parameter ("+mmMeshDisplace.textureName+") is not readable. Vertex displace will not be baked.");


							textures.Add(null);
							scale.Add(Vector2.zero);
							offset.Add(Vector2.zero);
							continue;
						}




						//add or link unique texture
						perSubMeshData[i].displace = true;			
						int sharedID = FindSharedTexture(textures, scale, offset, texture, mats[i].GetTextureScale(mmMeshDisplace.textureName), mats[i].GetTextureOffset(mmMeshDisplace.textureName));
						if(sharedID < 0)
						{
							textures.Add(texture);
							scale.Add(mats[i].GetTextureScale(mmMeshDisplace.textureName));
							offset.Add(mats[i].GetTextureOffset(mmMeshDisplace.textureName));

							displaceTexturesIDs[i] = i;
						}
						else
						{
							displaceTexturesIDs[i] = sharedID;

							textures.Add(null);
							scale.Add(Vector2.zero);
							offset.Add(Vector2.zero);
						}
					}





					
					
					//check if final displace textures are valid
					for(int i = 0; i < textures.Count; i++)
					{		
						//Mipmap check stuff
						if(textures[i] == null) continue;
						Texture2D sourceTexture = textures[i];
						if(mmMeshDisplace.useMipmap)
						{
							if(textures[i].mipmapCount == 1)
							{
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Displace_Texture_Has_No_Mipmaps);
								buildInfoFull.Add("("+renderer.name+") materials["+i+"] texture parameter ("+mmMeshDisplace.textureName+") has no mipmaps. Vertex displace will be baked without mipmaps.");
							}
							else
							{
								// Same level choice as for the colour textures, driven by the
								// displace bias. Example: 4 levels with bias 0.5 give Lerp(1, 3,
								// 0.5) = 2.
								int mipMapIndex = (int)Mathf.Lerp(1, textures[i].mipmapCount-1, mmMeshDisplace.mipmapBias);
                                textures[i] = GetTextureByMipmap(textures[i], mipMapIndex);
							}
						}




						//Blur stuff
						if(mmMeshDisplace.useBlur)
						{
							if(SystemInfo.supportsRenderTextures == false)
							{
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Target_Device_Has_No_Support_Of_RenderTextures);
								buildInfoFull.Add("Target device does not support RenderTextures. Blur will be disabled");

								mmMeshDisplace.useBlur = false;
							}
							else if(Shader.Find("Hidden/ZennoLors/Mesh Materializer/Blur") == null)
							{
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Missing_Blur_Shader);
								buildInfoFull.Add("Shader 'Hidden/ZennoLors/Mesh Materializer/Blur' is missing. Blur will be disabled");

								mmMeshDisplace.useBlur = false;
							}
						}

						if(mmMeshDisplace.useBlur)
						{
							if(SystemInfo.supportsRenderTextures == false)
							{
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Target_Device_Has_No_Support_Of_RenderTextures);
								buildInfoFull.Add("Target device does not support RenderTextures. Blur will be disabled");

								mmMeshDisplace.useBlur = false;
							}
							else if(Shader.Find("Hidden/ZennoLors/Mesh Materializer/Blur") == null)
							{
								buildInfo.Add(MMGenerator.CONVERTION_INFO.Missing_Blur_Shader);
								buildInfoFull.Add("Shader 'Hidden/ZennoLors/Mesh Materializer/Blur' is missing. Blur will be disabled");

								mmMeshDisplace.useBlur = false;
							}
						}


						if(mmMeshDisplace.useBlur)
						{
                            Texture2D blurResult = null;
                            BlurTexture(textures[i], mmMeshDisplace.blurAmount, mmMeshDisplace.blurDownSample, ref blurResult);



							// A private copy is made when the slot still refers to the material's
							// texture, so the material asset itself is not changed.
							if(textures[i] == sourceTexture)
							{
								textures[i] = new Texture2D(blurResult.width, blurResult.height);
							}
							else
							{
								textures[i].Resize(blurResult.width, blurResult.height);
							}
							
							textures[i].SetPixels(blurResult.GetPixels());
							textures[i].Apply();
								
							textures[i].wrapMode = TextureWrapMode.Clamp;


							Object.DestroyImmediate(blurResult);
						}
					}

					//convert to array
					displaceTextures = textures.ToArray();
					displaceTextures_Scale = scale.ToArray();
					displaceTextures_Offset = offset.ToArray();
				}




				



				// Ok is added only when no code was recorded. A conversion with message-only
				// warnings, such as a material count mismatch, therefore returns the codes [Ok]
				// together with those messages.
				if(buildInfo.Count == 0) buildInfo.Add(CONVERTION_INFO.Ok);
				if(buildInfoFull.Count == 0) buildInfoFull.Add("("+renderer.name+") successful conversation");

				return CONVERTION_INFO.Ok;
			}




			//check for errors - terrain null, splatmap not readable, lightmap not readable...
			private static CONVERTION_INFO CheckForTerrainErrors()
			{
				// The terrain counterpart of CheckForMeshErrors. Both lists are rebuilt, problems
				// that make conversion impossible return at once with their code, and every other
				// problem switches its option off and is recorded before the method returns Ok.
				buildInfo = new List<CONVERTION_INFO>();
				buildInfoFull = new List<string>();



				//TerrainToMesh check
				if(mmTerrainToMesh == null)
				{
					buildInfo.Add(CONVERTION_INFO.TerrainToMesh_Is_Not_Active);
					buildInfoFull.Add("TerrainToMesh data is null. Terrain will not be converted.");
					return CONVERTION_INFO.TerrainToMesh_Is_Not_Active;
				}


				//Terrain check
				if(terrain == null)
				{
					buildInfo.Add(CONVERTION_INFO.Terrain_Is_Not_Valid);
					buildInfoFull.Add("Terrain is null.");
					return CONVERTION_INFO.Terrain_Is_Not_Valid;
				}

				// A Terrain component without TerrainData has no heights or textures to read, so
				// conversion stops here with its code.
				if(terrain.terrainData == null)
				{
					buildInfo.Add(CONVERTION_INFO.Terrain_Is_Not_Valid);
					buildInfoFull.Add("("+terrain.name+") has no terrain data.");
					return CONVERTION_INFO.Terrain_Is_Not_Valid;
				}






			//TERRAIN TEXTURE CHECK
				if(mmTerrainTexture.isEnabled)
				{
					// Splat prototypes are the terrain's texture layers. They are read once here,
					// and their order is kept for splatmaps.
					SplatPrototype[] prototypes = terrain.terrainData.splatPrototypes;

					if(prototypes == null || prototypes.Length == 0)
					{
						buildInfo.Add(CONVERTION_INFO.Terrain_Has_No_Textures);
						buildInfoFull.Add("("+terrain.name+") has no textures. Terrain texture will not be baked.");

						mmTerrainTexture.isEnabled = false;
					}
					else
					{
						// Every prototype is checked, so each bad one is reported. One bad
						// texture is enough to turn the terrain texture off, because the
						// alphamap layers blend all of them.
						for(int i = 0; i < prototypes.Length; i++)
						{
							Texture2D texture = prototypes[i] == null ? null : prototypes[i].texture;

							if(texture == null)
							{
								buildInfo.Add(CONVERTION_INFO.Terrain_Splatmap_Is_Null);
								buildInfoFull.Add("("+terrain.name+") splatPrototypes["+i+"] texture is null. Terrain texture will not be baked.");

								mmTerrainTexture.isEnabled = false;
							}
							else if(IsTextureReadable(texture) == false)
							{
								buildInfo.Add(CONVERTION_INFO.Terrain_Splatmap_Is_Not_Readable);
								buildInfoFull.Add("("+terrain.name+") splatPrototypes["+i+"] texture ("+texture.name+") is not readable. Terrain texture will not be baked.\nThe texture must have the Read/Write Enabled flag set in the import settings.");

								mmTerrainTexture.isEnabled = false;
							}
							else
							{
								// As for mesh textures, one pixel is read to catch a texture that
								// passes IsTextureReadable and still throws.
								try {	texture.GetPixel(0,0);}
								catch
								{
									buildInfo.Add(CONVERTION_INFO.Terrain_Splatmap_Is_Not_Readable);
									buildInfoFull.Add("("+terrain.name+") splatPrototypes["+i+"] texture ("+texture.name+") is not readable. Terrain texture will not be baked.");

									mmTerrainTexture.isEnabled = false;
								}
							}
						}


						// One entry per prototype, in alphamap layer order.
						if(mmTerrainTexture.isEnabled)
						{
							splatmaps = new Texture2D[prototypes.Length];
							splatmapSize = new Vector2[prototypes.Length];
							splatmapOffset = new Vector2[prototypes.Length];

							for(int i = 0; i < prototypes.Length; i++)
							{
								splatmaps[i] = prototypes[i].texture;
								splatmapSize[i] = prototypes[i].tileSize;
								splatmapOffset[i] = prototypes[i].tileOffset;
							}
						}
					}
				}






			//LIGHTMAPPED COLOR CHECK
				if(mmLightmap.isEnabled)
				{
					// The whole terrain shares one lightmap. Only the texture is stored here, with
					// no scale and offset, mipmap or blur step, unlike the mesh path.
					LightmapData[] lightmaps = LightmapSettings.lightmaps;

					// A terrain that is not lightmapped has index -1, which is outside the array.
					if(lightmaps == null || terrain.lightmapIndex < 0 || terrain.lightmapIndex >= lightmaps.Length)
					{
						buildInfo.Add(CONVERTION_INFO.Terrain_Invalid_Lightmap_Index);
						buildInfoFull.Add("("+terrain.name+") is not lightmapped. Lightmap will not be baked.");

						mmLightmap.isEnabled = false;
					}
					else
					{
						// A null entry in the lightmap array is treated like a missing texture.
						Texture2D lightmap = lightmaps[terrain.lightmapIndex] == null ? null : lightmaps[terrain.lightmapIndex].lightmapLight;

						if(lightmap == null)
						{
							buildInfo.Add(CONVERTION_INFO.Terrain_Lightmap_Is_Not_Readable);
							buildInfoFull.Add("("+terrain.name+") lightmap texture is null. Lightmap will not be baked.");

							mmLightmap.isEnabled = false;
						}
						else if(IsTextureReadable(lightmap) == false)
						{
							buildInfo.Add(CONVERTION_INFO.Terrain_Lightmap_Is_Not_Readable);
							buildInfoFull.Add("("+terrain.name+") lightmap texture is not readable. Lightmap will not be baked.\nThe texture must have the Read/Write Enabled flag set in the import settings.");

							mmLightmap.isEnabled = false;
						}
						else
						{
							try	{	lightmap.GetPixel(0, 0);	}
							catch
							{
								buildInfo.Add(CONVERTION_INFO.Terrain_Lightmap_Is_Not_Readable);
								buildInfoFull.Add("("+terrain.name+") lightmap texture is not readable. Lightmap will not be baked.");

								mmLightmap.isEnabled = false;
							}
						}


						//assign texture
						if(mmLightmap.isEnabled)
						{
							lightMapTexture = lightmap;
						}
					}
				}






			//INDIRECT LIGHTING CHECK
				if(mmIndirectLighting.isEnabled && mmIndirectLighting.solver == MMData_IndirectLighting.SOLVER.CubeMap)
				{
					// As for meshes, a cube map that cannot be read downgrades the solver to
					// SolidColor instead of disabling indirect lighting.
					if(mmIndirectLighting.cubeMap == null)
					{
						buildInfo.Add(CONVERTION_INFO.Invalid_Cubemap);
						buildInfoFull.Add("IBL cube map is null. IBL will not be baked.");

						mmIndirectLighting.solver = MMData_IndirectLighting.SOLVER.SolidColor;
					}
					else if(IsTextureReadable(mmIndirectLighting.cubeMap) == false)
					{
						buildInfo.Add(CONVERTION_INFO.Cubemap_Is_Not_Readable);
						buildInfoFull.Add("IBL cube map ("+mmIndirectLighting.cubeMap.name+") texture is not readable. IBL will not be baked.\nThe texture must have the Read/Write Enabled flag set in the import settings.");

						mmIndirectLighting.solver = MMData_IndirectLighting.SOLVER.SolidColor;
					}
					else
					{
						//readable check
						try	{	mmIndirectLighting.cubeMap.GetPixels(CubemapFace.NegativeX);	}
						catch
						{
							buildInfo.Add(CONVERTION_INFO.Cubemap_Is_Not_Readable);
							buildInfoFull.Add("IBL cube map ("+mmIndirectLighting.cubeMap.name+") texture is not readable. IBL will not be baked.");

							mmIndirectLighting.solver = MMData_IndirectLighting.SOLVER.SolidColor;
						}
					}
				}






			//AMBIENT OCCLUSION CHECK
				if(mmAmbientOcclusion.isEnabled)
				{
					// Starts from the user's option, and each check below can only clear it. A
					// terrain chunk always has uv, so there is no uv check.
					aoDirtTextureCanBeBaked = mmAmbientOcclusion.useDirtTexture;

					//texture check
					if(aoDirtTextureCanBeBaked && mmAmbientOcclusion.dirtTexture == null)
					{
						buildInfo.Add(CONVERTION_INFO.Dirt_Texture_Is_Null);
						buildInfoFull.Add("AO DirtTexture is null. AO DirtTexture will not be baked.");

						aoDirtTextureCanBeBaked = false;
					}
					else if(aoDirtTextureCanBeBaked && IsTextureReadable(mmAmbientOcclusion.dirtTexture) == false)
					{
						buildInfo.Add(CONVERTION_INFO.Dirt_Texture_Is_Not_Readable);
						buildInfoFull.Add("AO DirtTexture ("+mmAmbientOcclusion.dirtTexture.name+") is not readable. DirtTexture will not be baked.\nThe texture must have the Read/Write Enabled flag set in the import settings.");

						aoDirtTextureCanBeBaked = false;
					}


					// The occlusion of the whole terrain is computed once here. The chunks then
					// read it by uv in GenerateTerrainFinalChunks.
					terrainAmbientOcclusionTexture = GenerateTerrainAmbientOcclusionTexture();
				}






				if(buildInfo.Count == 0) buildInfo.Add(CONVERTION_INFO.Ok);
				if(buildInfoFull.Count == 0) buildInfoFull.Add("("+terrain.name+") successful conversation");

				return CONVERTION_INFO.Ok;
			}



			//ambient occlusion texture - one texel per output vertex of the whole terrain
			private static Texture2D GenerateTerrainAmbientOcclusionTexture()
			{
				// Builds a temporary grid over the whole terrain, runs the chosen occlusion solver
				// on it, and stores the result as a texture whose texels line up with the chunk
				// vertices.
				TerrainData terrainData = terrain.terrainData;

				// Segments per chunk edge, at least 1, as GenerateTerrainChunkGrid counts them.
				// Neighbouring chunks share their edge vertices, so the whole terrain has
				// chunkCount * segments + 1 vertices each way. Example: 2 chunks of 9 vertices
				// give 17.
				int segmentsHorizontal = Mathf.Max(1, mmTerrainToMesh.vertexCountHorizontal - 1);
				int segmentsVertical = Mathf.Max(1, mmTerrainToMesh.vertexCountVertical - 1);

				// Example: 1 chunk with a vertex count of 1 gives Max(1, 0) = 1 segment, so the
				// grid still has 2 vertices on that axis.
				int width = mmTerrainToMesh.chunkCountHorizontal * segmentsHorizontal + 1;
				int height = mmTerrainToMesh.chunkCountVertical * segmentsVertical + 1;



				//grid mesh
				// Texel (i, j) stands for the terrain point at ((i + 0.5) / width, (j + 0.5) /
				// height) of its size, which is where GetPixelBilinear and GetPixel find it.
				// Vertex j * width + i is that point, so the AO values come out in GetPixels
				// order.
				Vector3[] vertices = new Vector3[width * height];
				for(int j = 0; j < height; j++)
				{
					for(int i = 0; i < width; i++)
					{
						// The height is sampled the way GenerateTerrainChunkGrid samples it, so
						// the grid lies on the same surface as the chunks.
						Vector3 vertex = new Vector3((i + 0.5f) / width * terrainData.size.x, 0, (j + 0.5f) / height * terrainData.size.z);
						// SampleHeight takes a world position, so the terrain position is added.
						// It returns a height relative to the terrain, which keeps the grid in the
						// terrain's local space to match terrain.transform below.
						vertex.y = terrain.SampleHeight(terrain.transform.position + vertex);

						vertices[j * width + i] = vertex;
					}
				}


				// Same winding as the chunk grid, so the faces point up.
				int[] triangles = new int[(width - 1) * (height - 1) * 6];
				// Starts at -1 because each write uses the pre-increment, so the first index lands
				// in slot 0. Example: a 17 × 17 grid has 16 × 16 quads and therefore 1536 indices.
				int index = -1;
				for(int j = 0; j < height - 1; j++)
				{
					int offset = j * width;
					int offset2 = offset + width;

					for(int i = 0; i < width - 1; i++)
					{
						// Two triangles per quad, built from row j and row j + 1. Example: with a
						// width of 3 the first quad gives (0, 3, 4) and (1, 0, 4).
						triangles[++index] = offset + i;
						triangles[++index] = offset2 + i;
						triangles[++index] = offset2 + i + 1;

						triangles[++index] = offset + i + 1;
						triangles[++index] = offset + i;
						triangles[++index] = offset2 + i + 1;
					}
				}

				Mesh aoMesh = new Mesh();
				aoMesh.vertices = vertices;
				aoMesh.triangles = triangles;
				aoMesh.RecalculateBounds();
				// Normals are computed from the grid itself, so the solvers have a normal for
				// every vertex.
				aoMesh.RecalculateNormals();



				//solver
				float[] aoValues = null;
				// The solver returns one value per grid vertex, in vertex order, which is also
				// texel order.
				if(mmAmbientOcclusion.solver == MMData_AmbientOcclusion.SOLVER.OcclusionRender)
				{
					aoValues = GenerateMeshAO_OcclusionRender(aoMesh, terrain.transform, mmAmbientOcclusion);
				}
				else
				{
					aoValues = GenerateMeshAO_RayCast(aoMesh, terrain.transform, mmAmbientOcclusion);
				}



				//intensify
				// The same step as in GenerateMeshAmbientOcclusion. Power, dirt and colours are
				// applied per chunk vertex in GenerateTerrainFinalChunks.
				Color[] colors = new Color[width * height];
				for(int i = 0; i < colors.Length; i++)
				{
					float ao = 0;

					// The two solvers return different scales. The render result is an amount of
					// light, so with 0.8 and intensity 2 the value is 1 − Clamp01(0.2 × 2) = 0.6.
					// The raycast result is a hit count, so 16 hits of 64 rays with intensity 1
					// give 1 − 16 / 64 = 0.75. The render formula is used only when render
					// textures are supported.
					if(mmAmbientOcclusion.solver == MMData_AmbientOcclusion.SOLVER.OcclusionRender && SystemInfo.supportsRenderTextures)
					{
						ao = 1f - Mathf.Clamp01((1f - aoValues[i]) * mmAmbientOcclusion.intensity);
					}
					else
					{
						ao = Mathf.Clamp01(1f - ((aoValues[i] * mmAmbientOcclusion.intensity) / mmAmbientOcclusion.rayCount));
					}

					colors[i] = new Color(ao, ao, ao, 1);
				}


				// RGBA32 without mipmaps keeps one exact value per texel. Clamp keeps bilinear
				// reads at the terrain border from blending with the opposite edge.
				Texture2D aoTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);
				aoTexture.wrapMode = TextureWrapMode.Clamp;
				aoTexture.SetPixels(colors);
				aoTexture.Apply();


				// Only the grid mesh is temporary. The texture is returned and kept in
				// terrainAmbientOcclusionTexture for the chunk generators.
				Object.DestroyImmediate(aoMesh);

				return aoTexture;
			}
	}
}
