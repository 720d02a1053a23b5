using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace Echo.AI
{
    /// <summary>
    /// Lets the other players of a session hear the character: the clips its owner plays are sent
    /// through the character's view and played on their copy's audio source, whose lip-sync
    /// follows. A reply's clips play there one after another with the talk animation, until its
    /// recording stops; a one-shot clip plays at once.
    /// </summary>
    [RequireComponent(typeof(PhotonView))]
    public class AIMultiplayerAudioSynchronizer : MonoBehaviourPun
    {
        private static readonly int TalkAnimationId = Animator.StringToHash("Talk");

        private readonly Queue<AudioClip> _receivedClips = new();
        private bool _isReceivingRecording;
        private bool _isTalking;
        private AICharacterComponent _characterComponent;

        private void Awake()
        {
            _characterComponent = GetComponent<AICharacterComponent>();
        }

        /// <summary>
        /// Sends a clip of the reply being spoken.
        /// </summary>
        public void Record(AudioClip clip) => Send(clip, false);

        /// <summary>
        /// Ends the reply: the others stop talking once its clips have played.
        /// </summary>
        public void StopRecording() => photonView.RPC(nameof(OnRecordingStopped), RpcTarget.Others);

        /// <summary>
        /// Sends a clip that stands alone, such as a generic line.
        /// </summary>
        public void RecordOneShot(AudioClip clip) => Send(clip, true);

        private void Send(AudioClip clip, bool isOneShot)
        {
            var samples = new float[clip.samples * clip.channels];
            clip.GetData(samples, 0);
            photonView.RPC(nameof(OnClipRecorded), RpcTarget.Others, samples, clip.channels, clip.frequency, isOneShot);
        }

        [PunRPC]
        private void OnClipRecorded(float[] samples, int channels, int frequency, bool isOneShot)
        {
            AudioClip clip = AudioClip.Create("RecordedClip", samples.Length / channels, channels, frequency, false);
            clip.SetData(samples, 0);
            if (isOneShot)
            {
                _characterComponent.LocalAudioSource.PlayOneShot(clip);
                return;
            }

            _isReceivingRecording = true;
            _receivedClips.Enqueue(clip);
        }

        [PunRPC]
        private void OnRecordingStopped() => _isReceivingRecording = false;

        private void Update()
        {
            AudioSource audioSource = _characterComponent.LocalAudioSource;
            if (audioSource.isPlaying)
                return;

            // A clip is only taken when the source is idle, so the reply's clips play in order.
            if (_receivedClips.TryDequeue(out AudioClip clip))
            {
                SetTalking(true);
                audioSource.PlayOneShot(clip);
            }
            else if (_isTalking && !_isReceivingRecording)
            {
                SetTalking(false);
            }
        }

        private void SetTalking(bool isTalking)
        {
            _isTalking = isTalking;
            GetComponentInChildren<Animator>().SetBool(TalkAnimationId, isTalking);
        }
    }
}
