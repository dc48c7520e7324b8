// Stand-in for the SRDebugger and SRF types that the shipped vendor files name.
using UnityEngine;

namespace SRDebugger
{
    public class BugReport { }
    public enum PinAlignment { TopLeft, TopRight, BottomLeft, BottomRight, CenterLeft, CenterRight, TopCenter, BottomCenter }
}

namespace SRDebugger.Services
{
    public interface IConsoleService { }
}

namespace SRF
{
    public abstract class SRMonoBehaviour : MonoBehaviour
    {
        public GameObject CachedGameObject => gameObject;
    }
}
