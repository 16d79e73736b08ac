/*
 * Builds a copy of a mesh whose vertex colours bake in textures, tint, lightmap, indirect
 * lighting, ambient occlusion and displace. Displace, indirect lighting and ambient occlusion are
 * computed once up front into per-vertex arrays. UV channels are then picked for each texture and
 * for the lightmap, and a loop walks every submesh's triangle indices, composing each vertex's
 * colour through GetShaderColor. Afterwards displace can scale the colours, colours are converted
 * for linear projects, and submeshes and unwanted channels may be stripped before Cleanup runs. It
 * reads static state of the partial class, such as perSubMeshData, tintColors and the texture
 * arrays, indexed by submesh, and it can clear flags in perSubMeshData and mmLightmap.isEnabled
 * during the call.
 */
using UnityEngine;

namespace ZennoLors.MeshMaterializer
{
    public static partial class MMGenerator
    {
        /// <summary>
        /// Returns a new mesh built from _originalMesh; the source is passed by ref to the copy
        /// helper, and its name is read again afterwards to name the result.
        /// </summary>
        static Mesh GenerateOriginal(ref Mesh _originalMesh)
        {
            Mesh meshNew = CopyMeshAsOriginal (ref _originalMesh);
            meshNew.name = CorrectName(_originalMesh.name);


            // One colour per vertex. A vertex not referenced by any triangle is never visited
            // below and keeps the default all-zero Color.
            Color[] _colors = new Color[meshNew.vertexCount];

            // These stay null unless their pass is enabled; the main loop only indexes them under
            // the same isEnabled checks.
            Color[] _colorsIndirectLighting = null;
            Color[] _colorsAmbientOcclusion = null;


            #region Displace
            // GenerateDisplace fills both values; strongestDisplace is the divisor that later
            // normalises each vertex's displace.
            float[] _displaceValues = null;
            float strongestDisplace = 0f;
            if (mmMeshDisplace.isEnabled)
            {
                GenerateDisplace(meshNew, ref _displaceValues, ref strongestDisplace);
            }
            #endregion


            #region Indirect Lighting
            if (mmIndirectLighting.isEnabled)
            {
                bool emptyNormals = false;
                // Indirect lighting needs one normal per vertex, so missing or mismatched normals
                // are recalculated just for this pass.
                if (meshNew.normals == null || meshNew.normals.Length != meshNew.vertices.Length)
                {
                    emptyNormals = true;
                    meshNew.RecalculateNormals();
                }

                _colorsIndirectLighting = GenerateIndirectLighting(meshNew.vertices, meshNew.normals, renderer.transform, mmIndirectLighting);

                // Normals that were generated only for the pass are dropped again, so the output
                // keeps the source's lack of normals.
                if (emptyNormals == true)
                {
                    meshNew.normals = null;
                }
            }
            #endregion


            #region Ambient Occlusion
            if (mmAmbientOcclusion.isEnabled)
            {
                _colorsAmbientOcclusion = GenerateMeshAmbientOcclusion(meshNew, renderer.transform, mmAmbientOcclusion);
            }
            #endregion



            // Both texture UVs default to the first channel (uv) and the lightmap UV to uv2; the
            // blocks below may replace them.
            Vector2[] meshMainTextureUV = meshNew.uv;
            Vector2[] meshSecondTextureUV = meshNew.uv;
            Vector2[] lightMapUV = meshNew.uv2;

            // The main colour loop reads this array by vertex index when vertex colour is included
            // or a vertex-alpha mode is chosen, so it must hold one entry per vertex. A mesh without
            // vertex colours reads as white, so its vertex alpha is 1.
            Color[] _vertexColors = meshNew.colors;
            // For example, a 4-vertex mesh with no colours yields four white entries, giving
            // vertex alpha 1 in the blend and alpha modes.
            if (_vertexColors.Length != meshNew.vertexCount) { _vertexColors = new Color[meshNew.vertexCount]; System.Array.Fill(_vertexColors, Color.white); }


            #region Mesh Main Textures
            // With no first texture name the whole block is skipped and both textures keep
            // sampling through uv.
            if (mmMeshMainTexture.isEnabled && !string.IsNullOrEmpty(mmMeshMainTexture.texture_1_Name))
            {
                /// Get UV to process
                if (mmMeshMainTexture.texture_1_UVSet == MMData_MeshTextureAndColor.UV_SET.UV1)
                {
                    // The UV_SET names are one below the Mesh properties: UV1 reads uv2, UV2 reads
                    // uv3, UV3 reads uv4. Any other value keeps uv.
                    if (meshNew.uv2 == null || meshNew.uv2.Length != meshNew.vertexCount)
                    {
                        // A requested channel that is missing or has the wrong length switches the
                        // main texture off for every submesh instead of falling back to uv.
                        for (int k = 0; k < perSubMeshData.Length; k++)
                        {
                            perSubMeshData[k].mainTexture = false;
                        }
                    }
                    else
                    {
                        meshMainTextureUV = meshNew.uv2;
                    }
                }
                else if (mmMeshMainTexture.texture_1_UVSet == MMData_MeshTextureAndColor.UV_SET.UV2)
                {
                    if (meshNew.uv3 == null || meshNew.uv3.Length != meshNew.vertexCount)
                    {
                        for (int k = 0; k < perSubMeshData.Length; k++)
                        {
                            perSubMeshData[k].mainTexture = false;
                        }
                    }
                    else
                    {
                        meshMainTextureUV = meshNew.uv3;
                    }
                }
                else if (mmMeshMainTexture.texture_1_UVSet == MMData_MeshTextureAndColor.UV_SET.UV3)
                {
                    if (meshNew.uv4 == null || meshNew.uv4.Length != meshNew.vertexCount)
                    {
                        for (int k = 0; k < perSubMeshData.Length; k++)
                        {
                            perSubMeshData[k].mainTexture = false;
                        }
                    }
                    else
                    {
                        meshMainTextureUV = meshNew.uv4;
                    }
                }


                // The second texture follows the same mapping, but a missing channel clears only
                // the secondTexture flags.
                if (!string.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name))
                {
                    if (mmMeshMainTexture.texture_2_UVSet == MMData_MeshTextureAndColor.UV_SET.UV1)
                    {
                        if (meshNew.uv2 == null || meshNew.uv2.Length != meshNew.vertexCount)
                        {
                            for (int k = 0; k < perSubMeshData.Length; k++)
                            {
                                perSubMeshData[k].secondTexture = false;
                            }
                        }
                        else
                        {
                            meshSecondTextureUV = meshNew.uv2;
                        }
                    }
                    else if (mmMeshMainTexture.texture_2_UVSet == MMData_MeshTextureAndColor.UV_SET.UV2)
                    {
                        if (meshNew.uv3 == null || meshNew.uv3.Length != meshNew.vertexCount)
                        {
                            for (int k = 0; k < perSubMeshData.Length; k++)
                            {
                                perSubMeshData[k].secondTexture = false;
                            }
                        }
                        else
                        {
                            meshSecondTextureUV = meshNew.uv3;
                        }

                    }
                    else if (mmMeshMainTexture.texture_2_UVSet == MMData_MeshTextureAndColor.UV_SET.UV3)
                    {
                        if (meshNew.uv4 == null || meshNew.uv4.Length != meshNew.vertexCount)
                        {
                            for (int k = 0; k < perSubMeshData.Length; k++)
                            {
                                perSubMeshData[k].secondTexture = false;
                            }
                        }
                        else
                        {
                            meshSecondTextureUV = meshNew.uv4;
                        }
                    }
                }
            }
            #endregion

