using System;
using UnityEngine;

namespace ZennoLors.MeshMaterializer
{
    /// <summary>
    /// Surface settings of a generated mesh. A new instance keeps the mesh's own (smooth)
    /// vertices, uses white where nothing else gives a colour and keeps the sub-meshes apart.
    /// </summary>
    [Serializable]
    public class MMData_SurfaceInfo
    {
        //ENUM
        #region ENUM
        public enum SURFACE_TYPE { Smooth, Flat }
        #endregion



        //DATA
        #region DATA
        public SURFACE_TYPE surfaceType;

        //DEFAULT COLOR
        public Color defaultColor;

        //SUB MATERIAL
        public bool forceOneSubMaterial;
        #endregion



        //CTOR
        #region CTOR
        public MMData_SurfaceInfo()
        {
            surfaceType = SURFACE_TYPE.Smooth;
            defaultColor = Color.white;
            forceOneSubMaterial = false;
        }

        public MMData_SurfaceInfo(MMData_SurfaceInfo _right)
        {
            // Every field is copied as it is.
            surfaceType = _right.surfaceType;
            defaultColor = _right.defaultColor;
            forceOneSubMaterial = _right.forceOneSubMaterial;
        }
        #endregion
    }
}
