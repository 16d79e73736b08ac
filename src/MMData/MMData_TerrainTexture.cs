using System;

namespace ZennoLors.MeshMaterializer
{
    /// <summary>
    /// Terrain texture settings. A new instance is enabled, sets alpha to 1 and samples smoothly.
    /// TextureAlpha keeps the texture's alpha.
    /// </summary>
    [Serializable]
    public class MMData_TerrainTexture
    {
        //ENUM
        #region ENUM
        public enum ALPHA { TextureAlpha, TextureAlphaInvert, One, Zero }
        public enum SAMPLING_TYPE { Smooth, FlatHard, FlatSmooth, FlatSmoother }
        #endregion



        //DATA
        #region DATA
        public bool isEnabled;

        //ALPHA
        public ALPHA alpha;

        //SAMPLING
        public SAMPLING_TYPE samplingType;
        #endregion



        //CTOR
        #region CTOR
        public MMData_TerrainTexture()
        {
            isEnabled = true;
            alpha = ALPHA.One;
            samplingType = SAMPLING_TYPE.Smooth;
        }

        public MMData_TerrainTexture(MMData_TerrainTexture _right)
        {
            // Every field is copied as it is.
            isEnabled = _right.isEnabled;
            alpha = _right.alpha;
            samplingType = _right.samplingType;
        }
        #endregion
    }
}
