using Echo.Networking;
using Photon.Pun;
using UnityEngine;

namespace Echo
{
    /// <summary>
    /// The avatars of the session's players, as the guide sees them.
    /// </summary>
    public class GuidePlayerSystem : EchoSystem
    {
        private void Awake() => PhotonNetwork.PrefabPool = new AddressablePunPrefabPool();

        public void SetTransparencyForAllExceptPlayer(int actorNumber)
        {
            foreach (PlayerProxyBehaviour proxy in FindObjectsByType<PlayerProxyBehaviour>(FindObjectsSortMode.None))
            {
                proxy.SetTransparent(proxy.ControllerActorNumber != actorNumber);
            }
        }
    }
}
