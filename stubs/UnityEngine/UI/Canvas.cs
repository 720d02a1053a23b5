// Stand-in for UnityEngine.Canvas: layout is not computed here, so forcing an update does nothing.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases() { }
    }
}
