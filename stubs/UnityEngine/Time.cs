// Stand-in for UnityEngine.Time: virtual time advanced by EngineLoop, one fixed step a frame.
namespace UnityEngine
{
    public static class Time
    {
        public static float time => (float)EngineLoop.s_Time;

        public static float deltaTime => EngineLoop.DeltaTime;

        public static float fixedDeltaTime => EngineLoop.DeltaTime;

    }
}
