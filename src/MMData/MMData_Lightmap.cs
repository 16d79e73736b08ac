using System;

namespace ZennoLors.MeshMaterializer
{
    /// <summary>
    /// Lightmap baking settings. A new instance is disabled; once enabled it reads the lightmap
    /// through uv2 only, with no mipmap, no blur and smooth sampling.
    /// </summary>
    [Serializable]
    public class MMData_Lightmap
    {
        //ENUM
        #region ENUM
        public enum SAMPLING_TYPE { Smooth, FlatHard, FlatSmooth, FlatSmoother }
        #endregion



        //DATA
        #region DATA
        public bool isEnabled;

        //UV
        public bool readLightmapUsingUV1;

        //MIPMAP
        public bool useMipmap;
        public float mipmapBias;

        //BLUR
        public bool useBlur;
        public float blurAmount;
        public int blurDownSample;

        //SAMPLING
        public SAMPLING_TYPE samplingType;
        #endregion



        //CTOR
        #region CTOR
        public MMData_Lightmap()
        {
            isEnabled = false;
            readLightmapUsingUV1 = false;
            useMipmap = false;
            mipmapBias = 0.5f;
            useBlur = false;
            blurAmount = 1f;
            blurDownSample = 0;
            samplingType = SAMPLING_TYPE.Smooth;
        }

        public MMData_Lightmap(MMData_Lightmap _right)
        {
            // Every field is copied as it is.
            isEnabled = _right.isEnabled;
            readLightmapUsingUV1 = _right.readLightmapUsingUV1;
            useMipmap = _right.useMipmap;
            mipmapBias = _right.mipmapBias;
            useBlur = _right.useBlur;
            blurAmount = _right.blurAmount;
            blurDownSample = _right.blurDownSample;
            samplingType = _right.samplingType;
        }
        #endregion
    }
}
