// Stand-in for UnityEngine.Assertions (the engine's assertion helpers).
namespace UnityEngine.Assertions
{
    /// <summary>Imported by AIMultiplayerActionBehaviour; nothing of it is called.</summary>
    public static class Assert { }
}
