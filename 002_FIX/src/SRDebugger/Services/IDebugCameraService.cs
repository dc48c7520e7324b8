/*
 * Contract exposing the camera the debugger uses.
 */
using UnityEngine;

namespace SRDebugger.Services
{
    public interface IDebugCameraService
    {
        Camera Camera { get; }
    }
}
