// Stand-in for NiceVibrations (a device's haptics, not rebuilt): prints the haptic.
namespace MoreMountains.NiceVibrations
{
    public static class MMVibrationManager
    {
        public static void Haptic(HapticTypes type, bool defaultToRegularVibrate = false)
            => UnityEngine.Player.Output.WriteLine("Haptic: " + type);
    }
}
