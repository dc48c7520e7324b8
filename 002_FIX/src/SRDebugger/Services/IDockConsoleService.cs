/*
 * Contract for the docked console's visibility, expansion and top-or-bottom alignment, plus a
 * delegate for console-update notices.
 */
namespace SRDebugger.Services
{
    using SRDebugger;
    using SRF;

    public delegate void ConsoleUpdatedEventHandler(IConsoleService console);

    public interface IDockConsoleService
    {
        bool IsVisible { get; set; }

        bool IsExpanded { get; set; }

        ConsoleAlignment Alignment { get; set; }
        
    }
}
