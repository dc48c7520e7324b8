/*
 * Shared debugger declarations: a version constant, console alignment, default tab IDs with fixed
 * values, and delegates for visibility changes and completed actions.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SRDebugger
{
    using System;
    using Services;

    public delegate void VisibilityChangedDelegate(bool isVisible);

    public static class VersionInfo
    {
        /// <summary>
        /// A const is copied into callers at compile time, so other assemblies keep the old value
        /// until they are rebuilt.
        /// </summary>
        public const string Version = "1.7.1";
    }

    public enum ConsoleAlignment
    {
        Top,
        Bottom,
    }

    public delegate void ActionCompleteCallback(bool success);

    public enum DefaultTabs
    {
        SystemInformation = 0,
        Options = 1,
        Console = 2,
        Profiler = 3,
        BugReporter = 4,
    }
}
