/*
 * Turns a Unity terrain into a grid of chunk meshes in two passes, both working on static state
 * shared by the partial class: the terrain, the option blocks, the splatmap and lightmap textures
 * and the progress callback. The first pass samples terrain heights into one mesh per chunk. Each
 * chunk is padded with an extra ring of vertices one segment outside its edges, so normals at the
 * edges include the neighbouring ground. The second pass takes one padded mesh and bakes terrain
 * texture, lightmap, indirect lighting and ambient occlusion into vertex colours, optionally
 * switching to a flat-shaded copy. It then cuts the ring away, renumbering the triangles and
 * trimming every kept vertex attribute in step. Its index arithmetic assumes the exact vertex and
 * triangle layout the first pass produces.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace ZennoLors.MeshMaterializer
{
	public static partial class MMGenerator
	{
	#region Generate Terrain Mesh
		
		/// <summary>
		/// Replaces terrainMeshes with a new array holding one padded mesh per chunk. The outer
		/// loop walks horizontal chunks, so chunk (hC, vC) is stored at index hC *
		/// chunkCountVertical + vC.
		/// </summary>
		static void GenerateTerrainChunkGrid( ref Mesh[] terrainMeshes )
		{
			terrainMeshes = new Mesh[mmTerrainToMesh.chunkCountHorizontal * mmTerrainToMesh.chunkCountVertical];
			
			TerrainData terrainData = terrain.terrainData;
			
			// A chunk has vertexCount - 1 segments per axis. Counts below 2 are clamped to one
			// segment so the chunk still has a quad.
			int segmentsVertical = mmTerrainToMesh.vertexCountVertical - 1;
			int segmentsHorizontal = mmTerrainToMesh.vertexCountHorizontal - 1;
			
			if( segmentsVertical < 1 )
			{
				segmentsVertical = 1;
			}
			
			if( segmentsHorizontal < 1 )
			{
				segmentsHorizontal = 1;
			}
			
			// Incremented only when a mesh is stored, so at the progress report it still counts
			// finished chunks: the first report says 0 of N with progress 0.
			int tmCounter = -1;
			for( int hC = 0; hC < mmTerrainToMesh.chunkCountHorizontal; hC++ )
			for( int vC = 0; vC < mmTerrainToMesh.chunkCountVertical; vC++ )
			{
				// The terrain size is divided evenly among the chunks. For example, a 100-unit
				// wide terrain in 2 horizontal chunks gives chunkH_Width 50, and chunk hC = 1
				// starts at x = 50.
				float chunkH_Width = terrain.terrainData.size.x / mmTerrainToMesh.chunkCountHorizontal;
				float chunkH_StartOffset = hC * chunkH_Width;
				
				float chunkV_Length = terrain.terrainData.size.z / mmTerrainToMesh.chunkCountVertical;
				float chunkV_StartOffset = vC * chunkV_Length;
				
				if( callback != null )
				{
					callback( "Generating chunk [" + (tmCounter + 1) + " of " + terrainMeshes.Length + "]  ", (tmCounter + 1.0f) / (mmTerrainToMesh.chunkCountHorizontal * mmTerrainToMesh.chunkCountVertical ) );
				}
				
				float segmentWidth = chunkH_Width / segmentsHorizontal;
				float segmentLength = chunkV_Length / segmentsVertical;
					
				// Two vertices per axis are added for the padding ring, one before the chunk's
				// first row or column and one after its last. With vertexCountHorizontal 5 this
				// gives 4 segments and vertexU 7.
				int vertexV = segmentsVertical + 1 + 2;
				int vertexU = segmentsHorizontal + 1 + 2;
				
				List<Vector3> vertexList = new List<Vector3>( vertexU * vertexV );
				// The capacity is exact: segments + 2 quads per axis, each made of two triangles
				// of three indices.
				List<int> triangleList = new List<int>( (segmentsVertical + 2) * (segmentsHorizontal + 2) * 2 * 3 );
				
				Vector2[] uvs = new Vector2[vertexU * vertexV];
				
				
				int index = -1;
				
				for( int v = 0; v < vertexV; v++ )
				{
					for( int u = 0; u < vertexU; u++ )
					{
						// Subtracting one segment puts u = 0 one segment before the chunk start.
						// With start 50 and segmentWidth 12.5, u = 0 gives x 37.5 and u = 6 gives
						// x 112.5, one segment past the chunk end at 100.
						Vector3 vertex = new Vector3( chunkH_StartOffset + u * segmentWidth - segmentWidth, 0, chunkV_StartOffset + v * segmentLength - segmentLength );
						
						// Positions are relative to the terrain, so the terrain's world position
						// is added before the height is sampled.
						vertex.y = terrain.SampleHeight( terrain.transform.position + vertex );
						
						vertexList.Add( vertex );
						
						index++;
						// Each UV is the vertex position as a fraction of the whole terrain size.
						// Clamping gives ring vertices beyond the terrain border a UV of 0 or 1.
						// The second pass uses these UVs to sample terrain-wide textures.
						uvs[index] = new Vector2( Mathf.Clamp01( vertex.x / terrainData.size.x ), Mathf.Clamp01( vertex.z / terrainData.size.z ) );
					}
				}
				
				
				// offset is the first index of row v. offset2 gains one row width before each
				// row's quads, so it is the first index of row v + 1.
				int offset = 0;
				int offset2 = 0;
				
				for( int v = 0; v < ( segmentsVertical + 2 ); v++ )
				{
					offset = v * vertexU;
					offset2 += vertexU;
					
					for( int u = 0; u < ( segmentsHorizontal + 2 ); u++ )
					{
						// Each quad becomes the triangles (a, c, d) and (b, a, d), where a and b
						// are corners u and u + 1 of row v, and c and d are the same corners of
						// row v + 1. The renumbering in GenerateTerrainFinalChunks rebuilds this
						// exact winding.
						triangleList.Add( offset + u );
						triangleList.Add( offset2 + u );
						triangleList.Add( offset2 + u + 1 );
						
						triangleList.Add( offset + u + 1 );
						triangleList.Add( offset + u );
						triangleList.Add( offset2 + u + 1 );
					}
				}
				
				
				// Meshes are named after the terrain object plus the chunk's column and row.
				terrainMeshes[++tmCounter] = new Mesh();
				terrainMeshes[tmCounter].name = CorrectName( terrain.gameObject.name ) + string.Format( "_x{0}_y{1}", hC, vC );
				terrainMeshes[tmCounter].vertices = vertexList.ToArray();
				terrainMeshes[tmCounter].triangles = triangleList.ToArray();
				terrainMeshes[tmCounter].uv = uvs;
				// Normals are recalculated while the ring is still in place, so vertices on the
				// chunk edge average in the triangles just beyond it.
				terrainMeshes[tmCounter].RecalculateBounds();
				terrainMeshes[tmCounter].RecalculateNormals();
				
				// Tangents are built unless optimisation is on with tangent saving off. They are
				// derived from the arrays just assigned, so normals and UVs must already be set.
				if( !mmOptimize.isEnabled || ( mmOptimize.isEnabled && mmOptimize.saveTangent ) ) 
				{
					Vector4[] tangents;
					GenerateTangents( terrainMeshes[tmCounter].vertices, terrainMeshes[tmCounter].triangles, terrainMeshes[tmCounter].normals, terrainMeshes[tmCounter].uv, out tangents );
					terrainMeshes[tmCounter].tangents = tangents;
				}
			}
		}
		
		/// <summary>
		/// Bakes vertex colours into one padded chunk mesh and strips its padding ring, possibly
		/// replacing _orgMesh with a flat-shaded copy. _orgMesh must have the
		/// (vertexCountHorizontal + 2) by (vertexCountVertical + 2) grid and the triangle order
		/// that GenerateTerrainChunkGrid produces. _meshIndex only feeds the indirect lighting
		/// progress message.
		/// </summary>
		static void GenerateTerrainFinalChunks
		(
			ref Mesh _orgMesh,
		
			int _meshIndex,
			
			float _chunkH_Width,
			float _chunkH_StartOffset,
			
			float _chunkV_Length,
			float _chunkV_StartOffset
		)
		{
			TerrainData terrainData = terrain.terrainData;

			int vertexV = mmTerrainToMesh.vertexCountVertical + 2;
			int vertexU = mmTerrainToMesh.vertexCountHorizontal + 2;
			
			
			// Each save flag starts true and is cleared only when optimisation is enabled and that
			// attribute is switched off.
			bool saveUV = true;
			
			if( mmOptimize.isEnabled && !mmOptimize.saveUV )
			{
				saveUV = false;
			}
			
			bool saveUV2 = true;
			
			if( mmOptimize.isEnabled && !mmOptimize.saveUV2 )
			{
				saveUV2 = false;
			}

			bool saveNormal = true;
			
			if( mmOptimize.isEnabled && !mmOptimize.saveNormal )
			{
				saveNormal = false;
			}
			
			bool saveTangent = true;
			
			if( mmOptimize.isEnabled && !mmOptimize.saveTangent )
			{
				saveTangent = false;
			}
			
			bool saveVColor = true;
			
			if( mmOptimize.isEnabled && !mmOptimize.saveColor )
			{
				saveVColor = false;
			}
			
			
		#region Vertex Colors
		
			// Every colour layer is first sampled per vertex of the padded mesh. The flat branch
			// then re-expresses each layer per triangle corner.
			if( saveVColor )
			{
				Vector2[] uvs = _orgMesh.uv;
				
				Color[] tc_Color = new Color[vertexU * vertexV];
				// lmColor stays empty when lightmapping is off, and ilColor and aoColor stay null
				// when their layers are off. Each one is read later only under its own flag.
				Color[] lmColor = new Color[mmLightmap.isEnabled ? vertexU * vertexV : 0];
				
				Color[] ilColor = null;
				
				Color[] aoColor = null;
				
				
				if( mmIndirectLighting.isEnabled )
				{
					// The shared callback is cleared while GenerateIndirectLighting runs and
					// restored afterwards, so anything reporting through callback during that call
					// sees null.
					ProgressFunction tempCallback = callback;
					callback = null;
					
					int numberOfChunks = mmTerrainToMesh.chunkCountHorizontal * mmTerrainToMesh.chunkCountVertical;
					if( tempCallback != null ) tempCallback( "Generating Indirect Lighting [chunk " + _meshIndex + " of " + numberOfChunks + "] ", _meshIndex / (float)(numberOfChunks) );
					
					ilColor = GenerateIndirectLighting( _orgMesh.vertices, _orgMesh.normals, terrain.transform, mmIndirectLighting );
					
					callback = tempCallback;
				}
				
				
				if( mmAmbientOcclusion.isEnabled )
				{
					aoColor = new Color[_orgMesh.vertexCount];
					
					for( int i = 0; i < aoColor.Length; i++ )
					{
						float ao = 0;
						
						if( mmAmbientOcclusion.useBlur )
						{
							// With useBlur the AO texture is sampled bilinearly; otherwise the UV
							// is truncated to a whole pixel. Only the red channel is used, raised
							// to power.
							ao = Mathf.Pow( terrainAmbientOcclusionTexture.GetPixelBilinear( uvs[i].x, uvs[i].y ).r, mmAmbientOcclusion.power );
						}
						else
						{
							ao = Mathf.Pow( terrainAmbientOcclusionTexture.GetPixel( (int)(uvs[i].x * terrainAmbientOcclusionTexture.width), (int)(uvs[i].y * terrainAmbientOcclusionTexture.height) ).r, mmAmbientOcclusion.power );
						}

						
						// The dirt colour is white whenever the dirt texture cannot be baked, so
						// it leaves the tint unchanged.
						Color cDirt = aoDirtTextureCanBeBaked ? mmAmbientOcclusion.dirtTexture.GetPixelBilinear( uvs[i].x * mmAmbientOcclusion.dirtTextureUVScale, uvs[i].y * mmAmbientOcclusion.dirtTextureUVScale ) : Color.white;
						
						if( aoDirtTextureCanBeBaked && mmAmbientOcclusion.dirtTextureMaskWithAlpha )
						{
							// Masking scales the occlusion amount (1 - ao) by the dirt alpha. For
							// example, ao 0.4 with alpha 0.5 becomes 1 - 0.6 * 0.5 = 0.7.
							ao = 1.0f - ((1.0f - ao) * cDirt.a);
						}
						
						
						// RGB mode blends from the tinted shadow, darkened by 1 - ao, towards
						// white by ao, and forces alpha to 1. Any other channel leaves RGB white
						// and stores the occlusion in alpha: the grayscale of the tinted blend
						// when dirt is baked, or ao itself.
						if( mmAmbientOcclusion.saveChannel == MMData_AmbientOcclusion.SAVE_CHANNEL.RGB )
						{
							if( aoDirtTextureCanBeBaked )
							{
								aoColor[i] = Color.Lerp( mmAmbientOcclusion.shadowColor * cDirt * (1.0f - ao),  Color.white, ao);
							}
							else
							{
								aoColor[i] = Color.Lerp( mmAmbientOcclusion.shadowColor * cDirt * (1.0f - ao),  Color.white, ao);
							}
							aoColor[i].a = 1;
						}
						else
						{
							if( aoDirtTextureCanBeBaked )
							{
								aoColor[i] = new Color( 1,1 ,1, Color.Lerp( cDirt * mmAmbientOcclusion.shadowColor, Color.white , ao).grayscale );
							}
							else
							{
								aoColor[i] = new Color( 1,1 ,1 , ao );
							}
						}
					}
				}


				
				int index = -1;
				
				if( mmTerrainTexture.isEnabled )
				{
					// index walks the vertex grid row by row, so uvs must hold exactly vertexU *
					// vertexV entries in that order.
					index = -1;
					
					for( int v = 0; v < vertexV; v++ )
					{
						for( int u = 0; u < vertexU; u++ )
						{
							// Scaling by 0.999 pulls a UV of 1 just inside the edge. The UV is
							// then mapped to an alphamap pixel, rounded and clamped to the map.
							Vector2 uv = (uvs[++index]) * 0.999f;
							
							int pixelU = Mathf.Clamp( Mathf.RoundToInt( uv.x * terrainData.alphamapWidth ), 0, terrainData.alphamapWidth - 1);
							int pixelV = Mathf.Clamp( Mathf.RoundToInt( uv.y * terrainData.alphamapHeight ), 0, terrainData.alphamapHeight - 1);
							
							// A 1 by 1 read returns one weight per terrain layer at [0, 0, layer].
							// splatmaps must therefore not have more entries than the terrain has
							// layers.
							float[,,] alphas = terrainData.GetAlphamaps( pixelU, pixelV, 1, 1 );
							
							Color c4 = Color.clear;
						
							for( int a = 0; a < splatmaps.Length; a++ )
							{
								float alpha = alphas[0,0,a];
								
								Vector2 mapUV = new Vector2( uv.x, uv.y );
								
								// The terrain UV is converted into repeats of the layer's tile
								// size and shifted by its offset. For example, on a 1000-unit
								// terrain with a 10-unit tile, u 0.5 becomes 50 repeats.
								mapUV.x = mapUV.x * terrainData.size.x / splatmapSize[a].x;
								mapUV.y = mapUV.y * terrainData.size.z / splatmapSize[a].y;
								
								mapUV.x += splatmapOffset[a].x / splatmapSize[a].x;
								mapUV.y += splatmapOffset[a].y / splatmapSize[a].y;
								
								c4 += splatmaps[a].GetPixelBilinear(mapUV.x, mapUV.y) * alpha;
							}
							
							// The alpha mode inverts alpha or forces it to 1 or 0. Any other mode
							// keeps the weighted sum of the texture alphas.
							if( mmTerrainTexture.alpha == MMData_TerrainTexture.ALPHA.TextureAlphaInvert )
							{
								c4.a = 1.0f - c4.a;
							}
							else if( mmTerrainTexture.alpha == MMData_TerrainTexture.ALPHA.One )
							{
								c4.a = 1.0f;
							}
							else if( mmTerrainTexture.alpha == MMData_TerrainTexture.ALPHA.Zero )
							{
								c4.a = 0.0f;
							}
							
							tc_Color[index] = c4;
						}
					}
				}
				
				
			#region Lightmaping
			
				if( mmLightmap.isEnabled )
				{
					for( int i = 0; i < _orgMesh.vertexCount; i++ )
					{
						// Each vertex's lightmap colour is sampled bilinearly at its terrain UV
						// and decoded.
						Color lightmapTex = lightMapTexture.GetPixelBilinear( uvs[i].x, uvs[i].y );
						lmColor[i] = DecodeLightmap( lightmapTex );
					}
				}
				
			#endregion
			
			
			#region Unity Color
			
				// For a flat surface each layer becomes an array with one colour per triangle
				// corner, three entries per triangle in triangle order. The final colour loop
				// reads these arrays by vertex index of the flat copy made at the end of this
				// block.
				if( mmSurfaceInfo.surfaceType == MMData_SurfaceInfo.SURFACE_TYPE.Flat )
				{
					int[] tris = _orgMesh.triangles;
					
					if( mmTerrainTexture.isEnabled )
					{
						Color[] c4_orgFlat = null;
						
						// Only FlatHard and FlatSmoother need a sample at each triangle's
						// centroid, so only those modes build c4_orgFlat, holding one colour per
						// triangle.
						if( mmTerrainTexture.samplingType == MMData_TerrainTexture.SAMPLING_TYPE.FlatHard || mmTerrainTexture.samplingType == MMData_TerrainTexture.SAMPLING_TYPE.FlatSmoother )
						{
							c4_orgFlat = new Color[_orgMesh.triangles.Length/3];	
							
							index = -1;
							
							for( int i = 0; i < tris.Length; i += 3 )
							{
								int t1 = tris[i];
								int t2 = tris[i + 1];
								int t3 = tris[i + 2];
								
								// The centroid UV is the mean of the three corner UVs, each first
								// scaled by 0.999 as in the per-vertex pass.
								Vector2 uv = (uvs[t1] * 0.999f + uvs[t2] * 0.999f  + uvs[t3] * 0.999f);
								uv /= 3.0f;
								
								
								int pixelU = Mathf.Clamp( Mathf.RoundToInt( uv.x * terrainData.alphamapWidth ), 0, terrainData.alphamapWidth - 1);
								int pixelV = Mathf.Clamp( Mathf.RoundToInt( uv.y * terrainData.alphamapHeight ), 0, terrainData.alphamapHeight - 1);
								
								float[,,] alphas = terrainData.GetAlphamaps( pixelU, pixelV, 1, 1 );
								
								Color c4 = Color.clear;
							
								for( int a = 0; a < splatmaps.Length; a++ )
								{
									float alpha = alphas[0,0,a];
									
									Vector2 mapUV = new Vector2( uv.x, uv.y );
									
									mapUV.x = mapUV.x * terrainData.size.x / splatmapSize[a].x;
									mapUV.y = mapUV.y * terrainData.size.z / splatmapSize[a].y;
									
									mapUV.x += splatmapOffset[a].x / splatmapSize[a].x;
									mapUV.y += splatmapOffset[a].y / splatmapSize[a].y;
									
									c4 += splatmaps[a].GetPixelBilinear(mapUV.x, mapUV.y) * alpha;
								}
								
								if( mmTerrainTexture.alpha == MMData_TerrainTexture.ALPHA.TextureAlphaInvert )
								{
									c4.a = 1.0f - c4.a;
								}
								else if( mmTerrainTexture.alpha == MMData_TerrainTexture.ALPHA.One )
								{
									c4.a = 1.0f;
								}
								else if( mmTerrainTexture.alpha == MMData_TerrainTexture.ALPHA.Zero )
								{
									c4.a = 0.0f;
								}
								
								c4_orgFlat[++index] = c4;
							}
						}
						
						Color[] c4_new = new Color[_orgMesh.triangles.Length];
						
						index = -1;
						for( int i = 0; i < tris.Length; i += 3 )
						{
							int t1 = tris[i];
							int t2 = tris[i + 1];
							int t3 = tris[i + 2];
							
							Color c1 = Color.white;
							Color c2 = Color.white;
							Color c3 = Color.white;
							
							
							// Smooth keeps each corner's own colour. FlatHard uses the centroid
							// sample, and FlatSmooth uses the mean of the three corner colours.
							// FlatSmoother takes the mean of those three colours and the centroid
							// sample, dividing by four.
							switch( mmTerrainTexture.samplingType )
							{
								case MMData_TerrainTexture.SAMPLING_TYPE.Smooth:
									
									c1 = tc_Color[t1];
									c2 = tc_Color[t2];
									c3 = tc_Color[t3];
								break;
								
								case MMData_TerrainTexture.SAMPLING_TYPE.FlatHard:
									
									Color c4Hard = (c4_orgFlat[i/3]);
									c3 = c4Hard;
									c2 = c4Hard;
									c1 = c4Hard;
								break;
								
								case MMData_TerrainTexture.SAMPLING_TYPE.FlatSmooth:
									
									Color c4Smooth = (tc_Color[t1] + tc_Color[t2] + tc_Color[t3]) / 3.0f;
									
									c3 = c4Smooth;
									c2 = c4Smooth;
									c1 = c4Smooth;
								break;
								
								case MMData_TerrainTexture.SAMPLING_TYPE.FlatSmoother:
									
									Color c4Smoother = (tc_Color[t1] + tc_Color[t2] + tc_Color[t3] + c4_orgFlat[i/3]) / 4.0f;
									
									c3 = c4Smoother;
									c2 = c4Smoother;
									c1 = c4Smoother;
								break;
							}
							
							c4_new[++index] = c1;
							c4_new[++index] = c2;
							c4_new[++index] = c3;
						}
						
						// From here on, tc_Color has triangles.Length entries and is indexed by
						// corner instead of grid vertex.
						tc_Color = c4_new;
					}
					
					
					
				#region Lightmaping
				
					if( mmLightmap.isEnabled )
					{
						Color[] lmColorHardFlat = null;
						
						// For the centroid modes the lightmap is sampled once per triangle at the
						// mean of its corner UVs, then decoded.
						if( mmLightmap.samplingType == MMData_Lightmap.SAMPLING_TYPE.FlatHard || mmLightmap.samplingType == MMData_Lightmap.SAMPLING_TYPE.FlatSmoother )
						{
							lmColorHardFlat = new Color[_orgMesh.triangles.Length/3];	
							
							index = -1;
							
							for( int i = 0; i < tris.Length; i += 3 )
							{
								int t1 = tris[i];
								int t2 = tris[i + 1];
								int t3 = tris[i + 2];
								
								Color c = lightMapTexture.GetPixelBilinear( (uvs[t1].x + uvs[t2].x + uvs[t3].x) / 3, (uvs[t1].y + uvs[t2].y + uvs[t3].y) / 3);
								lmColorHardFlat[++index] = DecodeLightmap( c );
							}
						}
						
						
						Color[] lmColorFlat = new Color[_orgMesh.triangles.Length];
						
						index = -1;
						for( int i = 0; i < tris.Length; i += 3 )
						{
							int t1 = tris[i];
							int t2 = tris[i + 1];
							int t3 = tris[i + 2];
							
							Color c1 = Color.white;
							Color c2 = Color.white;
							Color c3 = Color.white;
							
							
							// These are the same four modes as for the terrain texture, applied
							// here to the decoded lightmap colours.
							switch( mmLightmap.samplingType )
							{
								case MMData_Lightmap.SAMPLING_TYPE.Smooth:
									
									c1 = lmColor[t1];
									c2 = lmColor[t2];
									c3 = lmColor[t3];
								break;
								
								case MMData_Lightmap.SAMPLING_TYPE.FlatHard:
									
									Color c4Hard = (lmColorHardFlat[i/3]);
									c3 = c4Hard;
									c2 = c4Hard;
									c1 = c4Hard;
								break;
								
								case MMData_Lightmap.SAMPLING_TYPE.FlatSmooth:
									
									Color c4Smooth = (lmColor[t1] + lmColor[t2] + lmColor[t3]) / 3.0f;
									
									c3 = c4Smooth;
									c2 = c4Smooth;
									c1 = c4Smooth;
								break;
								
								case MMData_Lightmap.SAMPLING_TYPE.FlatSmoother:
									
									Color c4Smoother = (lmColor[t1] + lmColor[t2] + lmColor[t3] + lmColorHardFlat[i/3]) / 4.0f;
									
									c3 = c4Smoother;
									c2 = c4Smoother;
									c1 = c4Smoother;
								break;
							}
							
							lmColorFlat[++index] = c1;
							lmColorFlat[++index] = c2;
							lmColorFlat[++index] = c3;
						}
						
						lmColor = lmColorFlat;
					}
				#endregion
				
				#region Indirect Lighting

					if( mmIndirectLighting.isEnabled )
					{
						Color[] ilColorFlat = new Color[_orgMesh.triangles.Length];
						
						index = -1;
						for( int i = 0; i < tris.Length; i += 3 )
						{
							int t1 = tris[i];
							int t2 = tris[i + 1];
							int t3 = tris[i + 2];
							
							Color c1 = Color.white;
							Color c2 = Color.white;
							Color c3 = Color.white;
							
							
							// Indirect lighting and ambient occlusion offer only two modes: Smooth
							// keeps the per-corner colours, and Flat averages the three corners.
							switch( mmIndirectLighting.samplingType )
							{
								case MMData_IndirectLighting.SAMPLING_TYPE.Smooth:
									
									c1 = ilColor[t1];
									c2 = ilColor[t2];
									c3 = ilColor[t3];
								break;
								
								case MMData_IndirectLighting.SAMPLING_TYPE.Flat:
									
									Color c4Smooth = (ilColor[t1] + ilColor[t2] + ilColor[t3]) / 3.0f;
									
									c3 = c4Smooth;
									c2 = c4Smooth;
									c1 = c4Smooth;
								break;
							}
							
							ilColorFlat[++index] = c1;
							ilColorFlat[++index] = c2;
							ilColorFlat[++index] = c3;
						}
						
						ilColor = ilColorFlat;
					}
				#endregion
				
					
				#region Ambient Occlusion
				
					if( mmAmbientOcclusion.isEnabled )
					{
						Color[] aoColorFlat = new Color[_orgMesh.triangles.Length];
						
						index = -1;
						for( int i = 0; i < tris.Length; i += 3 )
						{
							int t1 = tris[i];
							int t2 = tris[i + 1];
							int t3 = tris[i + 2];
						
							Color c1 = Color.white;
							Color c2 = Color.white;
							Color c3 = Color.white;
							
							
							switch( mmAmbientOcclusion.samplingType )
							{
								case MMData_AmbientOcclusion.SAMPLING_TYPE.Smooth:
									
									c1 = aoColor[t1];
									c2 = aoColor[t2];
									c3 = aoColor[t3];
								break;
								
								case MMData_AmbientOcclusion.SAMPLING_TYPE.Flat:
									
									Color c4Smooth = (aoColor[t1] + aoColor[t2] + aoColor[t3]) / 3.0f;
									
									c3 = c4Smooth;
									c2 = c4Smooth;
									c1 = c4Smooth;
								break;
							}
							
							aoColorFlat[++index] = c1;
							aoColorFlat[++index] = c2;
							aoColorFlat[++index] = c3;
						}
						
						aoColor = aoColorFlat;
					}
				#endregion
				
				
					string orgName = _orgMesh.name;
					// The flat copy replaces the mesh only after all per-corner arrays are built,
					// because those arrays read the padded mesh's shared vertices through tris.
					// The name is carried over through CorrectName.
					_orgMesh = CopyMeshAsFlat( ref _orgMesh );
					_orgMesh.name = CorrectName( orgName );
				}
			#endregion
			
				// cResult is sized from the current mesh, which is the flat copy when the surface
				// is flat.
				Color[] cResult = new Color[_orgMesh.vertexCount];
				
				
				// With no layer enabled, every vertex gets the default colour. Otherwise each
				// disabled layer enters GetShaderColor as white.
				if( !mmTerrainTexture.isEnabled && !mmAmbientOcclusion.isEnabled && !mmIndirectLighting.isEnabled && !mmLightmap.isEnabled )
				{
					for( int i = 0; i < _orgMesh.vertexCount; i++ )
					{
						cResult[i] = mmSurfaceInfo.defaultColor;
					}
				}
				else
				{		
					for( int i = 0; i < _orgMesh.vertexCount; i++ )
					{
						Color tColor = mmTerrainTexture.isEnabled ? tc_Color[i] : Color.white;
						Color aoC = mmAmbientOcclusion.isEnabled ? aoColor[i] : Color.white;
						Color ilC = mmIndirectLighting.isEnabled ? ilColor[i] : Color.white;
						Color lmC = mmLightmap.isEnabled ? lmColor[i] : Color.white;
						
						cResult[i] = GetShaderColor( ref tColor, ref lmC, ref ilC, ref aoC );
					}
				}
				
				// In linear colour space the baked colours are converted with Color.linear before
				// they are stored.
				if( QualitySettings.activeColorSpace == ColorSpace.Linear )
				{
					for( int i = 0; i < cResult.Length; i ++)
					{ 
						cResult[i] = cResult[i].linear;
					}
				}
				
				_orgMesh.colors = cResult;
			}
			else if( mmSurfaceInfo.surfaceType == MMData_SurfaceInfo.SURFACE_TYPE.Flat )
			{
				// Without saved colours the chunk is still made flat, as the trimming below expects.
				string orgName = _orgMesh.name;
				_orgMesh = CopyMeshAsFlat( ref _orgMesh );
				_orgMesh.name = CorrectName( orgName );
			}
			
		#endregion

			
			// The working lists are taken from the final mesh, so in flat mode they hold the flat
			// copy's vertices and triangles.
			List<int> triangles = new List<int>( _orgMesh.triangles );
			List<Vector3> vertices = new List<Vector3>( _orgMesh.vertices );

		#region Remove Border Ring
		
			int[] removeVertices = null;
			int[] removeTriangles = null;
			
			// In smooth mode the ring vertices are listed in ascending grid order: the whole first
			// row, the two ends of each interior row, then the whole last row. For example, with
			// both counts at 3 the grid is 5 by 5, and the list is 0 to 4, 5, 9, 10, 14, 15, 19
			// and 20 to 24. Those 16 entries leave a 3 by 3 grid.
			if( mmSurfaceInfo.surfaceType == MMData_SurfaceInfo.SURFACE_TYPE.Smooth )
			{
				removeVertices = new int[( 2 * mmTerrainToMesh.vertexCountHorizontal + 2 * mmTerrainToMesh.vertexCountVertical ) + 2 * 2];
				int index = 0;
				for( int i = 0; i < mmTerrainToMesh.vertexCountHorizontal + 2; i++ )
				{
					removeVertices[index++] = i;
				}
				
				// offset starts on the last vertex of row 0. Each step moves it to the first and
				// then the last vertex of the next row, so it ends on the last vertex of row
				// vertexCountVertical.
				int offset = mmTerrainToMesh.vertexCountHorizontal + 1;
				
				for( int i = 0; i < mmTerrainToMesh.vertexCountVertical; i++ )
				{
					offset++;
					
					removeVertices[index++] = offset;
					
					offset += mmTerrainToMesh.vertexCountHorizontal + 1;
					
					removeVertices[index++] = offset;
				}
				
				for( int i = 1; i < mmTerrainToMesh.vertexCountHorizontal + 3; i++ )
				{
					removeVertices[index++] = offset + i;
				}
				
				
				// Ring triangles are numbered in quad rows of 2 * (vertexCountHorizontal + 1). The
				// list takes all of the first and last quad rows, plus the first and last quad of
				// each middle row. With both counts at 3 that is 0 to 7, 8, 9, 14, 15, 16, 17, 22,
				// 23 and 24 to 31: 24 of the 32 triangles.
				removeTriangles = new int[4 * (mmTerrainToMesh.vertexCountHorizontal - 1) + 4 * ( mmTerrainToMesh.vertexCountVertical - 1 ) + 2 * 4];
				
				index = 0;
				offset = 0;
				
				for( int i = 0; i < mmTerrainToMesh.vertexCountHorizontal + 1; i++ )
				{
					removeTriangles[index++] = offset++;
					removeTriangles[index++] = offset++;
				}
				
				for( int i = 0; i < mmTerrainToMesh.vertexCountVertical - 1; i++ )
				{
					removeTriangles[index++] = offset++;
					removeTriangles[index++] = offset++;
					// Skips the interior triangles of this row to reach its last quad.
					offset += 2 * ( mmTerrainToMesh.vertexCountHorizontal - 1 );
					removeTriangles[index++] = offset++;
					removeTriangles[index++] = offset++;
				}
				
				for( int i = 0; i < mmTerrainToMesh.vertexCountHorizontal + 1; i++ )
				{
					removeTriangles[index++] = offset++;
					removeTriangles[index++] = offset++;
				}
			}
			else
			{
				// In flat mode the ring vertices are read as the corner entries of the ring
				// triangles in the still untrimmed triangle list, three per ring triangle. For
				// that reason this must run before the triangles are removed.
				removeVertices = new int[(12 * (mmTerrainToMesh.vertexCountHorizontal - 1) + 12 * ( mmTerrainToMesh.vertexCountVertical - 1 ) + 2 * 12)];
				
				// countIndex is the number of triangle-list entries in one quad row: 2 *
				// (vertexCountHorizontal + 1) triangles of 3 entries.
				int countIndex = 6 * (mmTerrainToMesh.vertexCountHorizontal + 1);

				int index = 0;
				for( int i = 0; i < countIndex; i ++ )
				{
					removeVertices[index++] = triangles[i];
				}
				
				
				int offset = countIndex - 1;
				
				for( int i = 0; i < mmTerrainToMesh.vertexCountVertical - 1; i ++ )
				{
					for( int l = 0; l < 6; l++ )
					{
						offset++;
						removeVertices[index++] = triangles[offset];
					}
					
					// After the left quad's six entries, this skips the row's interior entries, so
					// the next six belong to its right quad.
					offset += countIndex - 12;
					
					for( int l = 0; l < 6; l++ )
					{
						offset++;
						removeVertices[index++] = triangles[offset];
					}
				}
				
				for( int i = 1; i < countIndex + 1; i++ )
				{	
					removeVertices[index++] = triangles[offset + i];
				}
				
				removeTriangles = new int[4 * (mmTerrainToMesh.vertexCountHorizontal - 1) + 4 * ( mmTerrainToMesh.vertexCountVertical - 1 ) + 2 * 4];
				
				
				index = 0;
				offset = 0;
				
				for( int i = 0; i < mmTerrainToMesh.vertexCountHorizontal + 1; i++ )
				{
					removeTriangles[index++] = offset++;
					removeTriangles[index++] = offset++;
				}
				
				for( int i = 0; i < mmTerrainToMesh.vertexCountVertical - 1; i++ )
				{
					removeTriangles[index++] = offset++;
					removeTriangles[index++] = offset++;
					offset += 2 * ( mmTerrainToMesh.vertexCountHorizontal - 1 );
					removeTriangles[index++] = offset++;
					removeTriangles[index++] = offset++;
				}
				
				for( int i = 0; i < mmTerrainToMesh.vertexCountHorizontal + 1; i++ )
				{
					removeTriangles[index++] = offset++;
					removeTriangles[index++] = offset++;
				}
			}
			
			
			
			// Ring triangles are removed from the highest index down, three entries each, so
			// triangles still waiting to be removed keep their positions. This relies on
			// removeTriangles being in ascending order, as it is built.
			for( int i = removeTriangles.Length - 1; i >= 0; i-- )
			{
				int t = removeTriangles[i];
				
				triangles.RemoveAt( t * 3 + 2 );
				triangles.RemoveAt( t * 3 + 1 );
				triangles.RemoveAt( t * 3 );
			}
			
			// The kept triangles now come first, one pair per interior quad in row order. They
			// must be renumbered to match the trimmed vertex list.
			if( mmSurfaceInfo.surfaceType == MMData_SurfaceInfo.SURFACE_TYPE.Smooth )
			{
				//quad left
				int vOffsetLeftPart = mmTerrainToMesh.vertexCountHorizontal + 3;
				
				int resolutionHCounter = -1;
				for( int i = 0; i < mmTerrainToMesh.vertexCountVertical - 1; i++ )
				{
					for( int q = 0; q < mmTerrainToMesh.vertexCountHorizontal - 1; q++ )
					{
						//remove overhead vertex
						triangles[++resolutionHCounter] -= vOffsetLeftPart;
						
						// Only the quad's first corner is shifted. The other five entries are
						// rebuilt from it on the trimmed grid, whose width is
						// vertexCountHorizontal, using the chunk grid's winding.
						int firstCorner = triangles[resolutionHCounter];
						
						triangles[++resolutionHCounter] = firstCorner + mmTerrainToMesh.vertexCountHorizontal; 					//1
						triangles[++resolutionHCounter] = firstCorner + mmTerrainToMesh.vertexCountHorizontal + 1; 				//2
						triangles[++resolutionHCounter] = firstCorner + 1; 														//3
						
						//triangle 2
						triangles[++resolutionHCounter] = firstCorner;
						triangles[++resolutionHCounter] = firstCorner  + mmTerrainToMesh.vertexCountHorizontal + 1; 			//2
						
					}
					
					vOffsetLeftPart += 2;
				}
			}
			else
			{
				// In flat mode each kept triangle keeps its corners, which shift down by the
				// number of ring vertices before them. cQuad grows by 12 per row: six for the
				// previous row's right quad and six for this row's left quad. With
				// vertexCountHorizontal 3 it starts at 30.
				int cQuad = (mmTerrainToMesh.vertexCountHorizontal + 1) * 2 * 3 + 6; //number of vertices to remove from left side
				
				int resolutionHCounter = -1;
				
				for( int i = 0; i < mmTerrainToMesh.vertexCountVertical - 1; i++ )
				{
					for( int q = 0; q < mmTerrainToMesh.vertexCountHorizontal - 1; q++ )
					{
						//remove overhead vertex
						triangles[++resolutionHCounter] -= cQuad;
						triangles[++resolutionHCounter] -= cQuad;
						triangles[++resolutionHCounter] -= cQuad;
						
						triangles[++resolutionHCounter] -= cQuad;
						triangles[++resolutionHCounter] -= cQuad;
						triangles[++resolutionHCounter] -= cQuad;
					}
					
					cQuad += 12;
				}
			}
			
			// Vertices are removed from the highest listed index down so the lower indices stay
			// valid. The same list trims each saved per-vertex attribute below.
			for( int i = removeVertices.Length - 1; i >= 0; i-- )
			{
				vertices.RemoveAt( removeVertices[i] );
			}
		
		#endregion

			// One UV list serves both uv and uv2. Attributes that are not saved start empty and
			// skip the trimming.
			List<Vector2> uv1 = new List<Vector2>( ( saveUV || saveUV2 ) ? _orgMesh.uv : new Vector2[0] );
			List<Vector3> normal = new List<Vector3>( saveNormal ? _orgMesh.normals : new Vector3[0] );
			List<Vector4> tangents = new List<Vector4>( saveTangent ? _orgMesh.tangents : new Vector4[0] );
			// The colours come from the mesh, where they were set above only when saveVColor
			// holds.
			List<Color> color = new List<Color>( saveVColor ? _orgMesh.colors : new Color[0] );
			
			
			if( ( saveUV || saveUV2 ) )
			{
				for( int i = removeVertices.Length - 1; i >= 0; i-- )
				{
					uv1.RemoveAt( removeVertices[i] );
				}
			}
			
			if( saveNormal )
			{
				for( int i = removeVertices.Length - 1; i >= 0; i-- )
				{
					normal.RemoveAt( removeVertices[i] );
				}
			}
			
			if( saveTangent )
			{
				for( int i = removeVertices.Length - 1; i >= 0; i-- )
				{
					tangents.RemoveAt( removeVertices[i] );
				}
			}
			
			if( saveVColor )
			{
				for( int i = removeVertices.Length - 1; i >= 0; i-- )
				{
					color.RemoveAt( removeVertices[i] );
				}
			}
			

			
			// The mesh is cleared before its vertices are replaced, and vertices are assigned
			// before triangles, because Unity checks triangle indices against the current vertex
			// count.
			_orgMesh.Clear();
			
			_orgMesh.vertices = vertices.ToArray();
			_orgMesh.triangles = triangles.ToArray();
			
			if( saveUV ) 
			{
				_orgMesh.uv = uv1.ToArray();
			}
			else
			{
				// Unsaved UV sets are written as empty arrays. Unsaved normals, tangents and
				// colours are likewise written empty through their empty lists.
				_orgMesh.uv = new Vector2[0];
			}
				
			if( saveUV2 ) 
			{
				_orgMesh.uv2 = uv1.ToArray();
			}
			else
			{
				_orgMesh.uv2 = new Vector2[0];
			}
			
			_orgMesh.normals = normal.ToArray();
			_orgMesh.tangents = tangents.ToArray();
			_orgMesh.colors = color.ToArray();
		}
		#endregion
	}
}
