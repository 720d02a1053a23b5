/*
 * Plays a local character's speech on its audio source, both canned replies and streamed reply
 * clips queued by the base conversation behaviour. Both loops poll once per yielded frame on the
 * Unity main thread and throw OperationCanceledException when the token is cancelled. The
 * streaming path holds the talk animation on until the queue is empty, nothing is playing and the
 * response audio is flagged processed, then completes the message board promise.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Utilities.Async;
using CrazyMinnow.SALSA;
using UnityEngine;

namespace Echo.AI
{
    public class AILocalConversationBehaviour : AIConversationBehaviour
    {
        private AILocalAudioSynchronizer _audioSynchronizer = null;

        protected override void Awake()
        {
            base.Awake();
            _audioSynchronizer = GetComponent<AILocalAudioSynchronizer>();
        }

        /// <summary>
        /// Plays a canned reply, waits for it to finish, then pauses GENERIC_POST_RESPONSE_DELAY
        /// seconds, e.g. 2 gives a 2000 ms delay.
        /// </summary>
        public override async Task PostGenericResponseAudioAsync(GenericAIResponseType type, CancellationToken cancellationToken)
        {
            await Awaiters.UnityMainThread;

            AudioClip genericAudioClip = GetGenericResponse(type).Clip;
            _audioSource.PlayOneShot(genericAudioClip);
            
            while (_audioSource.isPlaying)
            {
                await Task.Yield();
                
                if (cancellationToken.IsCancellationRequested)
                    throw new OperationCanceledException();
            }

            try
            {
                // A cancel during this pause is swallowed and the method returns normally, while a
                // cancel during playback above throws.
                await Task.Delay(Mathf.RoundToInt(GENERIC_POST_RESPONSE_DELAY * 1000f), cancellationToken);
            }
            catch (TaskCanceledException)
            {
            }
        }

        protected override async Task ProcessIncomingAudioStreamAsync(CancellationToken cancellationToken)
        {
            await Awaiters.UnityMainThread;
            await Task.Yield();

            if (cancellationToken.IsCancellationRequested)
                return;
            
            await Awaiters.UnityMainThread;
            
            // Talking starts only after a late reaction finishes; this wait does not check the
            // token.
            while (IsGivingLateReaction)
                await Task.Yield();
            
            _animator.SetBool(TalkAnimationId, true);
            
            // Keeps going while clips are queued, one is playing, or more may still arrive because
            // the response is not fully processed.
            while (_audioStreamQueue.Count > 0 || _audioSource.isPlaying || !_responseAudioProcessed)
            {
                // A clip starts only when the source is silent, so queued clips play back to back
                // without overlapping.
                if (!_audioSource.isPlaying && _audioStreamQueue.TryDequeue(out AudioClip audioClip))
                {
                    _audioSource.PlayOneShot(audioClip);
                }
                
                await Task.Yield();
                
                if (cancellationToken.IsCancellationRequested)
                    throw new OperationCanceledException();
            }

            _animator.SetBool(TalkAnimationId, false);
            _messageBoard.CompleteMessagePromiseIfPossible();
        }
    }
}
