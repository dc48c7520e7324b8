/*
 * Contract to enable the debug trigger and set its pin alignment.
 */
namespace SRDebugger.Services
{
    using UnityEngine;

    public interface IDebugTriggerService
    {
        bool IsEnabled { get; set; }

        PinAlignment Position { get; set; }
        
    }
}
