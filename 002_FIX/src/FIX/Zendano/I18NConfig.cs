/*
 * Asset naming an override code, a fallback locale and the available locales.
 */
using UnityEngine;


namespace FIX.Zendano {
	[CreateAssetMenuAttribute(fileName="I18NConfig", menuName="Chanzio Assets/I18NConfig")]
	public class I18NConfig : ScriptableObject {
		public string OverrideCode;
		public I18NLocale FallbackLocale;
		public I18NLocale[] LocaleList;
	}
}
