// Blurs _MainTex for MMGenerator.BlurTexture (Graphics.Blit). Nine taps on a 3 x 3 grid whose
// spacing is _BlurAmount texels, averaged with equal weights.
Shader "Hidden/ZennoLors/Mesh Materializer/Blur"
{
	Properties
	{
		_MainTex ("Texture", 2D) = "white" {}
		_BlurAmount ("Blur Amount", Float) = 1
	}

	SubShader
	{
		Cull Off ZWrite Off ZTest Always

		Pass
		{
			CGPROGRAM
			#pragma vertex vert
			#pragma fragment frag

			#include "UnityCG.cginc"

			sampler2D _MainTex;
			float4 _MainTex_TexelSize;
			float _BlurAmount;

			struct appdata
			{
				float4 vertex : POSITION;
				float2 uv : TEXCOORD0;
			};

			struct v2f
			{
				float4 pos : SV_POSITION;
				float2 uv : TEXCOORD0;
			};

			v2f vert(appdata v)
			{
				v2f o;
				o.pos = UnityObjectToClipPos(v.vertex);
				o.uv = v.uv;
				return o;
			}

			fixed4 frag(v2f i) : SV_Target
			{
				float2 offset = _MainTex_TexelSize.xy * _BlurAmount;

				fixed4 sum = 0;
				for (int y = -1; y <= 1; y++)
				{
					for (int x = -1; x <= 1; x++)
					{
						sum += tex2D(_MainTex, i.uv + float2(x, y) * offset);
					}
				}

				return sum / 9.0;
			}
			ENDCG
		}
	}

	Fallback Off
}
