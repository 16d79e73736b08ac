using System.Collections.Generic;
using UnityEngine;
using ZennoLors.MeshMaterializer.ColorAdjustment;
using ZennoLors.MeshMaterializer.Internal;

namespace ZennoLors.MeshMaterializer
{
    public static partial class MMGenerator
    {
        //CONVERTION INFO
        public enum CONVERTION_INFO
        {
            //OK
            Ok = 0,

            //Invalid Renderer error
            Renderer_Is_Not_Valid = 1,

            //Mesh errors
            Mesh_Is_Null = 2,
            /// <summary>
            /// Each code carries an explicit number, so moving or adding an entry never changes the
            /// value of an existing code.
            /// </summary>
            Vertex_Count_Limit_21666_Exceeded = 3,
            Mesh_Is_Not_Readable = 4,
            Mesh_Has_No_UV = 5,
            Mesh_Has_No_UV1 = 6,
            Mesh_Has_No_UV2 = 7,
            Mesh_Has_No_UV3 = 8,

            //Material errors
            Material_Is_Null = 9,
            Difference_Between_Submesh_And_Material_Count = 10,
            Material_Has_No_Variable_Color = 11,
            Material_Has_No_Variable_Texture = 12,


            #region TEXTURE_1
            Mesh_Texture_1_Is_Null = 13,
            Mesh_Texture_1_Is_Not_Readable = 14,
            Mesh_Texture_1_Has_No_Mipmaps = 15,
            #endregion

            #region TEXTURE_2
            Mesh_Texture_2_Is_Null = 16,
            Mesh_Texture_2_Is_Not_Readable = 17,
            Mesh_Texture_2_Has_No_Mipmaps = 18,
            #endregion

            #region DISPLACE
            Displace_Texture_Is_Null = 19,
            Displace_Texture_Is_Not_Readable = 20,
            Displace_Texture_Has_No_Mipmaps = 21,
            #endregion

            #region MATERIAL_OPTIONS
            Invalid_Vertex_Color = 22,
            #endregion

            #region LIGHTMAP
            Invalid_Lightmap_Index = 23,
            Lightmap_Texture_Is_Null = 24,
            Lightmap_Is_Not_Readable = 25,
            Lightmap_Has_No_Mipmaps = 26,
            Mesh_uv2_Has_Problems = 27,
            #endregion

            #region CUBEMAP
            Invalid_Cubemap = 28,
            Cubemap_Is_Not_Readable = 29,
            #endregion

            //Normals
            Mesh_Has_No_Normals = 30,


            #region DIRT_MAP
            /// <summary>
            /// Numbering here runs opposite to declaration order: not-readable is 31 and null is
            /// 32.
            /// </summary>
            Dirt_Texture_Is_Not_Readable = 31,
            Dirt_Texture_Is_Null = 32,
            #endregion


            //TerrainToMesh errors
            TerrainToMesh_Is_Not_Active = 33,


            //Terrain errors
            Terrain_Is_Not_Valid = 34,
            Terrain_Has_No_Textures = 35,

            #region SPLAT_MAP
            Terrain_Splatmap_Is_Null = 36,
            Terrain_Splatmap_Is_Not_Readable = 37,
            Terrain_Splatmap_Has_No_Mipmaps = 38,
            #endregion


            #region TERRAIN_LIGHTMAP
            Terrain_Invalid_Lightmap_Index = 39,
            Terrain_Lightmap_Is_Not_Readable = 40,
            #endregion


            Procedural_Material_Is_Not_Readable = 41,
            Procedural_Material_Has_Unsupported_Format = 42,


            Target_Device_Has_No_Support_Of_RenderTextures = 43,

            
            #region Ambient Occlusion
            Missing_Ambient_Occlusion_Shader = 44,

            /// <summary>
            /// This is the last code and has no trailing comma, so a new code added after it needs
            /// a comma here and the next free number, 46.
            /// </summary>
            Missing_Blur_Shader = 45
            #endregion
        }

        public delegate void ProgressFunction(string _name, float _value);




        //HELPERS - NAMES AND CHECKS
        #region HELPERS_CHECKS
        private static string CorrectName(string _name)
        {
            if (string.IsNullOrEmpty(_name)) return _name;

            // The characters that no file system accepts in a file name; each becomes '_', so the
            // length stays the same. Example: "Rock:01/LOD?" gives "Rock_01_LOD_".
            char[] invalidChars = new char[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

            char[] chars = _name.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (System.Array.IndexOf(invalidChars, chars[i]) >= 0)
                {
                    chars[i] = '_';
                }
            }

            return new string(chars);
        }

