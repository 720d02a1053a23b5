// Stand-in for UnityEngine.Canvas: the scale factor of a UI canvas; no layout pass runs here, so forcing one changes nothing.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public float scaleFactor = 1f;

        public static void ForceUpdateCanvases() { }
    }
}
