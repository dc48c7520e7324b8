/*
 * Holds the program's global state as static fields and fills it in Init, which Unity runs once
 * before the first scene loads. Init sets config, settings and display options. It loads the
 * DataInfo and Colors assets and builds the level table from game data. It also sets HTTPS
 * certificate checking, a persisted player id and a region icon map, and finally picks a locale.
 * Other scripts read R, C, Locale and the local-player fields afterwards, so those are only valid
 * once Init has run.
 */
using UnityEngine;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;
using System;
using Guid = System.Guid;
using System.Diagnostics;

using System.Net;
using Amazon;
using System.Net.Security;
using UnityEngine.UI;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using FIX;
using System.Text.RegularExpressions;

namespace FIX.Zendano
{
    public static class DataManager
    {
        public static NetworkPlayer networkLocalPlayer;

        public static BasePlayer localPlayer;
        public static IShape mainShapeObject;
        public static CameraCtrl cameraCtrl;
        public static uint? ServerVersion;

        public static DataInfo R;
        public static Colors C;

        public static string AWSPlayerID;
        public static Dictionary<RegionEndpoint, Sprite> AmazonRegionIconMap;

        /// <summary>
        /// Started first thing in Init, so its elapsed time counts from just before the first scene
        /// load.
        /// </summary>
        public static Stopwatch Clock;
        public static I18NConfig I18NConf;
        
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void Init()
        {
            Clock = Stopwatch.StartNew();

            ProgramConfig.EnsureSingleton();
            DataManager.DevToken = ProgramConfig.Singleton.DevToken;

            AppSettings.Load();

            // Keeps the screen from dimming during play.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            Application.targetFrameRate = 50;

            GameDataEditor.GDEDataManager.Init("gde_data", false);

            // R and C must load before the level table below, which reads R.maxLevel.
            R = Resources.Load<DataInfo>("DataInfo");
            C = Resources.Load<Colors>("Colors");

            GameDataEditor.GDEDataManager.Init("gde_data", false);

            // Entry i holds level i+1, read from the game data under the key "i+1". With maxLevel
            // 3, entries 0 to 2 come from keys "1", "2" and "3".
            arrExperienceInfo = new ExperienceInfo[R.maxLevel];

            for(int i=0;i<R.maxLevel;++i)
            {
                GameDataEditor.GDElevelData levelData = new GameDataEditor.GDElevelData((i+1).ToString());
                arrExperienceInfo[i] = new ExperienceInfo();
                arrExperienceInfo[i].level = i+1;
                arrExperienceInfo[i].LevelUpExp = levelData.levelUpExp;
                arrExperienceInfo[i].attack = levelData.attack;
                arrExperienceInfo[i].health = levelData.health;
                arrExperienceInfo[i].speed = levelData.speed;
            }

            // Accepts a server certificate only when .NET reports no SSL policy errors for it.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == SslPolicyErrors.None;

            // The id is made once and stored in PlayerPrefs, so later runs on the same device
            // reuse it.
            if (PlayerPrefs.HasKey("FIX.Chanzio.AWSPlayerID")) {
                AWSPlayerID = PlayerPrefs.GetString("FIX.Chanzio.AWSPlayerID", null);
            } else {
                AWSPlayerID = Guid.NewGuid().ToString();
                PlayerPrefs.SetString("FIX.Chanzio.AWSPlayerID", AWSPlayerID);
            }
            
            {
                // Maps three service regions to their icons for the UI.
                var icons = Resources.Load<AmazonRegionIconMap>("AmazonRegionIcons");
                AmazonRegionIconMap = new Dictionary<RegionEndpoint, Sprite> {
                    { RegionEndpoint.APNortheast2, icons.RepublicOfKorea },
                    { RegionEndpoint.USWest2, icons.USA },
                    { RegionEndpoint.EUWest1, icons.Europe },
                };
            }

            I18NConf = Resources.Load<I18NConfig>("i18n/config");
            string culture_name;
            // With no override, only Korean changes the culture, to ko-KR; any failure there is
            // logged and the current UI culture name is used as is.
            if (string.IsNullOrEmpty(I18NConf.OverrideCode)) {
                try {
                    switch (Application.systemLanguage) {
                        case SystemLanguage.Korean: {
                            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.CreateSpecificCulture("ko-KR");
                            break;
                        }
                    }
                } catch (Exception x) {
                    Debug.LogError(x.ToString());
                }
                culture_name = CultureInfo.CurrentUICulture.Name;
            } else {
                culture_name = I18NConf.OverrideCode;
            }
            // Each locale's pattern is tested against the culture name, and the first match in the
            // dictionary wins. A duplicate locale throws and, like any other error here, is logged
            // and leaves Locale null.
            try {
                Dictionary<I18NLocale, Regex> locales = new Dictionary<I18NLocale, Regex>();
                foreach (var locale_info in I18NConf.LocaleList) {
                    if (locales.ContainsKey(locale_info))
                        throw new Exception("Duplicate locale code.");
                    locales.Add(locale_info, new Regex(locale_info.CodeMatchPattern));
                }
                foreach (var matcher in locales) {
                    if (matcher.Value.IsMatch(culture_name)) {
                        Locale = matcher.Key;
                        break;
                    }
                }
                if (Locale != null) {
                    // Fills entries missing from the chosen locale from the fallback locale.
                    Locale.FillMissing(I18NConf.FallbackLocale);
                }
            } catch (Exception x) {
                Debug.LogError(x.ToString());
                Locale = null;
            }
            // With no match, the fallback locale is used; if there is none, Locale stays null and
            // Awake methods that read strings from it would fail.
            if (Locale == null) {
                if (I18NConf.FallbackLocale == null)
                    Debug.LogError("No locale!");
                else
                    Locale = I18NConf.FallbackLocale;
            }
        }

        /// <summary>
        /// The first player passed in that is not an AI bot becomes the local player and main
        /// shape. Every later call is ignored, as is any call with a bot.
        /// </summary>
        public static void InitLocalPlayer(BasePlayer localPlayer)
        {
            if (DataManager.localPlayer)
            {
                return;
            }

            if (localPlayer as BaseAIBot)
            {
                return;
            }

            DataManager.localPlayer = localPlayer;
            DataManager.mainShapeObject = localPlayer;
        }

        public static string DevToken = null;

        public static bool GameLiftServerInitialised = false;

        public static ClientScoreboard Scoreboard = new ClientScoreboard();

        public static I18NLocale Locale = null;

        public class ExperienceInfo
        {
            public int level;

            public float speed;
            public float health;
            public float attack;

            public int LevelUpExp;
        }
        public static ExperienceInfo[] arrExperienceInfo;
    }

}