        private static bool IsTextureReadable(Texture _texture)
        {
            // Takes the base class so Texture2D and Cubemap share one check.
            return _texture != null && _texture.isReadable;
        }

        private static bool TextureCanBeBaked(Texture2D _texture, Mesh _mesh)
        {
            // The dirt texture is read with the first UV set, so it needs one uv per vertex.
            if (IsTextureReadable(_texture) == false) return false;
            if (_mesh == null) return false;

            Vector2[] uv = _mesh.uv;
            return uv != null && uv.Length == _mesh.vertexCount;
        }
        #endregion




        //HELPERS - COLOR
        #region HELPERS_COLOR
        private static Color GetShaderColor(ref Color _color, ref Color _lightmap, ref Color _indirect, ref Color _ao)
        {
            // Every layer multiplies, so a layer left white changes nothing.
            return _color * _lightmap * _indirect * _ao;
        }

        private static Color DecodeLightmap(Color _color)
        {
            // Lightmap texels are RGBM in gamma space: alpha is a multiplier for rgb over a range
            // of 5. Example: (0.4, 0.2, 0.1, 0.5) gives (1, 0.5, 0.25, 1). The result stays in
            // gamma space; the generators make colours linear once, at the end.
            const float rgbmRange = 5f;
            float multiplier = rgbmRange * _color.a;

            return new Color(_color.r * multiplier, _color.g * multiplier, _color.b * multiplier, 1f);
        }

        private static void GetSampledColor(int _samplingType, Color _c1, Color _c2, Color _c3, out Color _o1, out Color _o2, out Color _o3)
        {
            // 0 (Smooth) keeps each corner's own colour; every flat type gives the triangle mean.
            if (_samplingType == 0)
            {
                _o1 = _c1;
                _o2 = _c2;
                _o3 = _c3;
                return;
            }

            Color mean = (_c1 + _c2 + _c3) / 3f;
            _o1 = _o2 = _o3 = mean;
        }

        private static void GetSampledTexture(int _samplingType, Texture2D _texture, Vector2 _uv1, Vector2 _uv2, Vector2 _uv3, out Color _c1, out Color _c2, out Color _c3)
        {
            // The types are numbered as the SAMPLING_TYPE enums: 0 Smooth, 1 FlatHard,
            // 2 FlatSmooth, 3 FlatSmoother. Only the samples a type needs are read.
            switch (_samplingType)
            {
                case 1:
                    {
                        // FlatHard: one sample at the centroid for the whole triangle.
                        Vector2 centerUV = (_uv1 + _uv2 + _uv3) / 3f;
                        _c1 = _c2 = _c3 = _texture.GetPixelBilinear(centerUV.x, centerUV.y);
                    }
                    break;

                case 2:
                    {
                        // FlatSmooth: the mean of the three corner samples.
                        Color mean = (_texture.GetPixelBilinear(_uv1.x, _uv1.y) + _texture.GetPixelBilinear(_uv2.x, _uv2.y) + _texture.GetPixelBilinear(_uv3.x, _uv3.y)) / 3f;
                        _c1 = _c2 = _c3 = mean;
                    }
                    break;

                case 3:
                    {
                        // FlatSmoother: the corner samples and the centroid sample weigh the
                        // same, as in GenerateTerrainFinalChunks. Example: corners 0, 0, 0.6 and
                        // centroid 0.2 give 0.2.
                        Vector2 centerUV = (_uv1 + _uv2 + _uv3) / 3f;
                        Color mean = (_texture.GetPixelBilinear(_uv1.x, _uv1.y) + _texture.GetPixelBilinear(_uv2.x, _uv2.y) + _texture.GetPixelBilinear(_uv3.x, _uv3.y) + _texture.GetPixelBilinear(centerUV.x, centerUV.y)) / 4f;
                        _c1 = _c2 = _c3 = mean;
                    }
                    break;

                default:
                    // Smooth: each corner at its own UV.
                    _c1 = _texture.GetPixelBilinear(_uv1.x, _uv1.y);
                    _c2 = _texture.GetPixelBilinear(_uv2.x, _uv2.y);
                    _c3 = _texture.GetPixelBilinear(_uv3.x, _uv3.y);
                    break;
            }
        }
        #endregion




