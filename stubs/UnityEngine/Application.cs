// Stand-in for UnityEngine.Application, Screen, SystemInfo, Debug and Resources, set from the player's command line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, WebGLPlayer }
    public enum SystemLanguage { English, Korean }

    public class Application
    {
        internal static bool quitRequested;
        public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isBatchMode { get; internal set; }
        public static string version { get; } = "1.0";
        public static string companyName { get; set; } = "DefaultCompany";
        public static string productName { get; set; } = "Game";
        public static int targetFrameRate { get; set; } = -1;

        public static SystemLanguage systemLanguage
            => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ko" ? SystemLanguage.Korean : SystemLanguage.English;

        /// <summary>
        /// The URL is printed rather than opened, as Unity would open it.
        /// </summary>
        public static void OpenURL(string url) => Player.Output.WriteLine("OpenURL: " + url);

        /// <summary>
        /// Quit only sets a flag, while Unity ends the application.
        /// </summary>
        public static void Quit() => quitRequested = true;
    }

    public class Screen
    {
        public static int sleepTimeout { get; set; }
        public static float dpi { get; internal set; } = 96f;
    }

    public class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public class SystemInfo
    {
        /// <summary>
        /// Every format is reported unsupported, whereas Unity reports what the device's graphics
        /// hardware supports.
        /// </summary>
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => false;
    }

    public class Debug
    {
        internal static TextWriter logFile;
        public static bool isDebugBuild { get; internal set; }

        static void Write(string level, object message) => (logFile ?? Player.Output).WriteLine(level + ": " + message);

        public static void Log(object message) => Write("Log", message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        public static void LogException(Exception exception) => Write("Exception", exception);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        // The start registers each asset under its path in a Resources folder.
        public static void Register(string path, Object asset) => assets[path] = asset;

        public static T Load<T>(string path) where T : Object
            => assets.TryGetValue(path, out var asset) ? asset as T : null;
    }
}