            #region Lightmap
            if (mmLightmap.isEnabled)
            {
                // The lightmap normally reads uv2. Without a matching uv2 it falls back to uv only
                // when readLightmapUsingUV1 is set; otherwise the lightmap pass is switched off on
                // the settings object itself.
                if (meshNew.uv2 == null || meshNew.uv2.Length != meshNew.vertexCount)
                {
                    if (mmLightmap.readLightmapUsingUV1)
                    {
                        if (meshNew.uv == null || meshNew.uv.Length != meshNew.vertexCount)
                        {
                            mmLightmap.isEnabled = false;
                        }
                        else
                        {
                            lightMapUV = meshNew.uv;
                        }
                    }
                    else
                    {
                        mmLightmap.isEnabled = false;
                    }
                }
            }
            #endregion



            // Triangle index lists repeat shared vertices, so a vertex is recomputed once per
            // triangle that uses it; if two submeshes share a vertex, the later submesh's result
            // is the one kept.
            for (int i = 0; i < meshNew.subMeshCount; i++)
            {
                int[] vertexIndexesPerSubMesh = meshNew.GetTriangles(i);

                foreach (int vertexIndex in vertexIndexesPerSubMesh)
                {
                    /// Set default color
                    if(perSubMeshData[i].tintColor == false && perSubMeshData[i].mainTexture == false && mmMeshMainTexture.includeVertexColor == false)
                    {
                        if (perSubMeshData[i].displace == false || (mmMeshDisplace.saveType != MMData_MeshDisplace.SAVE_TYPE.DisplaceVertexAndSaveToColor && mmMeshDisplace.saveType  != MMData_MeshDisplace.SAVE_TYPE.SaveToColor))
                        {
                            if (mmAmbientOcclusion.isEnabled == false && mmIndirectLighting.isEnabled == false && mmLightmap.isEnabled == false)
                            {
                                _colors[vertexIndex] = mmSurfaceInfo.defaultColor;
                                continue;
                            }
                        }
                    }

                    /// Tint Color
                    Color colorTint = Color.white;
                    // Each factor stays white when its pass is off; white also leaves colorTint
                    // unchanged under the multiplications below.
                    Color lightMapColor = Color.white;
                    Color indirectLightingColor = Color.white;
                    Color ambientOcclusionColor = Color.white;

                    #region Mesh Main Textures
                    if (mmMeshMainTexture.isEnabled)
                    {
                        if (mmMeshMainTexture.includeVertexColor)
                        {
                            Color vert = _vertexColors[vertexIndex];
                            // Alpha is forced to 1 so vertex colour tints only RGB; vertex alpha
                            // is read separately by the blend and alpha modes.
                            vert.a = 1;

                            colorTint *= vert;
                        }
                        if (!string.IsNullOrEmpty(mmMeshMainTexture.colorName))
                        {
                            if (perSubMeshData[i].tintColor == true)
                            {
                                // tintColors is indexed by submesh, so each submesh can carry its
                                // own tint.
                                colorTint *= tintColors[i];
                            }
                        }

                        /// Process Main texture
                        if (perSubMeshData[i].mainTexture == true)
                        {
                            // Texture coordinates are scale times UV plus offset. For example,
                            // scale (2,2), UV (0.25,0.5) and offset (0.1,0) give (0.6,1.0).
                            // GetPixelBilinear takes normalised coordinates and needs a readable
                            // texture.
                            Vector2 uv = Vector2.Scale(mainTextures_Scale[mainTexturesIDs[i]], meshMainTextureUV[vertexIndex]) + mainTextures_Offset[mainTexturesIDs[i]];
                            Color color = mainTextures[mainTexturesIDs[i]].GetPixelBilinear(uv.x, uv.y);
                            // The main texture's alpha is saved before blending, because the blend
                            // and alpha modes below need its unblended value.
                            float alpha = color.a;

                            Color secondTextureColor = Color.clear;
                            float secondTextureAlpha = 0;

                            /// Process Second texture
                            if (!string.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name))
                            {
                                if (perSubMeshData[i].secondTexture == true)
                                {
                                    uv = Vector2.Scale(secondTextures_Scale[secondTexturesIDs[i]], meshSecondTextureUV[vertexIndex]) + secondTextures_Offset[secondTexturesIDs[i]];
                                    secondTextureColor = secondTextures[secondTexturesIDs[i]].GetPixelBilinear(uv.x, uv.y);

                                    // Second alpha is kept apart as well, since blending
                                    // overwrites color.
                                    secondTextureAlpha = secondTextureColor.a;

                                    // Color arithmetic is per component, so Add, Multiply and
                                    // Detail also change color.a, which the alpha switch below
                                    // then replaces or adjusts. Detail doubles the second texture,
                                    // so a 0.5 grey multiplies by 1 and leaves the main colour
                                    // unchanged.
                                    switch (mmMeshMainTexture.texture_2_blendType)
                                    {
                                        case MMData_MeshTextureAndColor.BLEND_TYPE.Add:
                                            color += secondTextureColor;
                                            break;
                                        case MMData_MeshTextureAndColor.BLEND_TYPE.Multiply:
                                            color *= secondTextureColor;
                                            break;
                                        case MMData_MeshTextureAndColor.BLEND_TYPE.Decal:
                                            // Decal shows the second texture where it is opaque:
                                            // with second alpha 0.25 the result is 75% main and
                                            // 25% second.
                                            color = Color.Lerp(color, secondTextureColor, secondTextureColor.a);
                                            break;
                                        case MMData_MeshTextureAndColor.BLEND_TYPE.Detail:
                                            color *= (secondTextureColor * 2f);
                                            break;
                                        case MMData_MeshTextureAndColor.BLEND_TYPE.MainTextureAlpha:
                                            // The two MainTextureAlpha modes pick a side by the
                                            // main alpha: in the plain mode alpha 1 keeps the main
                                            // colour, in the Invert mode it takes the second.
                                            color = Color.Lerp(secondTextureColor, color, alpha);
                                            break;
                                        case MMData_MeshTextureAndColor.BLEND_TYPE.MainTextureAlphaInvert:
                                            color = Color.Lerp(color, secondTextureColor, alpha);
                                            break;
                                        case MMData_MeshTextureAndColor.BLEND_TYPE.SecondTextureAlpha:
                                            color = Color.Lerp(color, secondTextureColor, secondTextureAlpha);
                                            break;
                                        case MMData_MeshTextureAndColor.BLEND_TYPE.SecondTextureAlphaInvert:
                                            color = Color.Lerp(secondTextureColor, color, secondTextureAlpha);
                                            break;
                                        case MMData_MeshTextureAndColor.BLEND_TYPE.VertexColorAlpha:
                                            // With the white fallback for missing vertex colours,
                                            // vertex alpha is 1, so this mode shows only the
                                            // second texture.
                                            color = Color.Lerp(color, secondTextureColor, _vertexColors[vertexIndex].a);
                                            break;
                                        case MMData_MeshTextureAndColor.BLEND_TYPE.VertexColorAlphaInvert:
                                            color = Color.Lerp(secondTextureColor, color, _vertexColors[vertexIndex].a);
                                            break;
                                        default: break;
                                    }
                                }
                            }

                            // Modes that need a second texture give 0 when it was not sampled for
                            // this submesh (1 for BlendMultiply), and BlendDecal then keeps the
                            // alpha from blending. An unlisted value also keeps that alpha.
                            switch (mmMeshMainTexture.alpha)
                            {
                                case MMData_MeshTextureAndColor.ALPHA.One:
                                    color.a = 1;
                                    break;
                                case MMData_MeshTextureAndColor.ALPHA.Zero:
                                    color.a = 0;
                                    break;
                                case MMData_MeshTextureAndColor.ALPHA.MainTextureAlpha:
                                    color.a = alpha;
                                    break;
                                case MMData_MeshTextureAndColor.ALPHA.MainTextureAlphaInvert:
                                    color.a = 1f - alpha;
                                    break;
                                case MMData_MeshTextureAndColor.ALPHA.SeconTextureAlpha:
                                    // For example, second alpha 0.8 gives 0.8 here and 0.2 in the
                                    // Invert mode.
                                    color.a = (!string.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name) && perSubMeshData[i].secondTexture) == true ? secondTextureAlpha : 0;
                                    break;
                                case MMData_MeshTextureAndColor.ALPHA.SeconTextureAlphaInvert:
                                    color.a = (!string.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name) && perSubMeshData[i].secondTexture) == true ? 1f - secondTextureAlpha : 0;
                                    break;
                                case MMData_MeshTextureAndColor.ALPHA.BlendAdd:
                                    color.a += (!string.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name) && perSubMeshData[i].secondTexture) == true ? secondTextureAlpha : 0;
                                    break;
                                case MMData_MeshTextureAndColor.ALPHA.BlendMultiply:
                                    color.a *= (!string.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name) && perSubMeshData[i].secondTexture) == true ? secondTextureAlpha : 1;
                                    break; 
                                case MMData_MeshTextureAndColor.ALPHA.BlendDecal:
                                    if (!string.IsNullOrEmpty(mmMeshMainTexture.texture_2_Name) && perSubMeshData[i].secondTexture)
                                    {
                                        // Lerping by the second alpha itself: main 0.2 and second
                                        // 0.5 give 0.2 + (0.5 − 0.2) × 0.5 = 0.35.
                                        color.a = Mathf.Lerp(alpha, secondTextureAlpha, secondTextureAlpha);
                                    }
                                    break;
                                case MMData_MeshTextureAndColor.ALPHA.VertexAlpha:
                                    color.a = _vertexColors[vertexIndex].a;
                                    break;
                                case MMData_MeshTextureAndColor.ALPHA.VertexAlphaInvert:
                                    color.a = 1 - _vertexColors[vertexIndex].a;
                                    break;
                            }


