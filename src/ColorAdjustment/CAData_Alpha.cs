/*
 * Adjusts only the alpha of a colour with the base class's alpha formula while isEnabled is set,
 * and returns the colour unchanged otherwise; the parameterless constructor starts from the Reset
 * values.
 */
using System;
using UnityEngine;

namespace ZennoLors.MeshMaterializer.ColorAdjustment
{
    [Serializable]
    public class CAData_Alpha : CAData
    {
        //DATA
        #region DATA
        public bool isEnabled;

        //INVERT
        public bool invert;

        //POWER
        public float power;

        //OFFSET
        [Range(-1f, 1f)]
        public float offset;

        //STRENGTH
        public float strength;
        #endregion



        //CTOR
        #region CTOR
        public CAData_Alpha()
        {
            Reset();
        }

        public CAData_Alpha(CAData_Alpha _right)
        {
            isEnabled = _right.isEnabled;
            invert = _right.invert;
            // The copy limits offset to -1..1 and strength to at least 0; the flags and power are
            // copied as they are.
            power = _right.power;
            offset = Mathf.Clamp(_right.offset, -1f, 1f);
            strength = _right.strength;
            if (strength < 0f) strength = 0f;
        }
        #endregion



        //APPLY
        #region APPLY
        public override Color Apply(Color _srcColor)
        {
            if (isEnabled)
            {
                // The fields are passed as they stand; only the copy constructor clamps offset and
                // strength.
                return Adjust_Alpha(_srcColor, invert, power, offset, strength);
            }

            return _srcColor;
        }
        #endregion



        //PUBLIC
        #region PUBLIC
        public void Reset()
        {
            // With power 1, strength 1, offset 0 and no inversion, the formula returns any alpha
            // in 0..1 unchanged, so enabling alone changes nothing.
            isEnabled = false;
            invert = false;
            power = 1f;
            offset = 0f;
            strength = 1f;
        }
        #endregion
    }
}
