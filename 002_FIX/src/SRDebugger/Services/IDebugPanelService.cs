/*
 * Contract for the debug panel: loaded and visible state, a nullable active tab, unloading,
 * opening tabs, and visibility-change events.
 */
using System;

namespace SRDebugger.Services
{

    public interface IDebugPanelService
    {
        bool IsLoaded { get; }

        bool IsVisible { get; set; }

        DefaultTabs? ActiveTab { get; }

        event Action<IDebugPanelService, bool> VisibilityChanged;

        void Unload();

        void OpenTab(DefaultTabs tab);

    }
}
