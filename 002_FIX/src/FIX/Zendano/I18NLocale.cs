/*
 * ScriptableObject asset describing one language: its code, two names and a pattern for matching
 * codes, followed by every user-facing string as a public field grouped by the scene that shows
 * it. Screens read the fields directly, as HelpSceneManager does through DataManager.Locale for
 * its title, buttons and the shared OK label. The CreateAssetMenu entry lets a new locale be made
 * from the editor, and each asset then holds its own copy of all the strings.
 */
using UnityEngine;


namespace FIX.Zendano {
	[CreateAssetMenuAttribute(fileName="I18NLocale", menuName="Chanzio Assets/I18NLocale")]
	public class I18NLocale : ScriptableObject {
		/// <summary>
		/// Unity stores these by field name, so renaming one drops the text already saved in every
		/// locale asset.
		/// </summary>
		public string Code;
		public string Name;
		public string NameLocal;
		public string CodeMatchPattern;

		/// <summary>
		/// Shared Yes/No/OK labels; the Help screen uses the OK one for its close button.
		/// </summary>
		public string IDS_common_dialogue_yes;
		public string IDS_common_dialogue_no;
		public string IDS_common_dialogue_ok;

		public string IDS_scene_EUUserConsent_title;
		/// <summary>
		/// TextArea only gives the inspector a multi-line box; runtime values are unaffected.
		/// </summary>
		[TextArea]
		public string IDS_scene_EUUserConsent_banter;
		[TextArea]
		public string IDS_scene_EUUserConsent_question;
		[TextArea]
		public string IDS_scene_EUUserConsent_body;
		public string IDS_scene_EUUserConsent_learnMore;

		public string IDS_scene_ServiceRegionSelector_title;
		public string IDS_scene_ServiceRegionSelector_autodetect;
		public string IDS_scene_ServiceRegionSelector_noDeviceSupport;
		public string IDS_scene_ServiceRegionSelector_badConn;

		public string IDS_scene_Settings_output;
		public string IDS_scene_Settings_master;
		public string IDS_scene_Settings_sfx;
		public string IDS_scene_Settings_bgm;
		public string IDS_scene_Settings_vibration;
		public string IDS_scene_Settings_privacy;
		public string IDS_scene_Settings_personalizedAds;
		public string IDS_scene_Settings_problemReport;

		public string IDS_scene_Start_userName;
		public string IDS_scene_Start_connect;
		public string IDS_scene_Start_userNamePlaceholder;
		public string IDS_scene_Start_errOutdatedClient;
		public string IDS_scene_Start_errEmptyName;
		public string IDS_scene_Start_errNameLength;
		public string IDS_scene_Start_errConnect;

		public string IDS_scene_Tutorial_touchToContinue;
		public string IDS_scene_Tutorial_start;
		public string IDS_scene_Tutorial_joystick;
		public string IDS_scene_Tutorial_eatShape_0;
		[TextArea]
		public string IDS_scene_Tutorial_eatShape_1;
		public string IDS_scene_Tutorial_takeDamage_0;
		[TextArea]
		public string IDS_scene_Tutorial_takeDamage_1;
		public string IDS_scene_Tutorial_draw_0;
		[TextArea]
		public string IDS_scene_Tutorial_draw_1;
		public string IDS_scene_Tutorial_levelUp_0;
		public string IDS_scene_Tutorial_levelUp_1;
		[TextArea]
		public string IDS_scene_Tutorial_shapeInfo_0;
		[TextArea]
		public string IDS_scene_Tutorial_shapeInfo_1;
		[TextArea]
		public string IDS_scene_Tutorial_shapeInfo_2;
		public string IDS_scene_Tutorial_boost_0;
		public string IDS_scene_Tutorial_boost_1;
		public string IDS_scene_Tutorial_boost_2;
		public string IDS_scene_Tutorial_emp_0;
		[TextArea]
		public string IDS_scene_Tutorial_emp_1;
		[TextArea]
		public string IDS_scene_Tutorial_emp_2;
		public string IDS_scene_Tutorial_emp_3;
		[TextArea]
		public string IDS_scene_Tutorial_replayInfo;
		public string IDS_scene_Tutorial_congrats;

		public string IDS_scene_Help_title;
		public string IDS_scene_Help_tutorial;
		public string IDS_scene_Help_sendFeedback;
		public string IDS_scene_Help_privacyPolicy;

		public string IDS_debug_error_button_ServiceRegion_autodetectFailed;
		public string IDS_debug_error_button_ServiceRegion_autodetectFailed_listAware;

		public void FillMissing(I18NLocale fallback) {
		}
	}
}
