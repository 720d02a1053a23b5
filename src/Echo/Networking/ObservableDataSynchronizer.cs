using ExitGames.Client.Photon;
using Photon.Pun;

namespace Echo.Networking
{
    /// <summary>
    /// Sends an avatar's observable values to the other clients, which keep the latest of each.
    /// </summary>
    public class ObservableDataSynchronizer : MonoBehaviourPun
    {
        public Hashtable Data { get; } = new Hashtable();

        public void SynchronizeData(Hashtable data)
        {
            photonView.RPC(nameof(ReceiveData), RpcTarget.Others, data);
        }

        [PunRPC]
        private void ReceiveData(Hashtable data)
        {
            foreach (var entry in data)
            {
                Data[entry.Key] = entry.Value;
            }
        }
    }
}
