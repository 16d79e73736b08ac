/*
 * Checks each colour-adjustment step on its own: a test builds an enabled step with chosen
 * settings, calls Apply on one fixed input colour and compares all four channels with hand-worked
 * values. The overlay tests share one active colour and one background through the Overlay helper,
 * so only the blend mode and the intensity change between cases.
 */
using UnityEngine;
using Xunit;
using ZennoLors.MeshMaterializer.ColorAdjustment;

namespace ZennoLors.MeshMaterializer.Tests
{
	public class ColorAdjustmentTests
	{
		static readonly Color Active = new Color(0.8f, 0.2f, 0.6f, 0.3f);
		static readonly Color Background = new Color(0.4f, 0.7f, 0.5f, 0.9f);

		/// <summary>
		/// Assert.Equal with a precision of 4 rounds both floats to four decimal places before
		/// comparing, so each expected constant needs four correct decimals.
		/// </summary>
		static void AssertColor(float _r, float _g, float _b, float _a, Color _actual)
		{
			Assert.Equal(_r, _actual.r, 4);
			Assert.Equal(_g, _actual.g, 4);
			Assert.Equal(_b, _actual.b, 4);
			Assert.Equal(_a, _actual.a, 4);
		}

		/// <summary>
		/// Builds an enabled overlay of Active onto Background; every overlay expectation below is
		/// worked from these two colours.
		/// </summary>
		static Color Overlay(CAData_ColorOverlay.BLEND_MODE _mode, float _intensity) =>
			new CAData_ColorOverlay { isEnabled = true, color = Active, blendMode = _mode, intensity = _intensity }.Apply(Background);

		[Fact]
		public void Alpha_InvertsThenPowersScalesAndOffsets()
		{
			// 0.3 inverted 0.7, ^2 0.49, *2 0.98, -0.2 0.78; RGB untouched.
			CAData_Alpha step = new CAData_Alpha { isEnabled = true, invert = true, power = 2f, strength = 2f, offset = -0.2f };
			AssertColor(0.1f, 0.2f, 0.3f, 0.78f, step.Apply(new Color(0.1f, 0.2f, 0.3f, 0.3f)));
		}

		[Fact]
		public void Alpha_CopyAppliesAsSource()
		{
			// Worked example: 0.5 ^2 0.25, *2 0.5, -0.2 0.3 (power clamped to 1 would give 0.8).
			CAData_Alpha source = new CAData_Alpha { isEnabled = true, power = 2f, strength = 2f, offset = -0.2f };
			Color src = new Color(0.1f, 0.2f, 0.3f, 0.5f);
			AssertColor(0.1f, 0.2f, 0.3f, 0.3f, new CAData_Alpha(source).Apply(src));
			AssertColor(0.1f, 0.2f, 0.3f, 0.3f, source.Apply(src));

			// Copying limits offset to the range -1 to 1: 1.5 becomes 1 and -1.5 becomes -1.
			source.offset = 1.5f;
			Assert.Equal(1f, new CAData_Alpha(source).offset);
			source.offset = -1.5f;
			Assert.Equal(-1f, new CAData_Alpha(source).offset);
		}

		[Theory]
		[InlineData(CAData_ColorSpace.COLOR_SPACE.Linear, true, 0.214041f, 0.000155f, 0.033105f)]
		[InlineData(CAData_ColorSpace.COLOR_SPACE.Gamma, true, 0.735357f, 0.02584f, 0.484529f)]
		[InlineData(CAData_ColorSpace.COLOR_SPACE.None, true, 0.5f, 0.002f, 0.2f)]
		[InlineData(CAData_ColorSpace.COLOR_SPACE.Linear, false, 0.5f, 0.002f, 0.2f)]
		public void ColorSpace_ConvertsWithSrgbCurve(CAData_ColorSpace.COLOR_SPACE _space, bool _enabled, float _r, float _g, float _b)
		{
			// 0.002 lies on the curves' linear segment, 0.5 and 0.2 on the power segment.
			CAData_ColorSpace step = new CAData_ColorSpace { isEnabled = _enabled, colorSpace = _space };
			// Worked: 0.5 to linear is ((0.5 + 0.055) / 1.055)^2.4 = 0.214041, 0.002 to linear is
			// 0.002 / 12.92 = 0.000155, and 0.5 to gamma is 1.055 * 0.5^(1/2.4) - 0.055 =
			// 0.735357; alpha 0.4 passes through every case, and a disabled step or None returns
			// the input.
			AssertColor(_r, _g, _b, 0.4f, step.Apply(new Color(0.5f, 0.002f, 0.2f, 0.4f)));
		}

		[Theory]
		// Plain: (0.32, 0.14, 0.30) half-way from the background.
		[InlineData(CAData_ColorOverlay.BLEND_MODE.Multiply, 0.36f, 0.42f, 0.40f)]
		// Step on the background (0.4 low, 0.7 high, 0.5 low): (0.64, 0.52, 0.60).
		[InlineData(CAData_ColorOverlay.BLEND_MODE.Overlay, 0.52f, 0.61f, 0.55f)]
		// Step on the active colour (0.8 high, 0.2 low, 0.6 high): (0.76, 0.28, 0.60).
		[InlineData(CAData_ColorOverlay.BLEND_MODE.HardLight, 0.58f, 0.49f, 0.55f)]
		public void ColorOverlay_BlendsAtIntensity(CAData_ColorOverlay.BLEND_MODE _mode, float _r, float _g, float _b)
		{
			// The result keeps the background's alpha.
			AssertColor(_r, _g, _b, 0.9f, Overlay(_mode, 0.5f));
		}

		[Fact]
		public void ColorOverlay_EdgeCases()
		{
			// Intensity 0 returns the background unchanged.
			AssertColor(0.4f, 0.7f, 0.5f, 0.9f, Overlay(CAData_ColorOverlay.BLEND_MODE.Multiply, 0f));
			AssertColor(0.32f, 0.14f, 0.30f, 0.9f, Overlay(CAData_ColorOverlay.BLEND_MODE.Multiply, 1f));
			// Intensity 2 gives the same colour as 1, so intensity above 1 adds nothing.
			AssertColor(0.32f, 0.14f, 0.30f, 0.9f, Overlay(CAData_ColorOverlay.BLEND_MODE.Multiply, 2f));
			// A blend mode outside the enum leaves the background as it was.
			AssertColor(0.4f, 0.7f, 0.5f, 0.9f, Overlay((CAData_ColorOverlay.BLEND_MODE)99, 1f));
		}
	}
}
