using System;
using UnityEngine;

namespace ZennoLors.MeshMaterializer
{
    /// <summary>
    /// Indirect (image based) lighting settings. A new instance is disabled; once enabled it
    /// lights with a white solid colour at intensity 1 and contrast 1, with no cube map and smooth
    /// sampling.
    /// </summary>
    [Serializable]
    public class MMData_IndirectLighting
    {
        //ENUM
        #region ENUM
        public enum SOLVER { SolidColor, CubeMap, SceneSkybox }
        public enum SAMPLING_TYPE { Smooth, Flat }
        #endregion



        //DATA
        #region DATA
        public bool isEnabled;

        //SOLVER
        public SOLVER solver;

        //COLOR
        public Color skyColor;
        public float intensity;
        public float contrast;

        //CUBE MAP
        public Cubemap cubeMap;
        public bool useMipMps;
        public float mipmapBias;

        //SAMPLING
        public SAMPLING_TYPE samplingType;
        #endregion



        //CTOR
        #region CTOR
        public MMData_IndirectLighting()
        {
            isEnabled = false;
            solver = SOLVER.SolidColor;
            skyColor = Color.white;
            intensity = 1f;
            contrast = 1f;
            cubeMap = null;
            useMipMps = false;
            mipmapBias = 0.5f;
            samplingType = SAMPLING_TYPE.Smooth;
        }

        public MMData_IndirectLighting(MMData_IndirectLighting _right)
        {
            // Every field is copied as it is; the cube map is shared, not duplicated.
            isEnabled = _right.isEnabled;
            solver = _right.solver;
            skyColor = _right.skyColor;
            intensity = _right.intensity;
            contrast = _right.contrast;
            cubeMap = _right.cubeMap;
            useMipMps = _right.useMipMps;
            mipmapBias = _right.mipmapBias;
            samplingType = _right.samplingType;
        }
        #endregion
    }
}
