using UnityEngine;
using ZennoLors.MeshMaterializer.ColorAdjustment;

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
    }


    #region PerSubMeshData
    /// <summary>
    /// Flags for one submesh covering tint colour, first texture, second texture and displace. A
    /// new instance has all four false, the same state DisableAll produces.
    /// </summary>
    class PerSubMeshData
    {
        //VERTEX COLOR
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
