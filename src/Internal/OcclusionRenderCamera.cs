using UnityEngine;

namespace ZennoLors.MeshMaterializer.Internal
{
	/// <summary>
	/// Sits on the baking camera and turns each rendered image into one colour: the mean of its
	/// pixels. The solvers set isRendering before Camera.Render() and read vertexAOValue after it.
	/// </summary>
	public class OcclusionRenderCamera : MonoBehaviour
	{
		//DATA
		#region DATA
		public bool isRendering;
		public Color vertexAOValue;
		#endregion



		//UNITY MESSAGES
		#region UNITY MESSAGES
		void OnPostRender()
		{
			// The solvers make the camera's target the active render texture, so ReadPixels reads
			// the image just drawn.
			RenderTexture renderTexture = RenderTexture.active;

			if(renderTexture != null)
			{
				int width = renderTexture.width;
				int height = renderTexture.height;

				Texture2D readBack = new Texture2D(width, height, TextureFormat.RGBA32, false);
				readBack.hideFlags = HideFlags.HideAndDontSave;
				readBack.ReadPixels(new Rect(0, 0, width, height), 0, 0);
				readBack.Apply();

				Color[] pixels = readBack.GetPixels();

				Color sum = Color.clear;
				for(int i = 0; i < pixels.Length; i++)
				{
					sum += pixels[i];
				}

				// Every pixel weighs the same. Example: half the image white and half black gives
				// 0.5 grey.
				vertexAOValue = sum / pixels.Length;

				Object.DestroyImmediate(readBack);
			}

			isRendering = false;
		}
		#endregion
	}
}
