// Stand-in for the Oculus XR plugin's namespace (Unity.XR.Oculus), which scripts import; nothing of it is called.
namespace Unity.XR.Oculus
{
    public static class Utils { }
}
