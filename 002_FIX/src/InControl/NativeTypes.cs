/*
 * Value types for native input: a device transport kind stored as a ushort, startup options, and a
 * four-part version number.
 */
namespace InControl
{
    public enum NativeDeviceTransportType : ushort
    {
        Unknown,
        USB,
        Bluetooth,
    }

    public struct NativeInputOptions
    {
        public ushort updateRate;
        public int enableXInput;
        public int preventSleep;
    }

    public struct NativeVersionInfo
    {
        public uint major;
        public uint minor;
        public uint patch;
        public uint build;
    }
}
