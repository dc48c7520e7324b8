/*
 * Holds the app's settings in static fields and mirrors them to PlayerPrefs as strings under
 * "FIX.Zendano." keys. Load reads each key, falling back to the field's current value, and assigns
 * the fields only after every value has parsed, so a parse exception leaves all fields unchanged.
 * Commit writes all fields back and raises OnAWSRegionChange, while SetAWSRegion stores and
 * announces only the region.
 */
using System;
using UnityEngine;

using Amazon;

namespace FIX.Zendano {
	public static class AppSettings {

		public static RegionEndpoint AWSRegion = null;

		public static void Load() {
			var aRegion = default(RegionEndpoint);

			var aRegionRaw = PlayerPrefs.GetString("FIX.Zendano.AWSRegion", string.Empty);
			// An empty stored string means no region, which leaves AWSRegion null.
			if(aRegionRaw.Length != 0) {
				aRegion = RegionEndpoint.GetBySystemName(aRegionRaw);
			}

			// A missing key falls back to the current value as text, so it round-trips:
			// MasterVolume 1 becomes "1" and parses back as 1.
			var masterVol = double.Parse(PlayerPrefs.GetString("FIX.Zendano.Settings.MasterVolume", MasterVolume.ToString()));
			var sfxVol = double.Parse(PlayerPrefs.GetString("FIX.Zendano.Settings.SFXVolume", SFXVolume.ToString()));
			var bgmVol = double.Parse(PlayerPrefs.GetString("FIX.Zendano.Settings.BGMVolume", BGMVolume.ToString()));
			var vibrationRaw = bool.Parse(PlayerPrefs.GetString("FIX.Zendano.Settings.Vibration", Vibration.ToString()));
			var privacyPersonAdRaw = bool.Parse(PlayerPrefs.GetString("FIX.Zendano.Settings.Privacy.PersonalizedAds", Privacy.PersonalizedAds.ToString()));
			var privacyReportProbRaw = bool.Parse(PlayerPrefs.GetString("FIX.Zendano.Settings.Privacy.ReportProblem", Privacy.ReportProblem.ToString()));
			
			// Assign real settings
			AWSRegion = aRegion;
			MasterVolume = masterVol;
			SFXVolume = sfxVol;
			BGMVolume = bgmVol;
			Vibration = vibrationRaw;
			Privacy.PersonalizedAds = privacyPersonAdRaw;
			Privacy.ReportProblem = privacyReportProbRaw;
		}

		public static void Commit() {
			// No region yet is stored empty, which Load reads back as none.
			PlayerPrefs.SetString("FIX.Zendano.AWSRegion", AWSRegion?.SystemName ?? string.Empty);
			PlayerPrefs.SetString("FIX.Zendano.Settings.MasterVolume", MasterVolume.ToString());
			PlayerPrefs.SetString("FIX.Zendano.Settings.SFXVolume", SFXVolume.ToString());
			PlayerPrefs.SetString("FIX.Zendano.Settings.BGMVolume", BGMVolume.ToString());
			PlayerPrefs.SetString("FIX.Zendano.Settings.Vibration", Vibration.ToString());
			PlayerPrefs.SetString("FIX.Zendano.Settings.Privacy.PersonalizedAds", Privacy.PersonalizedAds.ToString());
			PlayerPrefs.SetString("FIX.Zendano.Settings.Privacy.ReportProblem", Privacy.ReportProblem.ToString());

			// Fired even when the region is unchanged or null, so handlers must accept null.
			AppSettings.OnAWSRegionChange(AWSRegion);
		}

		public static void SetAWSRegion(RegionEndpoint r) {
			// Update raw settings
			PlayerPrefs.SetString("FIX.Zendano.AWSRegion", r.SystemName);

			// Assign real settings
			AWSRegion = r;

			OnAWSRegionChange(r);
		}

		public static double MasterVolume = 1f;
		public static double SFXVolume = 1f;
		public static double BGMVolume = 1f;
		public static bool Vibration = true;

		public static class Privacy {
			public static bool PersonalizedAds = true;
			public static bool ReportProblem = true;
		}

		/// <summary>
		/// Starts with an empty handler, so it can be invoked without a null check.
		/// </summary>
		public static event Action<RegionEndpoint> OnAWSRegionChange = (RegionEndpoint r) => {};
		
	}
}
