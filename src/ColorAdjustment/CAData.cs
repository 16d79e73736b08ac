/*
 * Holds the colour formulas shared by serializable colour adjustments. Each subclass overrides
 * Apply to turn one Color into another, usually by passing its own settings to one of the
 * protected static Adjust_ methods. Those methods keep no state. Apart from the hue and saturation
 * matrix, they treat r, g and b separately, and the private colour math helpers at the end do the
 * per-channel min, max, divide, step and clamp work. Most of them return the source alpha
 * unchanged, while Adjust_Alpha changes only alpha and Adjust_ColorOverlay keeps the background's
 * alpha.
 */
using System;
using UnityEngine;

namespace ZennoLors.MeshMaterializer.ColorAdjustment
{
    [Serializable]
    public abstract class CAData
    {
        /// <summary>
        /// Maps one source colour to its adjusted colour; the subclass decides which formula and
        /// which settings are used.
        /// </summary>
        public abstract Color Apply(Color _srcColor);



        //PROTECTED STATIC
        #region PROTECTED STATIC
        protected static Color Adjust_BrightnessContrast(Color _srcColor, float _brightness, float _contrast, float _redCoeff, float _greenCoeff, float _blueCoeff)
        {
            // The three coefficients are the per-channel pivot that contrast scales around; a
            // pivot of 0.5 with brightness 0 keeps a channel of 0.5 where it is.
            Color coeff = new Color(_redCoeff, _greenCoeff, _blueCoeff, _srcColor.a);
            // Brightness scales the colour by (brightness + 100) / 100, then contrast scales its
            // distance from the pivot by (contrast + 100) / 100. Example: r 0.5, brightness 20,
            // contrast 50 and pivot 0.5 give 0.6, then (0.6 - 0.5) * 1.5 + 0.5 = 0.65.
            Color output = (((_srcColor * ((_brightness + 100f) * 0.01f)) - coeff) * ((_contrast + 100f) * 0.01f)) + coeff;
            // Only rgb is clamped to 0..1; alpha comes straight from the source, so the alpha the
            // arithmetic above produced is dropped.
            return new Color(Mathf.Clamp01(output.r), Mathf.Clamp01(output.g), Mathf.Clamp01(output.b), _srcColor.a);
        }

        protected static Color Adjust_HueSaturationLightness(Color _srcColor, float _hue, float _saturation, float _lightness)
        {
            float _angle = _hue * - 1f;
            // The saturation factor is 1 at 0, falls linearly to 0 at -100 and rises to 3 at +100,
            // because the positive side divides by 50 instead of 100.
            float _saturate = _saturation <= 0f ? (_saturation / 100f + 1f) : (_saturation / 50f + 1f);

            float lightness = _lightness * 0.01f;
            // Su and Sw are the cosine and sine of the negated hue angle, both scaled by the
            // saturation factor; hue 0 with saturation 0 gives Su 1 and Sw 0.
            float Su = _saturate * Mathf.Cos(_angle * Mathf.PI / 180f);
            float Sw = _saturate * Mathf.Sin(_angle * Mathf.PI / 180f);

            Color outputColor = Color.clear;
            // The rows are built on the luma weights 0.299, 0.587 and 0.114. With Su 1 and Sw 0
            // each row reduces to nearly its own source channel, and with both at 0 (saturation
            // -100) every channel becomes 0.299 r + 0.587 g + 0.114 b, a grey.
            outputColor.r = (0.299f + 0.701f * Su + 0.168f * Sw) * _srcColor.r + (0.587f - 0.587f * Su + 0.330f * Sw) * _srcColor.g + (0.114f - 0.114f * Su - 0.497f * Sw) * _srcColor.b;
            outputColor.g = (0.299f - 0.299f * Su - 0.328f * Sw) * _srcColor.r + (0.587f + 0.413f * Su + 0.035f * Sw) * _srcColor.g + (0.114f - 0.114f * Su + 0.292f * Sw) * _srcColor.b;
            outputColor.b = (0.299f - 0.300f * Su + 1.250f * Sw) * _srcColor.r + (0.587f - 0.588f * Su - 1.050f * Sw) * _srcColor.g + (0.114f + 0.886f * Su - 0.203f * Sw) * _srcColor.b;


            // Lightness is a percentage; below zero the colour is scaled toward black by 1 +
            // lightness, so -50 halves every channel.
            if (lightness < 0f)
            {
                lightness = 1f + lightness;
                outputColor.r *= lightness;
                outputColor.g *= lightness;
                outputColor.b *= lightness;
            }
            else
            {
                // Above zero each channel moves that fraction of the way toward white: 0.2 with
                // lightness 50 gives (1 - 0.2) * 0.5 + 0.2 = 0.6. These results are not clamped.
                outputColor.r = (1f - outputColor.r) * lightness + outputColor.r;
                outputColor.g = (1f - outputColor.g) * lightness + outputColor.g;
                outputColor.b = (1f - outputColor.b) * lightness + outputColor.b;
            }

            // Alpha is set last because outputColor started as Color.clear, whose alpha is 0.
            outputColor.a = _srcColor.a;
            return outputColor;
        }



