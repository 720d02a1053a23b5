// Stand-in for UnityEngine.Screen, Display and Cursor: window size, the display's native size and the cursor state.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1280;

        public static int height { get; private set; } = 720;

        public static bool fullScreen { get; set; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The new size shows at once here; Unity applies a resolution change only after the
            // current frame ends.
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public class Display
    {
        public static Display main { get; } = new Display();

        public int systemWidth { get; set; } = 1920;

        public int systemHeight { get; set; } = 1080;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        static Cursor() => EngineLoop.Resetting += () => (visible, lockState) = (true, CursorLockMode.None);

        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; }
    }
}