        //HELPERS - TEXTURES
        #region HELPERS_TEXTURES
        // A normal goes to world space through the inverse scale before the rotation, so it stays
        // perpendicular to a surface scaled differently per axis.
        private static Vector3 NormalToWorld(Transform _transform, Vector3 _normal)
        {
            Vector3 scale = _transform.lossyScale;
            return _transform.TransformDirection(new Vector3(_normal.x / scale.x, _normal.y / scale.y, _normal.z / scale.z)).normalized;
        }

        // The slot already holding _texture with the same scale and offset, or -1.
        private static int FindSharedTexture(List<Texture2D> _textures, List<Vector2> _scale, List<Vector2> _offset, Texture2D _texture, Vector2 _textureScale, Vector2 _textureOffset)
        {
            for (int i = 0; i < _textures.Count; i++)
            {
                if (_textures[i] == _texture && _scale[i].Equals(_textureScale) && _offset[i].Equals(_textureOffset)) return i;
            }
            return -1;
        }

        private static Texture2D GetTextureByMipmap(Texture2D _texture, int _level)
        {
            // The level is kept inside the mip chain, so a request past the last level reads
            // the last one.
            int level = Mathf.Clamp(_level, 0, _texture.mipmapCount - 1);

            int width = Mathf.Max(1, _texture.width >> level);
            int height = Mathf.Max(1, _texture.height >> level);

            // No mip chain: the copy is only sampled at its own level, and stays readable.
            Texture2D mipTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            mipTexture.name = _texture.name;
            mipTexture.SetPixels(_texture.GetPixels(level));
            mipTexture.Apply();

            mipTexture.wrapMode = _texture.wrapMode;

            return mipTexture;
        }

        private static Cubemap GetTextureByMipmap(Cubemap _cubemap, int _level)
        {
            int level = Mathf.Clamp(_level, 0, _cubemap.mipmapCount - 1);
            int size = Mathf.Max(1, _cubemap.width >> level);

            Cubemap mipCubemap = new Cubemap(size, TextureFormat.RGBA32, false);
            mipCubemap.name = _cubemap.name;

            CubemapFace[] faces = new CubemapFace[] { CubemapFace.PositiveX, CubemapFace.NegativeX, CubemapFace.PositiveY, CubemapFace.NegativeY, CubemapFace.PositiveZ, CubemapFace.NegativeZ };
            for (int i = 0; i < faces.Length; i++)
            {
                mipCubemap.SetPixels(_cubemap.GetPixels(faces[i], level), faces[i], 0);
            }
            mipCubemap.Apply();

            return mipCubemap;
        }

        private static void TryProceduralMaterial(Material _material, string _propertyName, ref Texture2D _texture)
        {
            // Only a procedural (substance) material can hold a texture that is not a Texture2D
            // and still be read; any other material leaves _texture as it is.
            ProceduralMaterial proceduralMaterial = _material as ProceduralMaterial;
            if (proceduralMaterial == null) return;

            ProceduralTexture proceduralTexture = _material.GetTexture(_propertyName) as ProceduralTexture;
            if (proceduralTexture == null) return;

            if (proceduralMaterial.isReadable == false)
            {
                buildInfo.Add(CONVERTION_INFO.Procedural_Material_Is_Not_Readable);
                buildInfoFull.Add("(" + renderer.name + ") material (" + _material.name + ") is not readable. Texture parameter (" + _propertyName + ") will not be baked.\nThe procedural material must have the Read/Write Enabled flag set in the import settings.");

                _texture = null;
                return;
            }

            // GetPixels32 answers only for these two formats.
            if (proceduralTexture.format != TextureFormat.ARGB32 && proceduralTexture.format != TextureFormat.RGBA32)
            {
                buildInfo.Add(CONVERTION_INFO.Procedural_Material_Has_Unsupported_Format);
                buildInfoFull.Add("(" + renderer.name + ") material (" + _material.name + ") texture parameter (" + _propertyName + ") has unsupported format (" + proceduralTexture.format + "). Texture will not be baked.\nThe procedural material must use the RAW (ARGB32 or RGBA32) format.");

                _texture = null;
                return;
            }

            int width = proceduralTexture.width;
            int height = proceduralTexture.height;

            // The copy gets a mip chain, so the mipmap options work on it as on an imported
            // texture.
            Texture2D copy = new Texture2D(width, height, TextureFormat.RGBA32, true);
            copy.name = proceduralTexture.name;
            copy.SetPixels32(proceduralTexture.GetPixels32(0, 0, width, height));
            copy.Apply();

            copy.wrapMode = proceduralTexture.wrapMode;

            _texture = copy;
        }