        #region ADJUST LEVEL
        protected static Color Adjust_Level(Color _srcColor, float _inputMin, float _inputMax, float _inputGamma, float _outputMin, float _outputMax)
        {
            // Minimum and maximum levels arrive on the 0..255 scale and are divided by 255 to
            // match colour channels, while gamma is used as given; this overload puts the same
            // value in every channel.
            Color inputMin = new Color(_inputMin / 255f, _inputMin / 255f, _inputMin / 255f, 1f);
            Color inputMax = new Color(_inputMax / 255f, _inputMax / 255f, _inputMax / 255f, 1f);
            Color inputGamma = new Color(_inputGamma, _inputGamma, _inputGamma, 1f);

            Color outputMin = new Color(_outputMin / 255f, _outputMin / 255f, _outputMin / 255f, 1f);
            Color outputMax = new Color(_outputMax / 255f, _outputMax / 255f, _outputMax / 255f, 1f);

            return Adjust_Level(ref _srcColor, ref inputMin, ref inputMax, ref inputGamma, ref outputMin, ref outputMax);
        }

        protected static Color Adjust_Level(Color _srcColor, float _inputMinR, float _inputMinG, float _inputMinB, float _inputMaxR, float _inputMaxG, float _inputMaxB, float _inputGammaR, float _inputGammaG, float _inputGammaB, float _outputMinR, float _outputMinG, float _outputMinB, float _outputMaxR, float _outputMaxG, float _outputMaxB)
        {
            Color inputMin = new Color(_inputMinR / 255f, _inputMinG / 255f, _inputMinB / 255f, 1f);
            Color inputMax = new Color(_inputMaxR / 255f, _inputMaxG / 255f, _inputMaxB / 255f, 1f);
            Color inputGamma = new Color(_inputGammaR, _inputGammaG, _inputGammaB, 1f);

            Color outputMin = new Color(_outputMinR / 255f, _outputMinG / 255f, _outputMinB / 255f, 1f);
            Color outputMax = new Color(_outputMaxR / 255f, _outputMaxG / 255f, _outputMaxB / 255f, 1f);

            return Adjust_Level(ref _srcColor, ref inputMin, ref inputMax, ref inputGamma, ref outputMin, ref outputMax);
        }


        /// <summary>
        /// Both public overloads end here. Each channel is shifted down by the input minimum and
        /// floored at 0, divided by the input range and capped at 1, raised to 1 / gamma, then
        /// mapped onto the output range. Example: 0.5 with input 51..204 gives (0.5 - 0.2) / 0.6 =
        /// 0.5, gamma 2 gives 0.707, and output 0..255 leaves 0.707.
        /// </summary>
        private static Color Adjust_Level(ref Color _srcColor, ref Color _inputMin, ref Color _inputMax, ref Color _inputGamma, ref Color _outputMin, ref Color _outputMax)
        {
            Color colorSubInMin = _srcColor - _inputMin;
            // Flooring at 0 sends every value at or below the input minimum to the bottom of the
            // output range.
            Color clampColor = new Color(Mathf.Max(colorSubInMin.r, 0f), Mathf.Max(colorSubInMin.g, 0), Mathf.Max(colorSubInMin.b, 0), 1f);

            Color inMaxSubInMin = _inputMax - _inputMin;
            Color level = new Color(clampColor.r / inMaxSubInMin.r, clampColor.g / inMaxSubInMin.g, clampColor.b / inMaxSubInMin.b, 1f);
            // Capping at 1 sends every value at or above the input maximum to the top of the
            // output range.
            Color clampedLevel = new Color(Mathf.Min(level.r, 1f), Mathf.Min(level.g, 1f), Mathf.Min(level.b, 1f), 1f);


            Color gammaInv = new Color(1f / _inputGamma.r, 1f / _inputGamma.g, 1f / _inputGamma.b, 1f);
            // A gamma above 1 lifts the middle tones because the exponent falls below 1; gamma 1
            // leaves the level as it is.
            Color gammaColor = new Color(Mathf.Pow(clampedLevel.r, gammaInv.r), Mathf.Pow(clampedLevel.g, gammaInv.g), Mathf.Pow(clampedLevel.b, gammaInv.b), 1f);
            // Mathf.Lerp clamps its weight to 0..1; an output maximum below the output minimum
            // inverts the channel.
            return new Color(Mathf.Lerp(_outputMin.r, _outputMax.r, gammaColor.r), Mathf.Lerp(_outputMin.g, _outputMax.g, gammaColor.g), Mathf.Lerp(_outputMin.b, _outputMax.b, gammaColor.b), _srcColor.a);
        }
        #endregion

