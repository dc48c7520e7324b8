/*
 * Enumerates input device classes, controller styles and input range types. Unknown or None is the
 * zero value of each enum.
 */
namespace InControl
{
    public enum InputDeviceClass
    {
        Unknown,
        Keyboard,
        Mouse,
        Controller,
        Remote,
        FlightStick,
    }

    /// <summary>
    /// Members are numbered implicitly from 0, so Unknown is 0 and Oculus is 21. Inserting a member
    /// shifts the value of every member after it.
    /// </summary>
    public enum InputDeviceStyle
    {
        Unknown,
        Xbox360,
        XboxOne,
        PlayStation2,
        PlayStation3,
        PlayStation4,
        PlayStationVita,
        PlayStationMove,
        Ouya,
        Steam,
        AppleMFi,
        AmazonFireTV,
        NVIDIAShield,
        NintendoNES,
        NintendoSNES,
        Nintendo64,
        NintendoGameCube,
        NintendoWii,
        NintendoWiiU,
        NintendoSwitch,
        Vive,
        Oculus,
    }

    /// <summary>
    /// Implicit numbering makes None 0 and Everything 9, so any stored numbers depend on this
    /// order.
    /// </summary>
    public enum InputRangeType
    {
        None,
        MinusOneToOne,
        OneToMinusOne,
        ZeroToOne,
        ZeroToMinusOne,
        OneToZero,
        MinusOneToZero,
        ZeroToNegativeInfinity,
        ZeroToPositiveInfinity,
        Everything,
    }
}
