// Stand-in for ExitGames.Client.Photon (Photon's transport library): the property Hashtable, received events and send options.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's key/value table for custom properties.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        /// <summary>Applies changed properties: a null value removes the key, as Photon does.</summary>
        internal void Merge(Hashtable changes)
        {
            if (changes == null) return;
            foreach (KeyValuePair<object, object> pair in changes)
            {
                if (pair.Value == null) Remove(pair.Key);
                else this[pair.Key] = pair.Value;
            }
        }
    }

    /// <summary>An event as it arrives at a client.</summary>
    public class EventData
    {
        public byte Code;
        public object CustomData;
        public int Sender;
    }

    public struct SendOptions
    {
        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };

        public bool Reliability;
    }
}