        private static void BlurTexture(Texture2D _source, float _blurAmount, int _blurDownSample, ref Texture2D _result)
        {
            // The shader does the blur; downsampling the target widens it further and makes it
            // cheaper. Example: 512 x 256 with downsample 2 renders into 128 x 64.
            Material blurMaterial = new Material(Shader.Find("Hidden/ZennoLors/Mesh Materializer/Blur"));
            blurMaterial.hideFlags = HideFlags.HideAndDontSave;
            blurMaterial.SetFloat("_BlurAmount", _blurAmount);

            int downSample = Mathf.Max(0, _blurDownSample);
            int width = Mathf.Max(1, _source.width >> downSample);
            int height = Mathf.Max(1, _source.height >> downSample);

            RenderTexture renderTexture = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32);
            RenderTexture lastActiveTexture = RenderTexture.active;

            Graphics.Blit(_source, renderTexture, blurMaterial);

            // ReadPixels copies from the active render texture.
            RenderTexture.active = renderTexture;

            _result = new Texture2D(width, height, TextureFormat.RGBA32, false);
            _result.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            _result.Apply();

            RenderTexture.active = lastActiveTexture;

            renderTexture.Release();
            Object.DestroyImmediate(renderTexture);
            Object.DestroyImmediate(blurMaterial);
        }
        #endregion




        //HELPERS - AMBIENT OCCLUSION
        #region HELPERS_AMBIENT_OCCLUSION
        private static float[] GenerateMeshAO_OcclusionRender(Mesh _mesh, Transform _transform, MMData_AmbientOcclusion _mmAmbientOcclusion)
        {
            // A camera on each vertex looks along its normal at the working mesh, which the AO
            // shader draws darker the nearer it is. The background is white, so the mean of the
            // image is 1 where nothing lies within range.
            float range = _mmAmbientOcclusion.range;
            if (range < MMData_AmbientOcclusion.GetMinRange()) { range = MMData_AmbientOcclusion.GetMinRange(); }

            Vector3[] meshVertices = _mesh.vertices;
            bool normalRecalculated = false;
            if (_mesh.normals == null || _mesh.normals.Length != _mesh.vertexCount) { _mesh.RecalculateNormals(); normalRecalculated = true; }
            Vector3[] meshNormals = _mesh.normals;

            float[] aoValues = new float[_mesh.vertexCount];

            // The working mesh and the camera share a layer that the source object is not on, so
            // the camera draws only this mesh and not the source object standing at the same
            // place with its own materials.
            const int occlusionLayer = 31;

            // Material for the working mesh
            Material aoMaterial = new Material(Shader.Find("Hidden/ZennoLors/Per-Vertex Ambient Occlusion"));
            aoMaterial.hideFlags = HideFlags.HideAndDontSave;
            aoMaterial.SetFloat("_Range", range);

            Material[] aoMaterials = new Material[Mathf.Max(1, _mesh.subMeshCount)];
            for (int i = 0; i < aoMaterials.Length; i++) { aoMaterials[i] = aoMaterial; }

            // Temporary object showing the working mesh where the source object stands
            GameObject meshGO = new GameObject("occlusionMeshGO");
            meshGO.hideFlags = HideFlags.HideAndDontSave;
            meshGO.layer = occlusionLayer;
            meshGO.transform.position = _transform.position;
            meshGO.transform.rotation = _transform.rotation;
            meshGO.transform.localScale = _transform.localScale;

            MeshFilter meshFilter = meshGO.AddComponent<MeshFilter>();
            meshFilter.sharedMesh = _mesh;
            MeshRenderer meshRenderer = meshGO.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterials = aoMaterials;

            // Camera
            occlusionGO = new GameObject("occlusionGO");
            occlusionGO.hideFlags = HideFlags.HideAndDontSave;

            Camera occlusionCamera = occlusionGO.AddComponent<Camera>();
            occlusionCamera.enabled = false;

            OcclusionRenderCamera occlusionRenderCamera = occlusionCamera.gameObject.AddComponent<OcclusionRenderCamera>();

            occlusionCamera.clearFlags = CameraClearFlags.SolidColor;
            occlusionCamera.backgroundColor = Color.white;
            occlusionCamera.cullingMask = 1 << occlusionLayer;
            occlusionCamera.fieldOfView = 75;
            // Geometry beyond the AO range does not occlude, so it is clipped away.
            occlusionCamera.nearClipPlane = Mathf.Min(0.001f, range * 0.1f);
            occlusionCamera.farClipPlane = range;
            occlusionCamera.renderingPath = RenderingPath.Forward;
            occlusionCamera.aspect = 1;

            // Only the mean of the image is used, so a small target keeps the read-back cheap.
            RenderTexture renderTexture = new RenderTexture(32, 32, 16, RenderTextureFormat.ARGB32);
            RenderTexture lastActiveTexture = RenderTexture.active;

            try
            {
                RenderTexture.active = renderTexture;

                occlusionCamera.targetTexture = renderTexture;
                occlusionCamera.pixelRect = new Rect(0, 0, renderTexture.width, renderTexture.height);

                for (int i = 0; i < meshVertices.Length; i++)
                {
                    if (callback != null) { if (i % 100 == 0) { callback("Generating Ambient Occlusion ", (float)i / meshVertices.Length); } }

                    Vector3 vertexWorldSpace = _transform.TransformPoint(meshVertices[i]);
                    Vector3 normalWorldSpace = NormalToWorld(_transform, meshNormals[i]);

                    occlusionGO.transform.position = vertexWorldSpace;
                    occlusionGO.transform.LookAt(vertexWorldSpace + normalWorldSpace);

                    // Render() is synchronous: OnPostRender has stored the mean colour when it
                    // returns.
                    occlusionRenderCamera.isRendering = true;
                    occlusionCamera.Render();

                    aoValues[i] = occlusionRenderCamera.vertexAOValue.r;
                }
            }
            finally
            {
                // Reset camera
                RenderTexture.active = null;
                occlusionCamera.targetTexture = null;

                renderTexture.Release();
                Object.DestroyImmediate(renderTexture);

                // Restore lastActiveTexture
                RenderTexture.active = lastActiveTexture;

                // Destroy what this pass made; the mesh itself belongs to the caller
                meshFilter.sharedMesh = null;
                Object.DestroyImmediate(meshGO);
                Object.DestroyImmediate(aoMaterial);
                Object.DestroyImmediate(occlusionGO);
                occlusionGO = null;

                // Normals made only for this pass are cleared again, as GenerateMeshAO_RayCast
                // does.
                if (normalRecalculated) { _mesh.normals = null; }
            }

            return aoValues;
        }
        #endregion




