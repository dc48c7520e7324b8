/*
 * Contracts for reading a control's value and state from a device, and for updates driven by a
 * tick and a delta time.
 */
namespace InControl
{
    public interface InputControlSource
    {
        float GetValue(InputDevice inputDevice);

        bool GetState(InputDevice inputDevice);
    }

    public interface IUpdateable
    {
        void Update(ulong updateTick, float deltaTime);
    }
}
