/*
 * Sets the minimap camera's target texture format, offering RGB565 then ARGB1555 with Default as
 * fallback.
 */
using UnityEngine;



namespace FIX.Zendano {
	public class MinimapCameraMgr : MonoBehaviour {
		void Start() {
			var rt = GetComponent<Camera>().targetTexture;
			rt.format = Utils.SelectSupported(
				SystemInfo.SupportsRenderTextureFormat,
				new RenderTextureFormat[] { RenderTextureFormat.RGB565, RenderTextureFormat.ARGB1555 },
				RenderTextureFormat.Default
			);
		}
	}
}
