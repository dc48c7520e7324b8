// Stand-in for Odin Inspector's attributes: inspector-only, they do nothing at run time.
using System;

namespace Sirenix.OdinInspector
{
    public enum ButtonSizes { Small, Medium, Large, Gigantic }
    public enum InfoMessageType { None, Info, Warning, Error }

    /// <summary>
    /// Arguments are discarded here; the real Odin attributes keep them as members.
    /// </summary>
    public sealed class BoxGroupAttribute : Attribute { public BoxGroupAttribute(string group) { } }
    public sealed class ButtonAttribute : Attribute { public ButtonAttribute() { } public ButtonAttribute(ButtonSizes size) { } }
    public sealed class InfoBoxAttribute : Attribute { public InfoBoxAttribute(string message, InfoMessageType infoMessageType = InfoMessageType.Info) { } }
    public sealed class ReadOnlyAttribute : Attribute { }
    public sealed class TitleAttribute : Attribute { public TitleAttribute(string title) { } }
}
