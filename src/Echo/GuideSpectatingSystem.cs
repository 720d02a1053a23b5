using System.Linq;
using Photon.Pun;

namespace Echo
{
    /// <summary>
    /// The guide's watch over the participants of the session.
    /// </summary>
    public class GuideSpectatingSystem : EchoSystem
    {
        /// <summary>
        /// The actor number of the participant the guide follows; -1 when none.
        /// </summary>
        public int FocusedClientNr { get; set; } = -1;

        /// <summary>
        /// The participants fill the guide's views in the order they joined, so the first view shows
        /// the participant with the lowest actor number; -1 when no participant is in the room.
        /// </summary>
        public int GetActorOfFirstOccupiedView()
        {
            if (!PhotonNetwork.InRoom)
            {
                return -1;
            }
            return PhotonNetwork.CurrentRoom.Players.Values.Where(player => !player.IsLocal)
                .Select(player => player.ActorNumber).DefaultIfEmpty(-1).Min();
        }
    }
}
