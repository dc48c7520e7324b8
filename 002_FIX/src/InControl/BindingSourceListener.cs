/*
 * Declares a resettable listener that, given options and a device, listens for and returns a
 * binding source. It also declares enums naming the kinds of binding source and why a binding gets
 * rejected.
 */
namespace InControl
{
    public interface BindingSourceListener
    {
        void Reset();

        BindingSource Listen(BindingListenOptions listenOptions, InputDevice device);
    }

    public enum BindingSourceRejectionType
    {
        None,
        DuplicateBindingOnAction,
        DuplicateBindingOnActionSet,
    }

    public enum BindingSourceType
    {
        None,
        DeviceBindingSource,
        KeyBindingSource,
        MouseBindingSource,
        UnknownDeviceBindingSource,
    }
}
