/*
 * Builds the run configuration from the command line. Parse starts a ProgramConfig at its field
 * defaults and changes only the fields whose options are present. EnsureSingleton keeps the first
 * parsed result in Singleton for the rest of the run, so it has to be called before
 * GetStorePageURL or any other reader of Singleton. The nested AWS and GoogleMobileAds classes
 * hold fixed per-region and per-platform service settings that no option changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Amazon;
using Amazon.Runtime;

namespace FIX.Zendano
{
    /// <summary>
    /// Release runs the first-run screens (consent, region, tutorial); Development skips them.
    /// </summary>
    public enum EnvMode
    {
        Release,
        Development,
    }

    /// <summary>
    /// The run configuration, filled once from the command line's long options
    /// (--name=value, read by FIX.LongOptParser) before the first scene loads.
    /// </summary>
    public class ProgramConfig
    {
        /// <summary>
        /// Parse matches these names case-insensitively, so --mode=server selects SERVER.
        /// </summary>
        public enum ProgramMode
        {
            CLIENT,
            SERVER,
        }

        /// <summary>
        /// Spawn counts that replace the game scene's own, given as --spawn=IB,TB,II,TI,IA,TA.
        /// </summary>
        public struct SpawnInfo
        {
            /// <summary>
            /// The fields run in the same order as the six comma-separated numbers of --spawn,
            /// first to last.
            /// </summary>
            public uint InitialBlocks, TotalBlocks, InitialItems, TotalItems, InitialAIs, TotalAIs;
        }

        /// <summary>
        /// Null until EnsureSingleton runs; after that it holds the first configuration parsed.
        /// </summary>
        public static ProgramConfig Singleton;

        public ProgramMode Mode = ProgramMode.CLIENT;
        public EnvMode Env = EnvMode.Release;
        public string TargetAddress = "localhost";
        public ushort TargetPort = 7777;
        public int MaxConnections = 16;
        public bool AutoConnect = false;
        public bool GameLift = false;
        public bool BatchMode = false;
        public string DevToken = null;
        /// <summary>
        /// Null means the option was not given, which stays distinct from an explicit false.
        /// BlockSpawnInfo is likewise null when --spawn is absent.
        /// </summary>
        public bool? OverrideAds = null;
        public bool? TestAds = null;
        public SpawnInfo? BlockSpawnInfo = null;
        public string StorePageURL = null;

        public static class AWS
        {
            // The game's client calls GameLift with no signed-in identity.
            public static readonly AWSCredentials ServiceCredentials = new AnonymousAWSCredentials();

            /// <summary>
            /// Each entry is keyed by the same RegionEndpoint it carries in Region, and each allows
            /// 16 player sessions.
            /// </summary>
            public static readonly Dictionary<RegionEndpoint, AWSConfig> ConfigMap = new Dictionary<RegionEndpoint, AWSConfig> {
                { RegionEndpoint.APNortheast2, new AWSConfig { Region = RegionEndpoint.APNortheast2, AliasID = "alias-zendano-ap-northeast-2", MaxPlayerSessions = 16, Domain = "gamelift.ap-northeast-2.amazonaws.com" } },
                { RegionEndpoint.USWest2, new AWSConfig { Region = RegionEndpoint.USWest2, AliasID = "alias-zendano-us-west-2", MaxPlayerSessions = 16, Domain = "gamelift.us-west-2.amazonaws.com" } },
                { RegionEndpoint.EUWest1, new AWSConfig { Region = RegionEndpoint.EUWest1, AliasID = "alias-zendano-eu-west-1", MaxPlayerSessions = 16, Domain = "gamelift.eu-west-1.amazonaws.com" } },
            };
        }

        /// <summary>
        /// Sample maps the four banner units to one banner ID and the two interstitial units to one
        /// interstitial ID, so each platform's six units share just those two IDs.
        /// </summary>
        public static class GoogleMobileAds
        {
            // The ad units are AdMob's published sample units; the store build puts its own here.
            static AdConfig Sample(string appID, string banner, string interstitial) => new AdConfig {
                AppID = appID,
                UnitMap = new Dictionary<AdUnit, string> {
                    { AdUnit.TEST_BANNER, banner },
                    { AdUnit.TEST_INTERSTITIAL, interstitial },
                    { AdUnit.MAIN_BANNER_0, banner },
                    { AdUnit.GAMEOVER_BANNER_0, banner },
                    { AdUnit.GAMEOVER_BANNER_1, banner },
                    { AdUnit.MAIN_INTERSTITIAL_0, interstitial },
                },
            };

            public static readonly AdConfig Android = Sample("ca-app-pub-3940256099942544~3347511713", "ca-app-pub-3940256099942544/6300978111", "ca-app-pub-3940256099942544/1033173712");
            public static readonly AdConfig IOS = Sample("ca-app-pub-3940256099942544~1458002511", "ca-app-pub-3940256099942544/2934735716", "ca-app-pub-3940256099942544/4411468910");
        }

        /// <summary>
        /// Reads through Singleton without creating it, so it throws NullReferenceException unless
        /// EnsureSingleton has run. It returns null when --store-url was not given.
        /// </summary>
        public static string GetStorePageURL()
        {
            return Singleton.StorePageURL;
        }

        /// <summary>
        /// Parses only on the first call; later calls keep that result and never reread the
        /// arguments.
        /// </summary>
        public static void EnsureSingleton()
        {
            if (Singleton == null)
            {
                Singleton = Parse(Environment.GetCommandLineArgs());
            }
        }

        public static ProgramConfig Parse(string[] args)
        {
            // Any option missing from the dictionary leaves the field initialiser's default in
            // place.
            var opts = LongOptParser.ParseLongOpts(args);
            var c = new ProgramConfig();
            string v;
            // A flag given alone ("--gamelift") is true; "--gamelift=false" turns it off.
            Func<string, bool> flag = (s) => s == null || bool.Parse(s);

            // A name matching no member of the enum makes Enum.Parse throw ArgumentException.
            if (opts.TryGetValue("mode", out v)) c.Mode = (ProgramMode)Enum.Parse(typeof(ProgramMode), v, true);
            if (opts.TryGetValue("env", out v)) c.Env = (EnvMode)Enum.Parse(typeof(EnvMode), v, true);
            if (opts.TryGetValue("address", out v)) c.TargetAddress = v;
            // A value outside 0 to 65535 throws OverflowException. The invariant culture keeps
            // number parsing independent of the machine's locale.
            if (opts.TryGetValue("port", out v)) c.TargetPort = ushort.Parse(v, CultureInfo.InvariantCulture);
            if (opts.TryGetValue("connections", out v)) c.MaxConnections = int.Parse(v, CultureInfo.InvariantCulture);
            if (opts.TryGetValue("auto-connect", out v)) c.AutoConnect = flag(v);
            if (opts.TryGetValue("gamelift", out v)) c.GameLift = flag(v);
            if (opts.TryGetValue("dev-token", out v)) c.DevToken = v;
            if (opts.TryGetValue("ads", out v)) c.OverrideAds = flag(v);
            if (opts.TryGetValue("test-ads", out v)) c.TestAds = flag(v);
            if (opts.TryGetValue("store-url", out v)) c.StorePageURL = v;
            // For example, --spawn=10,100,5,50,2,8 gives InitialBlocks 10, TotalBlocks 100,
            // InitialItems 5, TotalItems 50, InitialAIs 2 and TotalAIs 8. Fewer than six numbers
            // throw IndexOutOfRangeException, extra numbers are ignored, and a negative number
            // throws OverflowException.
            if (opts.TryGetValue("spawn", out v)) {
                var n = Array.ConvertAll(v.Split(','), s => uint.Parse(s, CultureInfo.InvariantCulture));
                c.BlockSpawnInfo = new SpawnInfo {
                    InitialBlocks = n[0], TotalBlocks = n[1], InitialItems = n[2],
                    TotalItems = n[3], InitialAIs = n[4], TotalAIs = n[5],
                };
            }
            // Looked up among the raw arguments as an exact single-dash -batchmode entry rather
            // than among the long options.
            c.BatchMode = Array.IndexOf(args, "-batchmode") >= 0;
            return c;
        }
    }
}