        protected static Color Adjust_ColorSpace(Color _srcColor, CAData_ColorSpace.COLOR_SPACE _colorSpace)
        {
            // The enum's default value (0) leaves the colour unchanged.
            if (_colorSpace == default(CAData_ColorSpace.COLOR_SPACE))
                return _srcColor;

            // Linear converts out of gamma space with Color.linear; every other value converts the
            // other way with Color.gamma.
            if (_colorSpace == CAData_ColorSpace.COLOR_SPACE.Linear)
                return _srcColor.linear;

            return _srcColor.gamma;
        }


        /// <summary>
        /// _activeColor is the blend layer and _backgroundColor the colour it is laid over; the
        /// mode picks a per-channel formula, and _blendIntensity fades from the background to the
        /// blended result.
        /// </summary>
        protected static Color Adjust_ColorOverlay(Color _activeColor, Color _backgroundColor, CAData_ColorOverlay.BLEND_MODE _blendMode, float _blendIntensity)
        {
            Color outputColor;
            switch (_blendMode)
            {
                case CAData_ColorOverlay.BLEND_MODE.Normal: outputColor = _activeColor; break;
                case CAData_ColorOverlay.BLEND_MODE.Darken: outputColor = Saturate(Min(_activeColor, _backgroundColor)); break;
                // Normal and Multiply are the only modes not passed through Saturate.
                case CAData_ColorOverlay.BLEND_MODE.Multiply: outputColor = _activeColor * _backgroundColor; break;
                case CAData_ColorOverlay.BLEND_MODE.ColorBurn: outputColor = Saturate(Color.white - Divide(Color.white - _backgroundColor, _activeColor)); break;
                case CAData_ColorOverlay.BLEND_MODE.LinearBurn: outputColor = Saturate(_activeColor + _backgroundColor - Color.white); break;
                case CAData_ColorOverlay.BLEND_MODE.Lighten: outputColor = Saturate(Max(_activeColor, _backgroundColor)); break;
                // Example: Screen with both colours at 0.5 gives 1 - 0.5 * 0.5 = 0.75.
                case CAData_ColorOverlay.BLEND_MODE.Screen: outputColor = Saturate(Color.white - (Color.white - _activeColor) * (Color.white - _backgroundColor)); break;
                case CAData_ColorOverlay.BLEND_MODE.ColorDodge: outputColor = Saturate(Divide(_backgroundColor, Color.white - _activeColor)); break;
                case CAData_ColorOverlay.BLEND_MODE.LinearDodge: outputColor = Saturate(_activeColor + _backgroundColor); break;
                // Overlay and HardLight share one formula, but Overlay tests the background
                // against mid grey and HardLight tests the active colour; channels above 0.5 take
                // the screen branch, the rest take 2 * active * background.
                case CAData_ColorOverlay.BLEND_MODE.Overlay: outputColor = Saturate(Step(ref _backgroundColor, Color.gray, (Color.white - (Color.white - 2f * (_backgroundColor - Color.gray)) * (Color.white - _activeColor)), (2f * _backgroundColor * _activeColor))); break;
                case CAData_ColorOverlay.BLEND_MODE.HardLight: outputColor = Saturate(Step(ref _activeColor, Color.gray, (Color.white - (Color.white - 2f * (_activeColor - Color.gray)) * (Color.white - _backgroundColor)), (2f * _activeColor * _backgroundColor))); break;
                case CAData_ColorOverlay.BLEND_MODE.VividLight: outputColor = Saturate(Step(ref _activeColor, Color.gray, Divide(_backgroundColor, (Color.white - _activeColor) * 2f), Color.white - Divide((Color.white - _backgroundColor) * 0.5f, _activeColor))); break;
                case CAData_ColorOverlay.BLEND_MODE.LinearLight: outputColor = Saturate(Step(ref _activeColor, Color.gray, _backgroundColor + 2f * _activeColor - Color.white, _backgroundColor + 2f * (_activeColor - Color.gray))); break;
                case CAData_ColorOverlay.BLEND_MODE.PinLight: outputColor = Saturate(Step(ref _activeColor, Color.gray, Max(_backgroundColor, 2f * (_activeColor - Color.gray)), Min(_backgroundColor, 2f * _activeColor))); break;
                // HardMix rounds the mean of the two colours, so each channel ends at 0 or 1: a
                // mean of 0.6 gives 1, and 0.4 gives 0.
                case CAData_ColorOverlay.BLEND_MODE.HardMix: outputColor = Saturate(Round(0.5f * (_activeColor + _backgroundColor))); break;
                case CAData_ColorOverlay.BLEND_MODE.Difference: outputColor = Saturate(Abs(_activeColor - _backgroundColor)); break;
                // Example: two channels of 1 give 0.5 - 2 * 0.5 * 0.5 = 0, and 1 against 0 gives
                // 1.
                case CAData_ColorOverlay.BLEND_MODE.Exclusion: outputColor = Saturate(Color.gray - 2f * (_activeColor - Color.gray) * (_backgroundColor - Color.gray)); break;
                case CAData_ColorOverlay.BLEND_MODE.Subtract: outputColor = Saturate(_backgroundColor - _activeColor); break;
                case CAData_ColorOverlay.BLEND_MODE.Divide: outputColor = Saturate(Divide(_backgroundColor, _activeColor)); break;
                // An unknown mode returns the background unchanged, whatever the intensity.
                default: return _backgroundColor;
            }

            // The blended alpha is replaced by the background's, so the lerp below leaves alpha
            // untouched.
            outputColor.a = _backgroundColor.a;
            // Intensity is clamped to 0..1. Example: the Screen result 0.75 over a background of
            // 0.5 at intensity 0.5 gives 0.625.
            return Color.Lerp(_backgroundColor, outputColor, Mathf.Clamp01(_blendIntensity));
        }


