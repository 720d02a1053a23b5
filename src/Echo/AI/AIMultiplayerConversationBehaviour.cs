/*
 * Extends the conversation behaviour for networked sessions. It plays streamed response audio and,
 * when the app asks for client synchronization, mirrors each clip through an audio synchronizer.
 * It also aims the character's eyes at whichever player owns it. Ownership changes arrive through
 * OnOwnerChanged, and CanBeTakenOverForConversation checks both local busy state and the owner's
 * networked IsConversingWithAI property. Awake fetches both components from the same GameObject.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Echo.Networking;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Utilities.Async;

namespace Echo.AI
{
    public class AIMultiplayerConversationBehaviour : AIConversationBehaviour, IAIMultiplayerBehaviour
    {
        private AIMultiplayerAudioSynchronizer _audioSynchronizer;
        private PhotonView _photonView;

        protected override void Awake()
        {
            base.Awake();
            _audioSynchronizer = GetComponent<AIMultiplayerAudioSynchronizer>();
            _photonView = GetComponent<PhotonView>();
        }

        /// <summary>
        /// When the master client takes ownership, the eyes are released and the talk animation
        /// stops unless a scenario is playing. For any other owner the eyes follow that player's
        /// proxy head, and nothing changes if no proxy is found.
        /// </summary>
        public void OnOwnerChanged(Player newOwner, Player previousOwner)
        {
            if (newOwner.IsMasterClient)
            {
                _eyes.lookTarget = null;
                if (!EchoApp.GetIsPlayingScenario())
                {
                    _animator.SetBool(TalkAnimationId, false);
                }
            }
            else
            {
                var proxy = PlayerProxyBehaviour.Find(newOwner.ActorNumber);
                if (proxy == null)
                {
                    return;
                }

                _eyes.lookTarget = proxy.Head;
            }
        }

        public bool CanBeTakenOverForConversation()
        {
            if (IsBusy)
            {
                // Can't take over, in the middle of something else.
                return false;
            }

            // A missing property counts as not conversing, so an owner that never set the flag can
            // be taken over.
            return !PUNSession.TryGetPlayerProperty(_photonView.OwnerActorNr, "IsConversingWithAI",
                out bool isConversingWithAI) || !isConversingWithAI;
        }

        /// <summary>
        /// Waits for any late reaction to end, then plays queued clips one at a time. It keeps
        /// looping until the queue is empty, nothing is playing and the full response audio has
        /// been marked processed.
        /// </summary>
        protected override async Task ProcessIncomingAudioStreamAsync(CancellationToken cancellationToken)
        {
            await Awaiters.UnityMainThread;
            if (IsGivingLateReaction)
            {
                // Still giving a reaction.
                while (IsGivingLateReaction)
                {
                    await Task.Yield();
                    // Cancelling here returns quietly, whereas cancelling during playback below
                    // throws.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    await Awaiters.UnityMainThread;
                }
            }

            _animator.SetBool(TalkAnimationId, true);
            // !_responseAudioProcessed keeps the loop alive between clips that are still arriving,
            // even when the queue is momentarily empty.
            while (_audioStreamQueue.Count > 0 || _audioSource.isPlaying || !_responseAudioProcessed)
            {
                // A clip starts only after the previous one has stopped, so clips never overlap.
                if (!_audioSource.isPlaying && _audioStreamQueue.TryDequeue(out AudioClip clip))
                {
                    if (EchoApp.ShouldSynchronizeClients())
                    {
                        _audioSynchronizer.Record(clip);
                    }

                    _audioSource.PlayOneShot(clip);
                }

                await Task.Yield();
                if (cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException();
                }
            }

            _animator.SetBool(TalkAnimationId, false);
            if (EchoApp.ShouldSynchronizeClients())
            {
                _audioSynchronizer.StopRecording();
            }

            // Reached only when playback finishes without cancellation, because cancellation
            // throws before this point.
            _messageBoard.CompleteMessagePromiseIfPossible();
        }

        public override async Task PostGenericResponseAudioAsync(GenericAIResponseType type, CancellationToken cancellationToken)
        {
            await Awaiters.UnityMainThread;
            var clip = GetGenericResponse(type).Clip;
            if (EchoApp.ShouldSynchronizeClients())
            {
                // Uses the one-shot recording call, and no StopRecording follows it in this
                // method.
                _audioSynchronizer.RecordOneShot(clip);
            }

            _audioSource.PlayOneShot(clip);
            while (_audioSource.isPlaying)
            {
                await Task.Yield();
                if (cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException();
                }
            }

            // GENERIC_POST_RESPONSE_DELAY pause after a generic response. Cancellation during it is
            // swallowed, so the method then returns normally.
            try
            {
                // The delay is converted from seconds to milliseconds; for example, 0.5 would give
                // 500.
                await Task.Delay(Mathf.RoundToInt(GENERIC_POST_RESPONSE_DELAY * 1000f), cancellationToken);
            }
            catch (TaskCanceledException)
            {
                // Ignored.
            }
        }
    }
}
