using System;
using UnityEngine;

namespace ZennoLors.MeshMaterializer.ColorAdjustment
{
    /// <summary>
    /// Colour space conversion step. A new instance starts disabled with colour space None,
    /// which leaves the colour unchanged even once enabled.
    /// </summary>
    [Serializable]
    public class CAData_ColorSpace : CAData
    {
        //ENUM
        #region ENUM
        public enum COLOR_SPACE { None, Linear, Gamma }
        #endregion



        //DATA
        #region DATA
        public bool isEnabled;

        //COLOR SPACE
        public COLOR_SPACE colorSpace;
        #endregion



        //CTOR
        #region CTOR
        public CAData_ColorSpace()
        {
            Reset();
        }
        #endregion



        //APPLY
        #region APPLY
        public override Color Apply(Color _srcColor)
        {
            if (isEnabled)
            {
                return Adjust_ColorSpace(_srcColor, colorSpace);
            }

            return _srcColor;
        }
        #endregion



        //PUBLIC
        #region PUBLIC
        public void Reset()
        {
            isEnabled = false;
            colorSpace = COLOR_SPACE.None;
        }
        #endregion
    }
}
