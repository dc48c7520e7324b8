/*
 * One row of a game summary whose value text can be emphasised. Awake records the row colour,
 * value colour and font style, and clearing emphasis restores those saved values, so Emphasis
 * should not be set before Awake runs.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

using Snart;

using Button = UnityEngine.UI.Button;


namespace FIX.Zendano {
	public class GameSummaryRowControl : MonoBehaviour {
		public Image RowImage;
		public TextMeshProUGUI HeadText;
		public TextMeshProUGUI ValueText;

		public Color EmphasisRowColor;
		public Color EmphasisTextColor;

		protected Color __orgRowImageColor;
		protected Color __orgTextColor;
		protected FontStyles __orgFontStyle;
		protected bool __emphasis;


		private void Awake() {
			this.__orgRowImageColor = RowImage.color;
			this.__orgTextColor = ValueText.color;
			this.__orgFontStyle = ValueText.fontStyle;
		}

		public string Value {
			set {
				ValueText.text = value;
			}

			get {
				return ValueText.text;
			}
		}

		public bool Emphasis {
			set {
				__emphasis = value;
				if (value) {
					RowImage.color = EmphasisRowColor;
					ValueText.color = EmphasisTextColor;
					// Underline is OR'd onto the current style, so setting true twice changes
					// nothing further.
					ValueText.fontStyle |= FontStyles.Underline;
				} else {
					RowImage.color = __orgRowImageColor;
					ValueText.color = __orgTextColor;
					ValueText.fontStyle = __orgFontStyle;
				}
			}

			get {
				return this.__emphasis;
			}
		}
	}
}
