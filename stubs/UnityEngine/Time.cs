// Stand-in for UnityEngine.Time: game and unscaled time advanced by the frame loop.
namespace UnityEngine
{
    public class Time
    {
        internal static bool inFixedStep;
        static float frameDelta;
        public static float time { get; internal set; }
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
