using UnityEngine;

namespace Echo
{
    /// <summary>
    /// The avatars of the session's players, as the guide sees them.
    /// </summary>
    public class GuidePlayerSystem : EchoSystem
    {
        public void SetTransparencyForAllExceptPlayer(int actorNumber)
        {
            foreach (PlayerProxyBehaviour proxy in FindObjectsByType<PlayerProxyBehaviour>(FindObjectsSortMode.None))
            {
                proxy.SetTransparent(proxy.ControllerActorNumber != actorNumber);
            }
        }
    }
}
