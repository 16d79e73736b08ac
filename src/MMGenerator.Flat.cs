/*
 * Builds a flat-shaded copy of a mesh with lighting and surface colour baked into its vertex
 * colours, and never modifies the source mesh. When displacement, indirect lighting or ambient
 * occlusion is enabled, the mesh is first copied with its shared vertices so those stages can
 * compute one value per shared vertex. Each value is then re-listed per triangle corner in the
 * same order CopyMeshAsFlat numbers its new vertices. After flattening, every triangle corner is
 * its own vertex and gets one colour: texture, vertex colour and tint are multiplied together and
 * combined with lightmap, indirect and occlusion factors through GetShaderColor. Optional steps at
 * the end write displacement into the colours, merge the submeshes and strip unneeded channels
 * before Cleanup runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace ZennoLors.MeshMaterializer
{
	public static partial class MMGenerator
	{
		//--------------------------------------------------------------------------------------------------------------
		//GENERATE
		//	Static Mesh --> Static Mesh
		//	Dynamic Mesh/Skinned/Cloth --> Static Mesh
		//--------------------------------------------------------------------------------------------------------------

		//generate FLAT shaded
		static Mesh GenerateFlat(ref Mesh _originalMesh)
		{
			// Stays null unless a displace, indirect-lighting or occlusion stage is enabled; those
			// stages need the mesh with its shared vertices, not the flattened one.
			Mesh mesh = null;

			// After their expansion loops these hold one entry per triangle corner, indexed the
			// same way as the flat mesh's vertices.
			Color[] indirectLight = null;
			Color[] aoColor = null;

			// Filled by GenerateDisplace; vertexDisplaceMAX is later the divisor that maps each
			// displacement into a colour factor.
			float[] vertexDisplace = null;
			float vertexDisplaceMAX = 0f;



			//optimize memory usage and speed
			if (mmMeshDisplace.isEnabled || mmIndirectLighting.isEnabled || mmAmbientOcclusion.isEnabled)
			{
				// The copy keeps the original vertex sharing, so the stages below compute one
				// value per shared vertex before the mesh is split into per-triangle vertices.
				mesh = CopyMeshAsOriginal(ref _originalMesh);

				//rest of the steps check if mesh is usable before mesh type conversion from Original to Flat because conversion cannot be used in some stpes and original mesh will be needed
			}


			//generate VERTEX DISPLACE when PREPROCESS
			if (mmMeshDisplace.isEnabled)
			{
				//generage custom per vertex data
				GenerateDisplace(mesh, ref vertexDisplace, ref vertexDisplaceMAX);

				//update per vertex data to per triangle (it's needed because mesh is already fully generated and has no untagged vertices there where shared before
				if (mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.SaveToColor || mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.DisplaceVertexAndSaveToColor)
				{
					// Walks submeshes and triangles in the same order CopyMeshAsFlat assigns new
					// vertex indices. For example, two triangles in submesh 0 fill entries 0 to 5,
					// so entry i lines up with flat vertex i.
					List<float> updatedDisplaceData = new List<float>();
					for (int subMesh = 0; subMesh < _originalMesh.subMeshCount; subMesh++)
					{
						int[] triangles = _originalMesh.GetTriangles(subMesh);

						for (int tr = 0; tr < triangles.Length; tr += 3)
						{
							updatedDisplaceData.Add(vertexDisplace[triangles[tr + 0]]);
							updatedDisplaceData.Add(vertexDisplace[triangles[tr + 1]]);
							updatedDisplaceData.Add(vertexDisplace[triangles[tr + 2]]);
						}
					}

					vertexDisplace = updatedDisplaceData.ToArray();
				}
			}


			//generage INDIRECT LIGHTING VALUES in RAY CASTING PHAST
			if (mmIndirectLighting.isEnabled)
			{
				bool recalculateNormals = false;
				// Missing normals are computed only for the ray-cast input; the flag records that
				// they were not part of the source data.
				if (mesh.normals == null || mesh.normals.Length != mesh.vertices.Length)
				{
					recalculateNormals = true;
					mesh.RecalculateNormals();
				}

				indirectLight = GenerateIndirectLighting(mesh.vertices, mesh.normals, renderer.transform, mmIndirectLighting);

				// Clearing the computed normals makes CopyMeshAsFlat find no normals, so the
				// output does not gain a channel the source never had.
				if (recalculateNormals) mesh.normals = null;

				////update values from per vertex to per triangle
				List<Color> lightUpdated = new List<Color>();
				for (int subMesh = 0; subMesh < _originalMesh.subMeshCount; subMesh++)
				{
					int[] triangles = _originalMesh.GetTriangles(subMesh);

					for (int tr = 0; tr < triangles.Length; tr += 3)
					{
						// Smooth keeps each corner's own value. Other sampling types collapse the
						// triangle to a single value.
						if (mmIndirectLighting.samplingType == MMData_IndirectLighting.SAMPLING_TYPE.Smooth)
						{
							lightUpdated.Add(indirectLight[triangles[tr + 0]]);
							lightUpdated.Add(indirectLight[triangles[tr + 1]]);
							lightUpdated.Add(indirectLight[triangles[tr + 2]]);
						}
						else
						{
							// Flat sampling gives all three corners the triangle mean. Example:
							// corner values 0.3, 0.6 and 0.9 all become 0.6.
							Color lightAvg = indirectLight[triangles[tr + 0]] + indirectLight[triangles[tr + 1]] + indirectLight[triangles[tr + 2]];
							lightAvg /= 3f;

							lightUpdated.Add(lightAvg);
							lightUpdated.Add(lightAvg);
							lightUpdated.Add(lightAvg);
						}
					}
				}
				// From here on indirectLight is indexed by flat vertex, not by the original shared
				// vertex.
				indirectLight = lightUpdated.ToArray();
			}


			//generage AMBIENT OCCLUSION in RAY CASTING PHASE
			if (mmAmbientOcclusion.isEnabled)
			{
				// Occlusion is computed on the unflattened copy, one value per shared vertex, and
				// then re-listed per corner below.
				aoColor = GenerateMeshAmbientOcclusion(mesh, renderer.transform, mmAmbientOcclusion);

				//update from per vertex to per triangle
				List<Color> aoUpdated = new List<Color>();
				for (int subMesh = 0; subMesh < _originalMesh.subMeshCount; subMesh++)
				{
					int[] triangles = _originalMesh.GetTriangles(subMesh);

					for (int tr = 0; tr < triangles.Length; tr += 3)
					{
						aoUpdated.Add(aoColor[triangles[tr + 0]]);
						aoUpdated.Add(aoColor[triangles[tr + 1]]);
						aoUpdated.Add(aoColor[triangles[tr + 2]]);
					}
				}
				// Per-corner order now matches the flat mesh, as with the displace and indirect
				// arrays.
				aoColor = aoUpdated.ToArray();
			}



			//continue mesh generation process - we dont need original mesh as it's data is already copied to FLAT shaded mesh
			if (mmMeshDisplace.isEnabled || mmIndirectLighting.isEnabled || mmAmbientOcclusion.isEnabled)
			{
				// The intermediate copy is flattened and then destroyed at once, because only the
				// flattened mesh is returned; the caller's mesh is left as it was.
				Mesh originalCopy = mesh;
				mesh = CopyMeshAsFlat(ref mesh);
				UnityEngine.Object.DestroyImmediate(originalCopy);
			}
			else
			{
				// With no preprocessing stage, the source is flattened directly; CopyMeshAsFlat
				// builds a new mesh and only reads from this one.
				mesh = CopyMeshAsFlat(ref _originalMesh);
			}
			// The name is derived from the source mesh rather than from the intermediate copy.
			mesh.name = CorrectName(_originalMesh.name);


			////////////////////////
			// Copy needed Channels
			////////////////////////
			Vector2[] mainUV = mesh.uv;
			// Both texture lookups default to the first UV channel; the checks below switch them
			// to another set only when that set exists on every vertex.
			Vector2[] secondUV = mesh.uv;

			// Lightmap coordinates default to the mesh's second UV channel.
			Vector2[] lightUV = mesh.uv2;
			Color[] inVertColor = mesh.colors;
			// A mesh without vertex colours reads as white, so its vertex alpha is 1.
			if (inVertColor.Length != mesh.vertexCount) { inVertColor = new Color[mesh.vertexCount]; Array.Fill(inVertColor, Color.white); }


			//check if mesh has the UV sets the textures read from
			if (mmMeshMainTexture.isEnabled && !string.IsNullOrEmpty(mmMeshMainTexture.texture_1_Name))
			{
				// The UV_SET values are shifted by one from the mesh properties: UV1 reads
				// mesh.uv2, UV2 reads uv3 and UV3 reads uv4. If the chosen set is missing, the
				// main texture is turned off for every submesh instead of being sampled with
				// invalid coordinates.
				if (mmMeshMainTexture.texture_1_UVSet == MMData_MeshTextureAndColor.UV_SET.UV1)
				{
					if (mesh.uv2 == null || mesh.uv2.Length != mesh.vertexCount)
					{
						for (int i = 0; i < perSubMeshData.Length; i++)
							perSubMeshData[i].mainTexture = false;
					}
					else
					{
						mainUV = mesh.uv2;
					}
				}
				else if (mmMeshMainTexture.texture_1_UVSet == MMData_MeshTextureAndColor.UV_SET.UV2)
				{
					if (mesh.uv3 == null || mesh.uv3.Length != mesh.vertexCount)
					{
						for (int i = 0; i < perSubMeshData.Length; i++)
							perSubMeshData[i].mainTexture = false;
					}
					else
					{
						mainUV = mesh.uv3;
					}
				}
				else if (mmMeshMainTexture.texture_1_UVSet == MMData_MeshTextureAndColor.UV_SET.UV3)
				{
					if (mesh.uv4 == null || mesh.uv4.Length != mesh.vertexCount)
					{
						for (int i = 0; i < perSubMeshData.Length; i++)
							perSubMeshData[i].mainTexture = false;
					}
					else
					{
						mainUV = mesh.uv4;
					}
				}


				// The second texture uses the same mapping. A missing set turns off only
				// secondTexture, so the main texture is still sampled.
				if (!string.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name))
				{
					if (mmMeshMainTexture.texture_2_UVSet == MMData_MeshTextureAndColor.UV_SET.UV1)
					{
						if (mesh.uv2 == null || mesh.uv2.Length != mesh.vertexCount)
						{
							for (int i = 0; i < perSubMeshData.Length; i++)
								perSubMeshData[i].secondTexture = false;
						}
						else
						{
							secondUV = mesh.uv2;
						}
					}
					else if (mmMeshMainTexture.texture_2_UVSet == MMData_MeshTextureAndColor.UV_SET.UV2)
					{
						if (mesh.uv3 == null || mesh.uv3.Length != mesh.vertexCount)
						{
							for (int i = 0; i < perSubMeshData.Length; i++)
								perSubMeshData[i].secondTexture = false;
						}
						else
						{
							secondUV = mesh.uv3;
						}
					}
					else if (mmMeshMainTexture.texture_2_UVSet == MMData_MeshTextureAndColor.UV_SET.UV3)
					{
						if (mesh.uv4 == null || mesh.uv4.Length != mesh.vertexCount)
						{
							for (int i = 0; i < perSubMeshData.Length; i++)
								perSubMeshData[i].secondTexture = false;
						}
						else
						{
							secondUV = mesh.uv4;
						}
					}
				}
			}

			if (mmLightmap.isEnabled)
			{
				// A lightmap needs the second UV channel. If readLightmapUsingUV1 is set, the
				// first channel is used as a fallback; otherwise lightmap baking is turned off.
				if (mesh.uv2 == null || mesh.uv2.Length != mesh.vertexCount)
				{
					if (mmLightmap.readLightmapUsingUV1)
					{
						if (mesh.uv == null || mesh.uv.Length != mesh.vertexCount)
						{
							// Clearing the shared setting makes the per-triangle loop skip
							// lightmap sampling, and the change remains in mmLightmap after this
							// call returns.
							mmLightmap.isEnabled = false;
						}
						else
						{
							lightUV = mesh.uv;
						}
					}
					else
					{
						mmLightmap.isEnabled = false;
					}
				}
			}

			// Each triangle appends exactly three colours, in corner order, so entry i is the
			// colour of flat vertex i and the final count equals mesh.vertexCount.
			List<Color> outVertColor = new List<Color>();


			/////////////////////////////////////////
			// Per Triangle calculation
			/////////////////////////////////////////
			for (int subMesh = 0; subMesh < mesh.subMeshCount; subMesh++)
			{
				// Indices here belong to the flat mesh, so idx1, idx2 and idx3 are always three
				// consecutive new vertices.
				int[] triangles = mesh.GetTriangles(subMesh);

				//START - Triangle Generation
				for (int tr = 0; tr < triangles.Length; tr += 3)
				{
					int idx1 = triangles[tr + 0];
					int idx2 = triangles[tr + 1];
					int idx3 = triangles[tr + 2];

					// Shortcut: when a submesh has no tint, no main texture and no vertex colour,
					// no displace is being written to colour, and no lighting stage is on, its
					// three corners simply get the default surface colour.
					if (perSubMeshData[subMesh].tintColor == false && perSubMeshData[subMesh].mainTexture == false && mmMeshMainTexture.includeVertexColor == false)
					{
						if (!(perSubMeshData[subMesh].displace && (mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.DisplaceVertexAndSaveToColor || mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.SaveToColor)))
						{
							if(mmAmbientOcclusion.isEnabled == false && mmIndirectLighting.isEnabled == false && mmLightmap.isEnabled == false)
							{
								outVertColor.Add(mmSurfaceInfo.defaultColor);
								outVertColor.Add(mmSurfaceInfo.defaultColor);
								outVertColor.Add(mmSurfaceInfo.defaultColor);

								continue;
							}
						}
					}

					//used for calculation
					Color[] shaderColor = new Color[] { Color.white, Color.white, Color.white };
					// All four factors start white, so a disabled stage leaves its factor
					// unchanged while the three corners are still processed.
					Color[] shaderColorOcclusion = new Color[] { Color.white, Color.white, Color.white };
					Color[] shaderColorIndirect = new Color[] { Color.white, Color.white, Color.white };
					Color[] shaderColorLightmap = new Color[] { Color.white, Color.white, Color.white };


					//------------------------------------------------------------------------------------------------------
					//START: MAIN
					//------------------------------------------------------------------------------------------------------
					if (mmMeshMainTexture.isEnabled)
					{
						//------------------------------------------
						//START: MAIN -> SAMPLE
						//------------------------------------------

						//MESH COLOR
						if (mmMeshMainTexture.includeVertexColor)
						{
							Color c1, c2, c3;
							// Vertex colour alpha is forced to 1 so it does not scale the product.
							// The raw vertex alpha is still read later by the vertex-alpha blend
							// and alpha modes.
							GetSampledColor((int)mmMeshMainTexture.samplingType, inVertColor[idx1], inVertColor[idx2], inVertColor[idx3], out c1, out c2, out c3);

							c1.a = c2.a = c3.a = 1;

							shaderColor[0] *= c1;
							shaderColor[1] *= c2;
							shaderColor[2] *= c3;
						}


						//COLOR PROPERTY
						if (string.IsNullOrEmpty(mmMeshMainTexture.colorName) == false && perSubMeshData[subMesh].tintColor == true)
						{
							// The same per-submesh tint multiplies all three corners.
							shaderColor[0] *= tintColors[subMesh];
							shaderColor[1] *= tintColors[subMesh];
							shaderColor[2] *= tintColors[subMesh];
						}


						//MAIN TEX
						if (perSubMeshData[subMesh].mainTexture == true)
						{
							//--MAIN TEX

							//get main color
							Vector2 mt_uv1 = Vector2.Scale(mainTextures_Scale[mainTexturesIDs[subMesh]], mainUV[idx1]) + mainTextures_Offset[mainTexturesIDs[subMesh]];
							// mainTexturesIDs maps a submesh to its texture slot, and the UV is
							// scaled, then offset. Example: scale (2,2), offset (0.1,0) and uv
							// (0.25,0.5) give (0.6,1.0).
							Vector2 mt_uv2 = Vector2.Scale(mainTextures_Scale[mainTexturesIDs[subMesh]], mainUV[idx2]) + mainTextures_Offset[mainTexturesIDs[subMesh]];
							Vector2 mt_uv3 = Vector2.Scale(mainTextures_Scale[mainTexturesIDs[subMesh]], mainUV[idx3]) + mainTextures_Offset[mainTexturesIDs[subMesh]];

							Color c1, c2, c3;
							GetSampledTexture((int)mmMeshMainTexture.samplingType, mainTextures[mainTexturesIDs[subMesh]], mt_uv1, mt_uv2, mt_uv3, out c1, out c2, out c3);

							// The main alphas are saved before blending, because several blend
							// modes overwrite c1.a to c3.a.
							float mainAlpha_1 = c1.a;
							float mainAlpha_2 = c2.a;
							float mainAlpha_3 = c3.a;


							//--SECOND TEX
							Color t2_1 = Color.clear, t2_2 = Color.clear, t2_3 = Color.clear;
							// With no usable second texture, the second alphas stay 0 and the t2
							// colours stay clear; the alpha modes below check for this case
							// separately.
							float secondAlpha_1 = 0, secondAlpha_2 = 0, secondAlpha_3 = 0;


							// The second texture is blended in only when it has a name and its UV
							// set was found on this mesh.
							if (!string.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name) && perSubMeshData[subMesh].secondTexture == true)
							{
								mt_uv1 = Vector2.Scale(secondTextures_Scale[secondTexturesIDs[subMesh]], secondUV[idx1]) + secondTextures_Offset[secondTexturesIDs[subMesh]];
								mt_uv2 = Vector2.Scale(secondTextures_Scale[secondTexturesIDs[subMesh]], secondUV[idx2]) + secondTextures_Offset[secondTexturesIDs[subMesh]];
								mt_uv3 = Vector2.Scale(secondTextures_Scale[secondTexturesIDs[subMesh]], secondUV[idx3]) + secondTextures_Offset[secondTexturesIDs[subMesh]];

								GetSampledTexture((int)mmMeshMainTexture.samplingType, secondTextures[secondTexturesIDs[subMesh]], mt_uv1, mt_uv2, mt_uv3, out t2_1, out t2_2, out t2_3);

								secondAlpha_1 = t2_1.a; secondAlpha_2 = t2_2.a; secondAlpha_3 = t2_3.a;


								//blend
								switch (mmMeshMainTexture.texture_2_blendType)
								{
									// Add sums all four components with no clamping here. For
									// example, 0.6 + 0.7 gives 1.3.
									case MMData_MeshTextureAndColor.BLEND_TYPE.Add:
										c1 = c1 + t2_1;
										c2 = c2 + t2_2;
										c3 = c3 + t2_3;

										break;

									case MMData_MeshTextureAndColor.BLEND_TYPE.Multiply:
										c1 = c1 * t2_1;
										c2 = c2 * t2_2;
										c3 = c3 * t2_3;

										break;

									// Decal uses the second texture's own alpha: 0 keeps the main
									// colour and 1 replaces it.
									case MMData_MeshTextureAndColor.BLEND_TYPE.Decal:
										c1 = Color.Lerp(c1, t2_1, t2_1.a);
										c2 = Color.Lerp(c2, t2_2, t2_2.a);
										c3 = Color.Lerp(c3, t2_3, t2_3.a);
										break;

									case MMData_MeshTextureAndColor.BLEND_TYPE.Detail:
										// Detail doubles the product, so a mid-grey 0.5 detail
										// leaves the main colour unchanged: 0.8 × 0.5 × 2 = 0.8.
										c1 = c1 * t2_1 * 2.0f;
										c2 = c2 * t2_2 * 2.0f;
										c3 = c3 * t2_3 * 2.0f;

										break;

									case MMData_MeshTextureAndColor.BLEND_TYPE.MainTextureAlpha:
										// Where the main alpha is 1 the main colour is kept; where
										// it is 0 the second texture shows. The Invert case below
										// swaps the two ends.
										c1 = Color.Lerp(t2_1, c1, mainAlpha_1);
										c2 = Color.Lerp(t2_2, c2, mainAlpha_2);
										c3 = Color.Lerp(t2_3, c3, mainAlpha_3);

										break;

									case MMData_MeshTextureAndColor.BLEND_TYPE.MainTextureAlphaInvert:
										c1 = Color.Lerp(c1, t2_1, mainAlpha_1);
										c2 = Color.Lerp(c2, t2_2, mainAlpha_2);
										c3 = Color.Lerp(c3, t2_3, mainAlpha_3);

										break;

									case MMData_MeshTextureAndColor.BLEND_TYPE.SecondTextureAlpha:
										c1 = Color.Lerp(c1, t2_1, secondAlpha_1);
										c2 = Color.Lerp(c2, t2_2, secondAlpha_2);
										c3 = Color.Lerp(c3, t2_3, secondAlpha_3);

										break;

									case MMData_MeshTextureAndColor.BLEND_TYPE.SecondTextureAlphaInvert:
										c1 = Color.Lerp(t2_1, c1, secondAlpha_1);
										c2 = Color.Lerp(t2_2, c2, secondAlpha_2);
										c3 = Color.Lerp(t2_3, c3, secondAlpha_3);

										break;

									case MMData_MeshTextureAndColor.BLEND_TYPE.VertexColorAlpha:
										// inVertColor alpha is 1 when the mesh has no vertex
										// colours, so this mode then shows the second texture
										// fully.
										c1 = Color.Lerp(c1, t2_1, inVertColor[idx1].a);
										c2 = Color.Lerp(c2, t2_2, inVertColor[idx2].a);
										c3 = Color.Lerp(c3, t2_3, inVertColor[idx3].a);

										break;

									case MMData_MeshTextureAndColor.BLEND_TYPE.VertexColorAlphaInvert:
										c1 = Color.Lerp(t2_1, c1, inVertColor[idx1].a);
										c2 = Color.Lerp(t2_2, c2, inVertColor[idx2].a);
										c3 = Color.Lerp(t2_3, c3, inVertColor[idx3].a);

										break;
								}
							}

							// Depends only on the second texture's name. Each alpha mode below
							// also requires the submesh's secondTexture flag.
							bool useSecondAlpha = !(string.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name));



							//ALPHA
							switch (mmMeshMainTexture.alpha)
							{
								// One and Zero ignore both textures. The Blend modes start from
								// c.a as the colour blend left it, not from the saved main alpha.
								case MMData_MeshTextureAndColor.ALPHA.One: c1.a = c2.a = c3.a = 1; break;
								case MMData_MeshTextureAndColor.ALPHA.Zero: c1.a = c2.a = c3.a = 0; break;

								case MMData_MeshTextureAndColor.ALPHA.MainTextureAlpha: c1.a = mainAlpha_1; c2.a = mainAlpha_2; c3.a = mainAlpha_3; break;
								case MMData_MeshTextureAndColor.ALPHA.MainTextureAlphaInvert: c1.a = 1 - mainAlpha_1; c2.a = 1 - mainAlpha_2; c3.a = 1 - mainAlpha_3; break;

								// Without a usable second texture, both second-alpha modes give 0,
								// including the Invert variant.
								case MMData_MeshTextureAndColor.ALPHA.SeconTextureAlpha: c1.a = useSecondAlpha && perSubMeshData[subMesh].secondTexture ? secondAlpha_1 : 0; c2.a = useSecondAlpha && perSubMeshData[subMesh].secondTexture ? secondAlpha_2 : 0; c3.a = useSecondAlpha && perSubMeshData[subMesh].secondTexture ? secondAlpha_3 : 0; break;
								case MMData_MeshTextureAndColor.ALPHA.SeconTextureAlphaInvert: c1.a = useSecondAlpha && perSubMeshData[subMesh].secondTexture ? 1 - secondAlpha_1 : 0; c2.a = useSecondAlpha && perSubMeshData[subMesh].secondTexture ? 1 - secondAlpha_2 : 0; c3.a = useSecondAlpha && perSubMeshData[subMesh].secondTexture ? 1 - secondAlpha_3 : 0; break;

								case MMData_MeshTextureAndColor.ALPHA.BlendAdd: c1.a += useSecondAlpha && perSubMeshData[subMesh].secondTexture ? secondAlpha_1 : 0; c2.a += useSecondAlpha && perSubMeshData[subMesh].secondTexture ? secondAlpha_2 : 0; c3.a += useSecondAlpha && perSubMeshData[subMesh].secondTexture ? secondAlpha_3 : 0; break;
								// Multiplying by 1 when there is no second texture leaves the
								// alpha unchanged.
								case MMData_MeshTextureAndColor.ALPHA.BlendMultiply: c1.a *= useSecondAlpha && perSubMeshData[subMesh].secondTexture ? secondAlpha_1 : 1; c2.a *= useSecondAlpha && perSubMeshData[subMesh].secondTexture ? secondAlpha_2 : 1; c3.a *= useSecondAlpha && perSubMeshData[subMesh].secondTexture ? secondAlpha_3 : 1; break;
								case MMData_MeshTextureAndColor.ALPHA.BlendDecal:
									if (useSecondAlpha && perSubMeshData[subMesh].secondTexture)
									{
										// The second alpha is both target and weight. Example:
										// main 0.2 and second 0.5 give 0.2 + (0.5 − 0.2) × 0.5 =
										// 0.35.
										c1.a = Mathf.Lerp(mainAlpha_1, secondAlpha_1, secondAlpha_1);
										c2.a = Mathf.Lerp(mainAlpha_2, secondAlpha_2, secondAlpha_2);
										c3.a = Mathf.Lerp(mainAlpha_3, secondAlpha_3, secondAlpha_3);
									}
									break;

								case MMData_MeshTextureAndColor.ALPHA.VertexAlpha: c1.a = inVertColor[idx1].a; c2.a = inVertColor[idx2].a; c3.a = inVertColor[idx3].a; break;
								case MMData_MeshTextureAndColor.ALPHA.VertexAlphaInvert: c1.a = 1 - inVertColor[idx1].a; c2.a = 1 - inVertColor[idx2].a; c3.a = 1 - inVertColor[idx3].a; break;
							}

							// The sampled and blended texture colour, including the alpha chosen
							// above, multiplies into the running colour.
							shaderColor[0] *= c1; shaderColor[1] *= c2; shaderColor[2] *= c3;
						}
						//------------------------------------------
						//END: MAIN -> SAMPLE
						//------------------------------------------
					}
					//------------------------------------------------------------------------------------------------------
					//END: MAIN
					//------------------------------------------------------------------------------------------------------



					//------------------------------------------------------------------------------------------------------
					//START: LIGHTMAP
					//------------------------------------------------------------------------------------------------------
					if (mmLightmap.isEnabled)
					{
						//------------------------------------------
						//START: LIGHTMAP -> SAMPLE
						//------------------------------------------
						Color l1, l2, l3;

						// lightMapTextureOffset packs scale in x,y and offset in z,w. Example: uv
						// (0.5,0.5), scale (0.25,0.25) and offset (0.5,0) give (0.625,0.125).
						Vector2 newUV1 = new Vector2(lightMapTextureOffset.x * lightUV[idx1].x + lightMapTextureOffset.z, lightMapTextureOffset.y * lightUV[idx1].y + lightMapTextureOffset.w);
						Vector2 newUV2 = new Vector2(lightMapTextureOffset.x * lightUV[idx2].x + lightMapTextureOffset.z, lightMapTextureOffset.y * lightUV[idx2].y + lightMapTextureOffset.w);
						Vector2 newUV3 = new Vector2(lightMapTextureOffset.x * lightUV[idx3].x + lightMapTextureOffset.z, lightMapTextureOffset.y * lightUV[idx3].y + lightMapTextureOffset.w);
						GetSampledTexture((int)mmLightmap.samplingType, lightMapTexture, newUV1, newUV2, newUV3, out l1, out l2, out l3);

						// Each corner's decoded lightmap sample replaces the white default factor.
						shaderColorLightmap[0] = DecodeLightmap(l1);
						shaderColorLightmap[1] = DecodeLightmap(l2);
						shaderColorLightmap[2] = DecodeLightmap(l3);
						//------------------------------------------
						//END: LIGHTMAP -> SAMPLE
						//------------------------------------------
					}
					//------------------------------------------------------------------------------------------------------
					//END: LIGHTMAP
					//------------------------------------------------------------------------------------------------------



					//------------------------------------------------------------------------------------------------------
					//START: INDIRECT
					//------------------------------------------------------------------------------------------------------
					if (mmIndirectLighting.isEnabled)
					{
						//------------------------------------------
						//START: INDIRECT -> SAMPLE
						//------------------------------------------
						GetSampledColor((int)mmIndirectLighting.samplingType, indirectLight[idx1], indirectLight[idx2], indirectLight[idx3], out shaderColorIndirect[0], out shaderColorIndirect[1], out shaderColorIndirect[2]);
						//------------------------------------------
						//END: INDIRECT -> SAMPLE
						//------------------------------------------
					}
					//------------------------------------------------------------------------------------------------------
					//END: INDIRECT
					//------------------------------------------------------------------------------------------------------



					//------------------------------------------------------------------------------------------------------
					//START: OCCLUSION
					//------------------------------------------------------------------------------------------------------
					if (mmAmbientOcclusion.isEnabled)
					{
						//------------------------------------------
						//START: OCCLUSION -> SAMPLE
						//------------------------------------------
						GetSampledColor((int)mmAmbientOcclusion.samplingType, aoColor[idx1], aoColor[idx2], aoColor[idx3], out shaderColorOcclusion[0], out shaderColorOcclusion[1], out shaderColorOcclusion[2]);
						//------------------------------------------
						//END: OCCLUSION -> SAMPLE
						//------------------------------------------
					}
					//------------------------------------------------------------------------------------------------------
					//END: OCCLUSION
					//------------------------------------------------------------------------------------------------------

					outVertColor.Add(GetShaderColor(ref shaderColor[0], ref shaderColorLightmap[0], ref shaderColorIndirect[0], ref shaderColorOcclusion[0]));
					// The remaining corners are appended in order, keeping three colours per
					// triangle.
					outVertColor.Add(GetShaderColor(ref shaderColor[1], ref shaderColorLightmap[1], ref shaderColorIndirect[1], ref shaderColorOcclusion[1]));
					outVertColor.Add(GetShaderColor(ref shaderColor[2], ref shaderColorLightmap[2], ref shaderColorIndirect[2], ref shaderColorOcclusion[2]));
				}
			}




			//------------------------------------------------------------------------------------------------------
			//START: DESPLACE
			//------------------------------------------------------------------------------------------------------
			if (mmMeshDisplace.isEnabled)
			{
				// Displacement is written into colour only for the two save types that store it.
				// The same save types caused vertexDisplace to be re-listed per corner above.
				if (mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.SaveToColor || mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.DisplaceVertexAndSaveToColor)
				{
					// Marks flat vertices already scaled, so no vertex has its colour multiplied
					// twice.
					int[] UpdatedVertices = new int[mesh.vertexCount];

					for (int subMesh = 0; subMesh < mesh.subMeshCount; subMesh++)
					{
						int[] triangles = mesh.GetTriangles(subMesh);

						if (perSubMeshData[subMesh].displace)
						{
							for (int tr = 0; tr < triangles.Length; tr++)
							{
								int idx = triangles[tr];

								if (UpdatedVertices[idx] == 0)
								{
									// The value is normalised by the largest displacement. For
									// example, 0.8 / 1.6 gives a factor of 0.5.
									float disp = (vertexDisplace[idx] / vertexDisplaceMAX);

									// RGB darkens the colour and keeps alpha; the other channel
									// setting scales only alpha.
									if (mmMeshDisplace.saveChannel == MMData_MeshDisplace.SAVE_CHANNEL.RGB)
										outVertColor[idx] *= new Color(disp, disp, disp, 1);
									else
										outVertColor[idx] *= new Color(1, 1, 1, disp);

									UpdatedVertices[idx] = 1;
								}
							}
						}
					}
				}
			}
			//------------------------------------------------------------------------------------------------------
			//END: DISPLACE
			//------------------------------------------------------------------------------------------------------




			//apply vertex color
			if (QualitySettings.activeColorSpace == ColorSpace.Linear)
			{
				// In a linear-colour project, the colours built above are converted with
				// Color.linear before they are stored on the mesh.
				for (int i = 0; i < outVertColor.Count; i++)
				{
					outVertColor[i] = outVertColor[i].linear;
				}
			}
			// The array length equals the flat vertex count because every triangle added three
			// colours.
			mesh.colors = outVertColor.ToArray();
			



			//REMOVE ADDITIONAL SUBMESH - merge all submeshes into one
			if (mmSurfaceInfo.forceOneSubMaterial)
			{
				// Merging runs only when there is more than one submesh to combine.
				if (mesh.subMeshCount > 1)
				{
					RemoveSubMeshes(ref mesh);
				}
			}





			//Optimize - remove all unneeded stuff
			if (mmOptimize != null)
			{
				// Each save flag decides whether its channel survives; a cleared flag sets that
				// channel to null on the returned mesh.
				if (mmOptimize.isEnabled)
				{
					if (mmOptimize.saveUV == false) mesh.uv = null;
					if (mmOptimize.saveUV2 == false) mesh.uv2 = null;
					if (mmOptimize.saveNormal == false) mesh.normals = null;
					if (mmOptimize.saveTangent == false) mesh.tangents = null;
					if (mmOptimize.saveColor == false) mesh.colors = null;
					if (mmOptimize.saveSkin == false)
					{
						// Bind poses and bone weights are removed together.
						mesh.bindposes = null;
						mesh.boneWeights = null;
					}
				}
			}


			// Called just before the mesh is returned.
			Cleanup();
			return mesh;
		}



		//copy mesh keeping its original shading
		static Mesh CopyMeshAsOriginal(ref Mesh _origMesh)
		{
			// Instantiate duplicates the mesh data, and the source name is then copied onto the
			// clone.
			Mesh mesh = UnityEngine.Object.Instantiate(_origMesh);
			mesh.name = _origMesh.name;

			// Each submesh's index list is set again from the source.
			for (int i = 0; i < _origMesh.subMeshCount; i++)
				mesh.SetTriangles(_origMesh.GetTriangles(i), i);

			return mesh;
		}

		/// <summary>
		/// Every triangle corner becomes its own vertex, and each channel is copied from the
		/// corner's source vertex. A channel is carried over only when its length equals the source
		/// vertex count.
		/// </summary>
		static Mesh CopyMeshAsFlat(ref Mesh _mesh)
		{
			// The arrays are read once up front, because each Unity mesh property read returns a
			// new copy.
			Vector3[] _vertices = _mesh.vertices;
			Vector3[] _normals = _mesh.normals;
			Vector4[] _tangents = _mesh.tangents;

			List<Vector4> _uv = new List<Vector4>();
			// GetUVs with Vector4 keeps all components of a UV set, not just x and y.
			_mesh.GetUVs(0, _uv);

			List<Vector4> _uv1 = new List<Vector4>();
			_mesh.GetUVs(1, _uv1);

			List<Vector4> _uv2 = new List<Vector4>();
			_mesh.GetUVs(2, _uv2);

			List<Vector4> _uv3 = new List<Vector4>();
			_mesh.GetUVs(3, _uv3);

			Color[] _colors = _mesh.colors;
			BoneWeight[] _boneWeights = _mesh.boneWeights;


			// FLAT shaded - every triangle gets its own vertices
			List<Vector3> vertices = new List<Vector3>();
			List<List<int>> triangles = new List<List<int>>();

			List<Vector4> uv = new List<Vector4>();
			List<Vector4> uv1 = new List<Vector4>();
			List<Vector4> uv2 = new List<Vector4>();
			List<Vector4> uv3 = new List<Vector4>();


			List<Vector3> normals = new List<Vector3>();
			List<Vector4> tangents = new List<Vector4>();
			List<Color> colors = new List<Color>();
			List<BoneWeight> boneWeights = new List<BoneWeight>();

			bool isUV = true;
			bool isUV1 = true;
			bool isUV2 = true;
			bool isUV3 = true;

			bool isNormals = true;
			bool isTangents = true;
			bool isColors = true;
			bool isBoneWeight = true;

			// The flags use the Vector2 accessors for the check, but the copy itself comes from
			// the Vector4 lists read above.
			if (_mesh.uv == null || _mesh.uv.Length != _mesh.vertexCount) isUV = false;
			if (_mesh.uv2 == null || _mesh.uv2.Length != _mesh.vertexCount) isUV1 = false;
			if (_mesh.uv3 == null || _mesh.uv3.Length != _mesh.vertexCount) isUV2 = false;
			if (_mesh.uv4 == null || _mesh.uv4.Length != _mesh.vertexCount) isUV3 = false;

			if (_mesh.normals == null || _mesh.normals.Length != _mesh.vertexCount) isNormals = false;
			if (_mesh.tangents == null || _mesh.tangents.Length != _mesh.vertexCount) isTangents = false;
			if (_mesh.colors == null || _mesh.colors.Length != _mesh.vertexCount) isColors = false;
			if (_mesh.boneWeights == null || _mesh.boneWeights.Length != _mesh.vertexCount) isBoneWeight = false;


			// The new indices are just a running count. For example, a first submesh with two
			// triangles takes 0 to 5, and the next submesh starts at 6.
			int vertCount = 0;
			for (int i = 0; i < _mesh.subMeshCount; i++)
			{
				int[] trArray = _mesh.GetTriangles(i);
				triangles.Add(new List<int>());

				for (int tr = 0; tr < trArray.Length; tr += 3)
				{
					int idx1 = trArray[tr + 0];
					int idx2 = trArray[tr + 1];
					int idx3 = trArray[tr + 2];

					triangles[triangles.Count - 1].Add(vertCount++);
					triangles[triangles.Count - 1].Add(vertCount++);
					triangles[triangles.Count - 1].Add(vertCount++);

					vertices.Add(_vertices[idx1]);
					vertices.Add(_vertices[idx2]);
					vertices.Add(_vertices[idx3]);

					if (isUV)
					{
						uv.Add(_uv[idx1]);
						uv.Add(_uv[idx2]);
						uv.Add(_uv[idx3]);
					}
					if (isUV1)
					{
						uv1.Add(_uv1[idx1]);
						uv1.Add(_uv1[idx2]);
						uv1.Add(_uv1[idx3]);
					}
					if (isUV2)
					{
						uv2.Add(_uv2[idx1]);
						uv2.Add(_uv2[idx2]);
						uv2.Add(_uv2[idx3]);
					}
					if (isUV3)
					{
						uv3.Add(_uv3[idx1]);
						uv3.Add(_uv3[idx2]);
						uv3.Add(_uv3[idx3]);
					}


					if (isNormals)
					{
						// The three corner normals are averaged and renormalised so the face
						// shades flat. Example: (1,0,0), (0,1,0) and (0,0,1) give about
						// (0.577,0.577,0.577). Opposing normals that cancel out produce a zero
						// vector.
						Vector3 updatedNormal = (_normals[idx1] + _normals[idx2] + _normals[idx3]) / 3.0f;
						updatedNormal = updatedNormal.normalized;

						normals.Add(updatedNormal);
						normals.Add(updatedNormal);
						normals.Add(updatedNormal);
					}

					if (isTangents)
					{
						// Tangents are copied per corner without averaging.
						tangents.Add(_tangents[idx1]);
						tangents.Add(_tangents[idx2]);
						tangents.Add(_tangents[idx3]);
					}

					if (isColors)
					{
						colors.Add(_colors[idx1]);
						colors.Add(_colors[idx2]);
						colors.Add(_colors[idx3]);
					}

					if (isBoneWeight)
					{
						boneWeights.Add(_boneWeights[idx1]);
						boneWeights.Add(_boneWeights[idx2]);
						boneWeights.Add(_boneWeights[idx3]);
					}
				}
			}


			//create new mesh
			Mesh newMesh = new Mesh();
			// The submesh count is set before SetTriangles so each index list has a slot.
			newMesh.subMeshCount = _mesh.subMeshCount;
			// The new mesh is hidden and not saved with the scene, so whoever receives it must
			// destroy it.
			newMesh.hideFlags = HideFlags.HideAndDontSave;

			//SET VERTICES
			newMesh.vertices = vertices.ToArray();

			//SET SUBMESH
			for (int i = 0; i < triangles.Count; i++)
				newMesh.SetTriangles(triangles[i].ToArray(), i);

			//SET DATA
			if (isUV) newMesh.SetUVs(0, uv);
			// UV sets are written only when the source had them on every vertex.
			if (isUV1) newMesh.SetUVs(1, uv1);
			if (isUV2) newMesh.SetUVs(2, uv2);
			if (isUV3) newMesh.SetUVs(3, uv3);

			if (isNormals == true) newMesh.normals = normals.ToArray();
			if (isTangents == true) newMesh.tangents = tangents.ToArray();
			if (isColors == true) newMesh.colors = colors.ToArray();
			if (isBoneWeight == true)
			{
				newMesh.boneWeights = boneWeights.ToArray();
				// Bind poses are copied only alongside bone weights, which keeps skinning data
				// consistent.
				newMesh.bindposes = _mesh.bindposes;
			}

			return newMesh;
		}

		/// <summary>
		/// Concatenates every submesh's triangles into one list, so the whole mesh can use a single
		/// material.
		/// </summary>
		static void RemoveSubMeshes(ref Mesh _mesh)
		{
			//remove all submeshes
			List<int> triangles = new List<int>();

			// The index lists are gathered before the count is reduced, because shrinking
			// subMeshCount drops the later submeshes' triangles.
			for (int i = 0; i < _mesh.subMeshCount; i++)
				triangles.AddRange(_mesh.GetTriangles(i));

			// Assigning triangles after the count becomes 1 places every index in submesh 0.
			_mesh.subMeshCount = 1;
			_mesh.triangles = triangles.ToArray();
		}
	}
}
