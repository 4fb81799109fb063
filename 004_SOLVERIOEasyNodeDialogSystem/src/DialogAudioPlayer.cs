/*
 * Plays each dialog line's voice clip on one assigned AudioSource and stops it when the runner
 * skips a line, shows choices, ends or cancels a dialog. Start looks up the DialogRunner singleton
 * and throws if it or the AudioSource is missing. Only after that does it subscribe and set
 * _started. OnEnable and OnDisable do nothing until then, since Unity calls OnEnable before Start,
 * while _runner is still null. Every subscription first removes the same handlers, so repeated
 * enable cycles never attach a handler twice.
 */
using UnityEngine;

namespace SOLVERIO.EasyNodeDialogSystem
{
    // Subscribes to DialogRunner and plays presentation AudioClip and VoiceClip on AudioSources.
    public sealed class DialogAudioPlayer : MonoBehaviour
    {
        [Tooltip("Plays Line voice clips from LineReady.VoiceClip. Required.")]
        [SerializeField] private AudioSource _voiceAudioSource;

        /// <summary>
        /// Set only at the end of a successful Start. It gates the enable/disable handlers so they
        /// never touch a null _runner.
        /// </summary>
        private bool _started;
        private DialogRunner _runner;

        public void StopVoice()
        {
            StopVoiceImpl();
        }

        private void Start()
        {
            _runner = DialogRunner.Instance;
            if (_runner == null)
            {
                throw new System.InvalidOperationException("DialogAudioPlayer: DialogRunner.Instance is missing - place DialogRunner in the scene.");
            }

            if (_voiceAudioSource == null)
            {
                throw new System.InvalidOperationException("DialogAudioPlayer: AudioSource is not assigned in the Inspector.");
            }

            // Removing handlers that were never added is a no-op for C# events, so this clears any
            // earlier subscription before adding the handlers once.
            UnsubscribeRunner();
            SubscribeRunner();
            _started = true;
        }

        private void OnEnable()
        {
            if (!_started)
            {
                return;
            }

            UnsubscribeRunner();
            SubscribeRunner();
        }

        private void OnDisable()
        {
            if (!_started)
            {
                return;
            }

            UnsubscribeRunner();
            // Stops playback while disabled, because no handler is left to stop it on the next
            // line or on session end.
            StopVoice();
        }

        private void SubscribeRunner()
        {
            _runner.LineReady += HandleLineReady;
            _runner.LineSkipRequested += HandleLineSkipRequested;
            _runner.ChoicesReady += HandleChoicesReady;
            _runner.DialogEnded += HandleSessionClosed;
            _runner.DialogCancelled += HandleSessionClosed;
        }

        private void UnsubscribeRunner()
        {
            _runner.LineReady -= HandleLineReady;
            _runner.LineSkipRequested -= HandleLineSkipRequested;
            _runner.ChoicesReady -= HandleChoicesReady;
            _runner.DialogEnded -= HandleSessionClosed;
            _runner.DialogCancelled -= HandleSessionClosed;
        }

        private void StopVoiceImpl()
        {
            if (_voiceAudioSource.isPlaying)
            {
                _voiceAudioSource.Stop();
            }

            // Clearing the clip leaves the source empty, so a later Play call cannot replay the
            // previous line's voice.
            _voiceAudioSource.clip = null;
        }

        // Each line change stops the previous voice clip and plays the new one from LineData.VoiceClip.
        private void HandleLineReady(DialogLinePresentation line)
        {
            StopVoiceImpl();

            // A line without a voice clip stays silent after the previous clip was stopped above.
            if (line.VoiceClip == null)
            {
                return;
            }

            _voiceAudioSource.clip = line.VoiceClip;
            _voiceAudioSource.Play();
        }

        // LineDisplacement proceeds to the next Line without InputController - current voice clip is stopped.
        private void HandleLineSkipRequested()
        {
            StopVoiceImpl();
        }

        /// <summary>
        /// Reaching a choice ends the preceding line's voice so it does not play over the choice
        /// buttons.
        /// </summary>
        private void HandleChoicesReady(System.Collections.Generic.IReadOnlyList<DialogChoicePresentation> choices)
        {
            StopVoiceImpl();
        }

        private void HandleSessionClosed(DialogSessionInfo info)
        {
            StopVoiceImpl();
        }
        
    }
}
