using System;
using UnityEngine;

namespace ZennoLors.MeshMaterializer
{
    /// <summary>
    /// Ambient occlusion settings. A new instance is disabled; once enabled it casts 64 rays of
    /// range 1 with intensity 1 and power 1, shades toward black and saves to RGB, with no dirt
    /// texture, no smoothing and smooth sampling.
    /// </summary>
    [Serializable]
    public class MMData_AmbientOcclusion
    {
        //ENUM
        #region ENUM
        public enum SOLVER { Raycast, OcclusionRender }
        public enum SAVE_CHANNEL { RGB, A }
        public enum SAMPLING_TYPE { Smooth, Flat }
        #endregion



        //DATA
        #region DATA
        public bool isEnabled;

        //SOLVER
        public SOLVER solver;
        public int rayCount;
        public float range;

        //SHADING
        public float intensity;
        public float power;
        public Color shadowColor;

        //DIRT TEXTURE
        public bool useDirtTexture;
        public Texture2D dirtTexture;
        public float dirtTextureUVScale;
        public bool dirtTextureMaskWithAlpha;

        //SMOOTH
        public bool useSmooth;
        public float smoothRadius;

        //BLUR
        public bool useBlur;

        //SAVE
        public SAVE_CHANNEL saveChannel;

        //SAMPLING
        public SAMPLING_TYPE samplingType;
        #endregion



        //CTOR
        #region CTOR
        public MMData_AmbientOcclusion()
        {
            isEnabled = false;
            solver = SOLVER.Raycast;
            rayCount = 64;
            range = 1f;
            intensity = 1f;
            power = 1f;
            shadowColor = Color.black;
            useDirtTexture = false;
            dirtTexture = null;
            dirtTextureUVScale = 1f;
            dirtTextureMaskWithAlpha = false;
            useSmooth = false;
            smoothRadius = 0.1f;
            useBlur = false;
            saveChannel = SAVE_CHANNEL.RGB;
            samplingType = SAMPLING_TYPE.Smooth;
        }

        public MMData_AmbientOcclusion(MMData_AmbientOcclusion _right)
        {
            // Every field is copied as it is; the dirt texture is shared, not duplicated.
            isEnabled = _right.isEnabled;
            solver = _right.solver;
            rayCount = _right.rayCount;
            range = _right.range;
            intensity = _right.intensity;
            power = _right.power;
            shadowColor = _right.shadowColor;
            useDirtTexture = _right.useDirtTexture;
            dirtTexture = _right.dirtTexture;
            dirtTextureUVScale = _right.dirtTextureUVScale;
            dirtTextureMaskWithAlpha = _right.dirtTextureMaskWithAlpha;
            useSmooth = _right.useSmooth;
            smoothRadius = _right.smoothRadius;
            useBlur = _right.useBlur;
            saveChannel = _right.saveChannel;
            samplingType = _right.samplingType;
        }
        #endregion



        //PUBLIC STATIC
        #region PUBLIC STATIC
        /// <summary>
        /// The smallest range the raycast solver accepts. Smaller ranges are raised to it, and
        /// hits at or closer than this distance are ignored.
        /// </summary>
        public static float GetMinRange()
        {
            return 0.01f;
        }
        #endregion
    }
}
