using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Photon.Pun;
using Photon.Realtime;

namespace Echo.Networking
{
    public class RoomList
    {
        private readonly Dictionary<string, RoomInfo> _list = new Dictionary<string, RoomInfo>();

        private const int SESSION_ID_FIELD_LENGTH = 6;

        /// <summary>
        /// Photon sends room lists as changes only, so entries are merged into the list or removed
        /// rather than replacing it.
        /// </summary>
        public void Update(List<RoomInfo> roomList)
        {
            foreach(RoomInfo item in roomList)
            {
                if(item.RemovedFromList)
                    _list.Remove(item.Name);
                else
                    _list[item.Name] = item;
            }
        }
        
        /// <summary>
        /// Only rooms already seen in lobby updates are searched, so a room missing from the list
        /// can still clash.
        /// </summary>
        public RoomInfo FindRoomWithCustomProperty(string customPropertyName, object value)
        {
            if (_list.Count == 0)
                return null;

            foreach (RoomInfo room in _list.Values)
            {
                if (room.CustomProperties.ContainsKey(customPropertyName) &&
                    room.CustomProperties[customPropertyName].Equals(value))
                {
                    return room;
                }
            }

            return null;
        }

        /// <summary>
        /// Get a random name in the format of 6 hexadecimal letters, that is not already in use in the lobby.
        /// This is necessary because in the room list, we would like to search for review rooms based on the editor name they were made with, but this can give
        /// duplicates. This way, we are sure that the name is unique.
        /// </summary>
        public string GetOriginalSessionIdForRoom()
        {
            // The loop makes up to 10 tries; it throws only if the last candidate is taken too.
            int attempts = 0;
            string sessionId;

            do
            {
                attempts++;
                sessionId = GenerateRandomSessionId(SESSION_ID_FIELD_LENGTH);
            }
            while (FindRoomWithCustomProperty(PUNSession.SESSION_ID_PROPERTY, sessionId) != null &&
                   attempts < 10);

            if (FindRoomWithCustomProperty(PUNSession.SESSION_ID_PROPERTY, sessionId) != null)
                throw new Exception("Failed to generate a unique session id.");

            return sessionId;
        }

        private static string GenerateRandomSessionId(int length)
        {
            // Each byte gives two hex characters, so 3 bytes become 6 uppercase characters, for
            // example "A1B2C3". An odd length would lose a character.
            byte[] randomBuffer = new byte[length / 2];
            using (RandomNumberGenerator cryptoprovider = RandomNumberGenerator.Create())
            {
                cryptoprovider.GetBytes(randomBuffer);
            }
            return BitConverter.ToString(randomBuffer).Replace("-", "");
        }
    }
}
