// Stand-in for Photon.Pun's networked-object types: PhotonView (ids, ownership, RPCs), the Pun base behaviours, callback interfaces and enums.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public enum ViewSynchronization { Off, ReliableDeltaCompressed, Unreliable, UnreliableOnChange }

    public enum OwnershipOption { Fixed, Takeover, Request }

    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public struct PhotonMessageInfo
    {
        public readonly Player Sender;
        public readonly PhotonView photonView;

        public PhotonMessageInfo(Player sender, PhotonView view)
        {
            Sender = sender;
            photonView = view;
        }
    }

    public interface IPunPrefabPool
    {
        /// <summary>Returns the new object inactive; Photon activates it.</summary>
        GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);

        void Destroy(GameObject gameObject);
    }

    public interface IPunInstantiateMagicCallback
    {
        void OnPhotonInstantiate(PhotonMessageInfo info);
    }

    public interface IPunOwnershipCallbacks
    {
        void OnOwnershipRequest(PhotonView targetView, Player requestingPlayer);
        void OnOwnershipTransfered(PhotonView targetView, Player previousOwner);
    }

    public class PhotonView : MonoBehaviour
    {
        public ViewSynchronization Synchronization = ViewSynchronization.UnreliableOnChange;
        public OwnershipOption OwnershipTransfer = OwnershipOption.Fixed;

        /// <summary>0 for an object of the scene (the room owns it and the master client controls it).</summary>
        internal int m_OwnerActorNr;

        public int ViewID { get; set; }

        public object[] InstantiationData { get; set; }

        public int OwnerActorNr => m_OwnerActorNr;

        public Player Owner => PhotonNetwork.GetPlayer(m_OwnerActorNr);

        /// <summary>The owner while it is in the room, otherwise the master client (the local player outside a room).</summary>
        public int ControllerActorNr => PhotonNetwork.GetPlayer(m_OwnerActorNr) != null
            ? m_OwnerActorNr
            : (PhotonNetwork.MasterClient ?? PhotonNetwork.LocalPlayer).ActorNumber;

        public Player Controller => PhotonNetwork.GetPlayer(ControllerActorNr);

        public bool IsMine => ControllerActorNr == PhotonNetwork.LocalPlayer.ActorNumber;

        public static PhotonView Find(int viewID)
        {
            return EngineLoop.AllGameObjects().SelectMany(go => go.GetComponents<PhotonView>()).FirstOrDefault(view => view.ViewID == viewID);
        }

        public void TransferOwnership(Player newOwner) => TransferOwnership(newOwner.ActorNumber);

        /// <summary>Changes the owner at once; the ownership callback targets get OnOwnershipTransfered with the previous owner.</summary>
        public void TransferOwnership(int newOwnerId)
        {
            if (newOwnerId == m_OwnerActorNr) return;
            Player previousOwner = Owner;
            m_OwnerActorNr = newOwnerId;
            PhotonNetwork.Fire<IPunOwnershipCallbacks>(t => t.OnOwnershipTransfered(this, previousOwner));
        }

        /// <summary>Takeover transfers to the local player; Request asks the current owner (this client) through OnOwnershipRequest; Fixed does nothing.</summary>
        public void RequestOwnership()
        {
            if (OwnershipTransfer == OwnershipOption.Takeover) TransferOwnership(PhotonNetwork.LocalPlayer);
            else if (OwnershipTransfer == OwnershipOption.Request) PhotonNetwork.Fire<IPunOwnershipCallbacks>(t => t.OnOwnershipRequest(this, PhotonNetwork.LocalPlayer));
        }

        /// <summary>All, AllBuffered and MasterClient run at once here, the ViaServer targets on the next frame; all but MasterClient go to SentToOthers when others are in the room.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (target != RpcTarget.MasterClient && PhotonNetwork.CurrentRoom?.PlayerCount > 1) PhotonNetwork.SentToOthers.Add((this, methodName, parameters));
            if (target == RpcTarget.Others || target == RpcTarget.OthersBuffered) return;
            if (target == RpcTarget.AllViaServer || target == RpcTarget.AllBufferedViaServer) EngineLoop.Post(() => ExecuteRpc(methodName, parameters));
            else ExecuteRpc(methodName, parameters);
        }

        public void RPC(string methodName, Player targetPlayer, params object[] parameters)
        {
            if (targetPlayer.IsLocal) ExecuteRpc(methodName, parameters);
        }

        /// <summary>Calls the [PunRPC] method of that name on every script of the object; a last PhotonMessageInfo parameter is filled in.</summary>
        private void ExecuteRpc(string methodName, object[] parameters)
        {
            parameters ??= Array.Empty<object>();
            var info = new PhotonMessageInfo(PhotonNetwork.LocalPlayer, this);
            bool found = false;
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                foreach (MethodInfo method in behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (method.Name != methodName || !method.IsDefined(typeof(PunRPC), true)) continue;
                    ParameterInfo[] declared = method.GetParameters();
                    object[] arguments = parameters;
                    if (declared.Length == parameters.Length + 1 && declared[^1].ParameterType == typeof(PhotonMessageInfo)) arguments = parameters.Append(info).ToArray();
                    else if (declared.Length != parameters.Length) continue;
                    found = true;
                    try
                    {
                        if (method.Invoke(behaviour, arguments) is IEnumerator routine) behaviour.StartCoroutine(routine);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e);
                    }
                }
            }

            if (!found) Debug.LogError($"RPC method '{methodName}' with {parameters.Length} parameters not found on the PhotonView of '{name}'.");
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        private PhotonView _photonView;

        public PhotonView photonView => _photonView ? _photonView : (_photonView = GetComponent<PhotonView>());
    }
}
