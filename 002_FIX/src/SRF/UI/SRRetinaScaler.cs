/*
 * On Start, when the screen DPI exceeds the threshold, switches the sibling CanvasScaler to
 * constant pixel size and multiplies its scale factor by RetinaScale, optionally turning off
 * pixel-perfect rendering.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SRF.UI
{
	[RequireComponent(typeof(CanvasScaler))]
	[AddComponentMenu("SRF/UI/Retina Scaler")]
	public class SRRetinaScaler : SRMonoBehaviour
	{
		[SerializeField] private bool _disablePixelPerfect;
		[SerializeField] private float _retinaScale = 2;
		[SerializeField] private int _thresholdDpi = 250;

		public int ThresholdDpi { get { return _thresholdDpi; } }

		public float RetinaScale { get { return _retinaScale; } }

		void Start()
		{
			float dpi = Screen.dpi;

			// if dpi unknown, bail out
			if (dpi <= 0)
			{
				return;
			}

			// With the defaults 250 and 2, a screen at 326 DPI turns a scale factor of 1 into 2,
			// while a screen at exactly 250 DPI is left unchanged.
			if (dpi > ThresholdDpi)
			{
				var canvasScaler = GetComponent<CanvasScaler>();
				canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
				canvasScaler.scaleFactor *= RetinaScale;
				if (_disablePixelPerfect)
				{
					this.GetComponent<Canvas>().pixelPerfect = false;
				}
			}

		}
	}
}