                            // The textured colour multiplies the vertex colour and tint gathered
                            // above.
                            colorTint *= color;
                        }
                    }

                    #endregion


                    #region Process Lightmap
                    if (mmLightmap.isEnabled)
                    {
                        // lightMapTextureOffset holds scale in x and y and offset in z and w. For
                        // example, scale (0.5,0.5), offset (0.5,0) and UV (0.2,0.4) sample at
                        // (0.6,0.2).
                        Color encodedLightMap = lightMapTexture.GetPixelBilinear(lightMapTextureOffset.x * lightMapUV[vertexIndex].x + lightMapTextureOffset.z, lightMapTextureOffset.y * lightMapUV[vertexIndex].y + lightMapTextureOffset.w);
                        // The sampled texel is converted by DecodeLightmap before use as a colour
                        // factor.
                        lightMapColor = DecodeLightmap(encodedLightMap);
                    }
                    #endregion

                    #region Process Indirect Lighting
                    if (mmIndirectLighting.isEnabled)
                    {
                        // The precomputed arrays are indexed by vertex, so a vertex shared by
                        // several triangles reads the same value each time.
                        indirectLightingColor = _colorsIndirectLighting[vertexIndex];
                    }
                    #endregion


                    #region Process Ambient Occlusion
                    if (mmAmbientOcclusion.isEnabled)
                    {
                        ambientOcclusionColor = _colorsAmbientOcclusion[vertexIndex];
                    }
                    #endregion



                    /// Set value
                    _colors[vertexIndex] = GetShaderColor(ref colorTint, ref lightMapColor, ref indirectLightingColor, ref ambientOcclusionColor);
                }
            }


            /// Apply displace in color
            if (mmMeshDisplace.isEnabled)
            {
                // Displace is applied after the main loop so it scales the finished colours, and
                // only on submeshes whose displace flag is set.
                if (mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.SaveToColor || mmMeshDisplace.saveType == MMData_MeshDisplace.SAVE_TYPE.DisplaceVertexAndSaveToColor)
                {
                    // Marks vertices already scaled. Without it, a vertex shared by three
                    // triangles would be multiplied three times, for example 0.5 becoming 0.125.
                    int[] processedVertices = new int[meshNew.vertexCount];

                    for (int n = 0; n < meshNew.subMeshCount; n++)
                    {
                        int[] vertexIndexesPerSubMesh = meshNew.GetTriangles(n);

                        if(perSubMeshData[n].displace == true)
                        {
                            for (int i = 0; i < vertexIndexesPerSubMesh.Length; i++)
                            {
                                int vertexIndex = vertexIndexesPerSubMesh[i];

                                if (processedVertices[vertexIndex] == 0)
                                {
                                    // Normalised by the strongest value, as GenerateFlat does, so 1 is the
                                    // strongest displace whatever the strength.
                                    float displaceValue = _displaceValues[vertexIndex] / strongestDisplace;

                                    // The RGB channel scales RGB by the displace value. The A
                                    // channel scales only alpha.
                                    if (mmMeshDisplace.saveChannel == MMData_MeshDisplace.SAVE_CHANNEL.RGB)
                                    {
                                        // Displace multiplies the colour already computed, so it
                                        // can only darken a vertex or lower its alpha.
                                        _colors[vertexIndex] *= new Color(displaceValue, displaceValue, displaceValue, 1);
                                    }
                                    else
                                    {
                                        // The A channel leaves RGB intact and multiplies only
                                        // alpha by the displace value.
                                        _colors[vertexIndex] *= new Color(1, 1, 1, displaceValue);
                                    }

                                    // Marking happens for every submesh in the loop, so a vertex
                                    // shared with a later submesh is not scaled again.
                                    processedVertices[vertexIndex] = 1;
                                }  
                            }
                        }
                    }
                }
            }


            #region Linear or Gamma space
            // Colours are composed as gamma values; in a linear project each is converted with
            // Color.linear, which leaves alpha unchanged.
            if (QualitySettings.activeColorSpace == ColorSpace.Linear)
            {
                for (int k = 0; k < _colors.Length; k++)
                {
                    _colors[k] = _colors[k].linear;
                }
            }
            #endregion


            /// Set colors to new mesh
            meshNew.colors = _colors;


            #region Clamp SubMeshes to One
            // Merging runs only when there is more than one submesh; RemoveSubMeshes takes the
            // mesh by ref.
            if (mmSurfaceInfo.forceOneSubMaterial && meshNew.subMeshCount > 1)
            {
                RemoveSubMeshes(ref meshNew);
            }
            #endregion


            #region Options
            // mmOptimize is null-checked, unlike the other settings used here. Each save flag left
            // false removes a channel from the result.
            if(mmOptimize != null && mmOptimize.isEnabled)
            {
                if(!mmOptimize.saveUV)
                {
                    meshNew.uv = null;
                }
                if (!mmOptimize.saveUV2)
                {
                    meshNew.uv2 = null;
                }
                if (!mmOptimize.saveNormal)
                {
                    meshNew.normals = null;
                }
                if(!mmOptimize.saveTangent)
                {
                    meshNew.tangents = null;
                }
                // Clearing colours here discards the colours just baked above.
                if(!mmOptimize.saveColor)
                {
                    meshNew.colors = null;
                }
                if(!mmOptimize.saveSkin)
                {
                    // Skin data goes as a pair: bind poses and bone weights are removed together.
                    meshNew.bindposes = null;
                    meshNew.boneWeights = null;
                }
            }
            #endregion

            /// Clear unusable references
            Cleanup();

            return meshNew;
        }

    }
}
