/*
 * Holds the choices for turning a material's colour and textures into vertex colours: the tint
 * property name; two texture slots, each with its own UV set, mipmap and blur options; how the
 * second texture blends with the first; whether vertex colour is included; where alpha comes from;
 * and how sampling is done. Fields are public and serialized and are set directly by the caller,
 * as the example program does. The copy constructor gives an independent instance that can be
 * changed without touching the source.
 */
using System;

namespace ZennoLors.MeshMaterializer
{
    /// <summary>
    /// Material colour and texture settings. A new instance is enabled and reads the material's
    /// "_Color" tint and its "_MainTex" texture on the first UV set, with no second texture, no
    /// vertex colour and alpha 1.
    /// </summary>
    [Serializable]
    public class MMData_MeshTextureAndColor
    {
        //ENUM
        #region ENUM
        public enum UV_SET { UV, UV1, UV2, UV3 }
        /// <summary>
        /// Used only by texture_2_blendType.
        /// </summary>
        public enum BLEND_TYPE { Add, Multiply, Decal, Detail, MainTextureAlpha, MainTextureAlphaInvert, SecondTextureAlpha, SecondTextureAlphaInvert, VertexColorAlpha, VertexColorAlphaInvert }
        /// <summary>
        /// Used only by the alpha field; it picks the source of the output alpha, from a constant,
        /// either texture, a blend result or the vertex colour.
        /// </summary>
        public enum ALPHA { One, Zero, MainTextureAlpha, MainTextureAlphaInvert, SeconTextureAlpha, SeconTextureAlphaInvert, BlendAdd, BlendMultiply, BlendDecal, VertexAlpha, VertexAlphaInvert }
        /// <summary>
        /// Member names match MMData_Lightmap.SAMPLING_TYPE and
        /// MMData_TerrainTexture.SAMPLING_TYPE, but each is a separate type, so values cannot be
        /// assigned across them without a cast.
        /// </summary>
        public enum SAMPLING_TYPE { Smooth, FlatHard, FlatSmooth, FlatSmoother }
        #endregion



        //DATA
        #region DATA
        public bool isEnabled;

        //COLOR
        public string colorName;

        //TEXTURE 1
        public string texture_1_Name;
        /// <summary>
        /// UV through UV3 have values 0 to 3.
        /// </summary>
        public UV_SET texture_1_UVSet;
        public bool texture_1_useMipmap;
        public float texture_1_mipmapBias;
        public bool texture_1_useBlur;
        public float texture_1_blurAmount;
        public int texture_1_blurDownSample;

        //TEXTURE 2
        public string texture_2_Name;
        public UV_SET texture_2_UVSet;
        public bool texture_2_useMipmap;
        public float texture_2_mipmapBias;
        public bool texture_2_useBlur;
        public float texture_2_blurAmount;
        public int texture_2_blurDownSample;
        public BLEND_TYPE texture_2_blendType;

        //VERTEX COLOR
        public bool includeVertexColor;

        //ALPHA
        public ALPHA alpha;

        //SAMPLING
        public SAMPLING_TYPE samplingType;
        #endregion



        //CTOR
        #region CTOR
        public MMData_MeshTextureAndColor()
        {
            // Unlike the lightmap, indirect lighting, ambient occlusion, displace and optimize
            // settings, this step starts enabled, so a caller gets the texture and tint without
            // turning anything on.
            isEnabled = true;

            colorName = "_Color";

            texture_1_Name = "_MainTex";
            texture_1_UVSet = UV_SET.UV;
            texture_1_useMipmap = false;
            texture_1_mipmapBias = 0.5f;
            texture_1_useBlur = false;
            texture_1_blurAmount = 1f;
            texture_1_blurDownSample = 0;

            // An empty name means no second texture.
            texture_2_Name = string.Empty;
            texture_2_UVSet = UV_SET.UV;
            texture_2_useMipmap = false;
            texture_2_mipmapBias = 0.5f;
            texture_2_useBlur = false;
            texture_2_blurAmount = 1f;
            texture_2_blurDownSample = 0;
            // This is the blend type in effect when only texture_2_Name is filled in.
            texture_2_blendType = BLEND_TYPE.Multiply;

            // Off by default; the example program turns it on to see per-vertex colours.
            includeVertexColor = false;
            alpha = ALPHA.One;
            samplingType = SAMPLING_TYPE.Smooth;
        }

        /// <summary>
        /// _right must not be null; reading its first field would throw a NullReferenceException.
        /// </summary>
        public MMData_MeshTextureAndColor(MMData_MeshTextureAndColor _right)
        {
            // Every field is copied as it is.
            isEnabled = _right.isEnabled;

            // The name strings are shared references, but .NET strings are immutable, so assigning
            // a new name on one instance leaves the other as it was.
            colorName = _right.colorName;

            texture_1_Name = _right.texture_1_Name;
            texture_1_UVSet = _right.texture_1_UVSet;
            texture_1_useMipmap = _right.texture_1_useMipmap;
            texture_1_mipmapBias = _right.texture_1_mipmapBias;
            texture_1_useBlur = _right.texture_1_useBlur;
            texture_1_blurAmount = _right.texture_1_blurAmount;
            texture_1_blurDownSample = _right.texture_1_blurDownSample;

            texture_2_Name = _right.texture_2_Name;
            texture_2_UVSet = _right.texture_2_UVSet;
            texture_2_useMipmap = _right.texture_2_useMipmap;
            texture_2_mipmapBias = _right.texture_2_mipmapBias;
            texture_2_useBlur = _right.texture_2_useBlur;
            texture_2_blurAmount = _right.texture_2_blurAmount;
            texture_2_blurDownSample = _right.texture_2_blurDownSample;
            texture_2_blendType = _right.texture_2_blendType;

            includeVertexColor = _right.includeVertexColor;
            alpha = _right.alpha;
            samplingType = _right.samplingType;
        }
        #endregion
    }
}