        /// <summary>
        /// Flips only the channels whose flag is set; alpha is never touched.
        /// </summary>
        protected static Color Adjust_Invert(Color _srcColor, bool _invertR, bool _invertG, bool _invertB)
        {
            Color outputColor = _srcColor;

            if(_invertR) outputColor.r = 1f - outputColor.r;
            if (_invertG) outputColor.g = 1f - outputColor.g;
            if (_invertB) outputColor.b = 1f - outputColor.b;

            return outputColor;
        }


        /// <summary>
        /// The steps run in a fixed order: invert, power, multiply by strength and clamp, then add
        /// offset and clamp. Example: alpha 0.8 inverted is 0.2, power 2 gives 0.04, strength 5
        /// gives 0.2, and offset 0.3 gives 0.5.
        /// </summary>
        protected static Color Adjust_Alpha(Color _srcColor, bool _invert, float _power, float _offset, float _strength)
        {
            float alpha = _srcColor.a;

            if (_invert)
            {
                alpha = 1f - alpha;
            }

            alpha = Mathf.Pow(alpha, _power);
            alpha = Mathf.Clamp01(alpha * _strength);
            alpha = Mathf.Clamp01(alpha + _offset);

            return new Color(_srcColor.r, _srcColor.g, _srcColor.b, alpha);
        }



        #region COLOR MATH
        /// <summary>
        /// Divides channel by channel and keeps the first colour's alpha.
        /// </summary>
        private static Color Divide(Color _c1, Color _c2)
        {
            return new Color(_c1.r / _c2.r, _c1.g / _c2.g, _c1.b / _c2.b, _c1.a);
        }

        /// <summary>
        /// Per channel, takes _c1 where the source channel is above _step and _c2 otherwise; the
        /// three-argument Color constructor sets alpha to 1.
        /// </summary>
        private static Color Step(ref Color _sourceColor, Color _step, Color _c1, Color _c2)
        {
            return new Color(_sourceColor.r > _step.r ? _c1.r : _c2.r, _sourceColor.g > _step.g ? _c1.g : _c2.g, _sourceColor.b > _step.b ? _c1.b : _c2.b);
        }

        /// <summary>
        /// Round and Abs, like Step, return alpha 1.
        /// </summary>
        private static Color Round(Color _sourceColor)
        {
            return new Color(Mathf.Round(_sourceColor.r), Mathf.Round(_sourceColor.g), Mathf.Round(_sourceColor.b));
        }

        private static Color Abs(Color _sourceColor)
        {
            return new Color(Mathf.Abs(_sourceColor.r), Mathf.Abs(_sourceColor.g), Mathf.Abs(_sourceColor.b));
        }

        /// <summary>
        /// Min and Max keep the first colour's alpha.
        /// </summary>
        private static Color Min(Color _c1, Color _c2)
        {
            return new Color(Mathf.Min(_c1.r, _c2.r), Mathf.Min(_c1.g, _c2.g), Mathf.Min(_c1.b, _c2.b), _c1.a);
        }

        private static Color Max(Color _c1, Color _c2)
        {
            return new Color(Mathf.Max(_c1.r, _c2.r), Mathf.Max(_c1.g, _c2.g), Mathf.Max(_c1.b, _c2.b), _c1.a);
        }

        /// <summary>
        /// Unlike the other helpers, Saturate clamps alpha as well.
        /// </summary>
        private static Color Saturate(Color _srcColor)
        {
            return new Color(Mathf.Clamp01(_srcColor.r), Mathf.Clamp01(_srcColor.g), Mathf.Clamp01(_srcColor.b), Mathf.Clamp01(_srcColor.a));
        }
        #endregion
        #endregion
    }
}
