/*
 * Named haptic feedback kinds, from selection and outcome cues to impacts.
 */
namespace MoreMountains.NiceVibrations
{
    public enum HapticTypes
    {
        Selection,
        Success,
        Warning,
        Failure,
        LightImpact,
        MediumImpact,
        HeavyImpact,
    }
}