        //HELPERS - CLEANUP
        #region HELPERS_CLEANUP
        private static void Cleanup()
        {
            // Drops every reference the conversion held, so no renderer, mesh, material texture
            // or callback is kept alive between calls. Nothing is destroyed: most of these belong
            // to the caller's scene and assets. buildInfo and buildInfoFull stay, because
            // GenerateMesh reads them after the generators have called this.
            renderer = null;
            origMesh = null;
            terrain = null;

            callback = null;

            //settings
            mmSurfaceInfo = null;
            mmMeshMainTexture = null;
            mmLightmap = null;
            mmIndirectLighting = null;
            mmAmbientOcclusion = null;
            mmMeshDisplace = null;
            mmOptimize = null;
            mmTerrainToMesh = null;
            mmTerrainTexture = null;

            //per submesh
            perSubMeshData = null;
            tintColors = null;

            //textures
            mainTextures = null;
            mainTextures_Scale = null;
            mainTextures_Offset = null;
            mainTexturesIDs = null;

            secondTextures = null;
            secondTextures_Scale = null;
            secondTextures_Offset = null;
            secondTexturesIDs = null;

            displaceTextures = null;
            displaceTextures_Scale = null;
            displaceTextures_Offset = null;
            displaceTexturesIDs = null;

            //lightmap
            lightMapTexture = null;
            lightMapTextureOffset = default(Vector4);

            //indirect lighting
            indirectLightingMipmapCube = null;

            //ambient occlusion
            aoDirtTextureCanBeBaked = false;
            terrainAmbientOcclusionTexture = null;

            //terrain
            splatmaps = null;
            splatmapSize = null;
            splatmapOffset = null;

            //render
            occlusionGO = null;
        }
        #endregion
    }


    #region PerSubMeshData
    /// <summary>
    /// Flags for one submesh covering tint colour, first texture, second texture and displace. A
    /// new instance has all four false, the same state DisableAll produces.
    /// </summary>
    class PerSubMeshData
    {
        //TINT COLOR
        public bool tintColor;

        //TEXTURE 1
        public bool mainTexture;

        //TEXTURE 2
        public bool secondTexture;

        //DISPLACE
        public bool displace;

        public void EnableAll()
        {
            // A chained assignment sets all four flags, so any new flag must be added here and in
            // DisableAll.
            tintColor = mainTexture = secondTexture = displace = true;
        }

        public void DisableAll()
        {
            tintColor = mainTexture = secondTexture = displace = false;
        }
    }
    #endregion
}
