// Stand-in for the InControl types that the shipped vendor files name.
namespace InControl
{
    public class InputDevice { }
    public abstract class BindingSource { }
    public class BindingListenOptions { }
}
