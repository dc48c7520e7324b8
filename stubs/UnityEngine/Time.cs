// Stand-in for UnityEngine.Time: game and unscaled time advanced by the frame loop.
namespace UnityEngine
{
    public class Time
    {
        internal static bool inFixedStep;
        static float frameDelta, frameTime;
        // As in Unity, inside FixedUpdate the time is that of the fixed step, which trails the frame's.
        public static float time { get => inFixedStep ? fixedTime : frameTime; internal set => frameTime = value; }
        public static float fixedTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float deltaTime
        {
            get => inFixedStep ? fixedDeltaTime * timeScale : frameDelta;
            internal set => frameDelta = value;
        }
    }
}
