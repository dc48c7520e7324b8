/*
 * Three ways a monitor's value axis can behave: fixed, expansive or adaptive.
 */
namespace MonitorComponents
{
    public enum ValueAxisMode
    {
        Fixed,
        Expansive,
        Adaptive,
    }
}
