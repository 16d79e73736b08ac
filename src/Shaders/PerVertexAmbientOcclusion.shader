// Used by MMGenerator.GenerateMeshAO_OcclusionRender. Draws geometry black at the camera and
// brighter with distance, reaching white at _Range, so against the camera's white background
// the image is darker the more geometry lies near the vertex.
Shader "Hidden/ZennoLors/Per-Vertex Ambient Occlusion"
{
	Properties
	{
		_Range ("Range", Float) = 1
	}

	SubShader
	{
		Tags { "RenderType"="Opaque" }

		// Only front faces occlude, as with the ray-cast solver.
		Cull Back ZWrite On ZTest LEqual

		Pass
		{
			CGPROGRAM
			#pragma vertex vert
			#pragma fragment frag

			#include "UnityCG.cginc"

			float _Range;

			struct appdata
			{
				float4 vertex : POSITION;
			};

			struct v2f
			{
				float4 pos : SV_POSITION;
				float3 viewPos : TEXCOORD0;
			};

			v2f vert(appdata v)
			{
				v2f o;
				o.pos = UnityObjectToClipPos(v.vertex);
				o.viewPos = UnityObjectToViewPos(v.vertex);
				return o;
			}

			fixed4 frag(v2f i) : SV_Target
			{
				// Distance from the camera over the range: 0 at the camera, 1 at the range.
				float value = saturate(length(i.viewPos) / max(_Range, 0.0001));
				return fixed4(value, value, value, 1);
			}
			ENDCG
		}
	}

	Fallback Off
}
