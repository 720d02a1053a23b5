using System.Linq;
using UnityEngine;

namespace Echo.VoiceChat
{
    /// <summary>
    /// The player's voice input: which microphone is used.
    /// </summary>
    public class VoiceChatSystem : EchoSystem
    {
        private const string SELECTED_DEVICE_KEY = "SelectedAudioDevice";

        /// <summary>
        /// The microphone the player chose, else the first one there is.
        /// </summary>
        public string GetSelectedDeviceName()
        {
            return PlayerPrefUtility.TryGetString(SELECTED_DEVICE_KEY, out string device) ? device : Microphone.devices.FirstOrDefault();
        }
    }
}
