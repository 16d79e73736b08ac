using System;
using UnityEngine;

namespace ZennoLors.MeshMaterializer.ColorAdjustment
{
    /// <summary>
    /// Colour overlay step: blends a colour onto the source with a blend mode. A new instance
    /// starts disabled with white, Normal and intensity 1, so once enabled it paints white over
    /// the colour while keeping its alpha.
    /// </summary>
    [Serializable]
    public class CAData_ColorOverlay : CAData
    {
        //ENUM
        #region ENUM
        public enum BLEND_MODE { Normal, Darken, Multiply, ColorBurn, LinearBurn, Lighten, Screen, ColorDodge, LinearDodge, Overlay, HardLight, VividLight, LinearLight, PinLight, HardMix, Difference, Exclusion, Subtract, Divide }
        #endregion



        //DATA
        #region DATA
        public bool isEnabled;

        //COLOR
        public Color color;

        //BLEND MODE
        public BLEND_MODE blendMode;

        //INTENSITY
        [Range(0f, 1f)]
        public float intensity;
        #endregion



        //CTOR
        #region CTOR
        public CAData_ColorOverlay()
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
                return Adjust_ColorOverlay(color, _srcColor, blendMode, intensity);
            }

            return _srcColor;
        }
        #endregion



        //PUBLIC
        #region PUBLIC
        public void Reset()
        {
            isEnabled = false;
            color = Color.white;
            blendMode = BLEND_MODE.Normal;
            intensity = 1f;
        }
        #endregion
    }
}
