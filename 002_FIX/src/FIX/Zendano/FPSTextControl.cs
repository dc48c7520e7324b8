/*
 * Shows a smoothed frame rate: Update keeps an exponential moving average of unscaled frame time,
 * and a coroutine started in Awake writes its reciprocal to Text every UpdateInterval real-time
 * seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;


namespace FIX.Zendano {
	public class FPSTextControl : MonoBehaviour {
		public Text Text;
		protected float __dt;
		public float UpdateInterval = 1f;
		protected double __fps = double.NaN;   // fps

		private void Awake() {
			StartCoroutine(__coroutine());
		}


		private void Update() {
			__dt += (Time.unscaledDeltaTime - __dt) * 0.1f;
			if (__dt != 0) {
				__fps = 1d / __dt;
			}
		}


		protected IEnumerator __coroutine() {
			while (true) {
				yield return new WaitForSecondsRealtime(UpdateInterval);
				Text.text = string.Format("FPS: {0,2:F1}", this.__fps);
			}
		}


		public double FPS {
			get { return __fps; }
		}
	}
}
