// Stand-in for Unity's UnityEngine.Time (engine stand-in): simulated time, advanced by Engine.Frame.
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }

        public static float time { get; internal set; }

        public static float realtimeSinceStartup { get; internal set; }
    }
}
