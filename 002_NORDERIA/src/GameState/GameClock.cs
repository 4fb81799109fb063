/*
 * Counts down the game time stored in the shared GameState, which it reaches through AppRoot, by
 * subtracting Time.deltaTime on each frame while running. StartCountdown writes the duration and
 * starts the clock. Update then decrements the time, clamps it at zero and raises OnTimeChanged on
 * every running frame. It raises OnTimeStateChanged only when the Normal/Warning/Expired
 * classification changes, and reaching Expired stops the clock by itself. The clock keeps no time
 * of its own, so replacing the service's state changes what it reads and writes.
 */
using System;
using UnityEngine;
using NORDERIA.Bootstrap;

namespace NORDERIA.GameState
{
    /// <summary>
    /// Reloj de juego: cuenta atrás Time.deltaTime.
    /// Emite eventos al cambiar tiempo o TimeState. No depende de UI ni NORDERIA.UI.
    /// </summary>
    public sealed class GameClock : MonoBehaviour
    {
        [Header("Configuración")]
        [Tooltip("Segundos restantes a partir de los cuales se pasa a TimeState.Warning. Por defecto 10s. Configurable en runtime con SetWarningThreshold.")]
        [SerializeField] private float warningThreshold = 10f;

        /// <summary>
        /// The running flag is kept here and not in GameState, so LoadState and ResetToDefaults on
        /// the service leave it untouched.
        /// </summary>
        private bool _isRunning;

        public float TimeRemaining
        {
            get
            {
                var svc = GetGameStateService();
                // When no AppRoot exists, the properties report 0 and Normal instead of failing.
                return svc != null ? svc.Current.timeRemaining : 0f;
            }
        }

        public TimeState CurrentTimeState
        {
            get
            {
                var svc = GetGameStateService();
                return svc != null ? svc.Current.timeState : TimeState.Normal;
            }
        }

        public bool IsRunning => _isRunning;

        public event Action<float> OnTimeChanged;
        public event Action<TimeState> OnTimeStateChanged;

        private void Update()
        {
            if (!_isRunning) return;

            var svc = GetGameStateService();
            if (svc == null) return;

            var state = svc.Current;
            // An expired state stays frozen even if ResumeCountdown sets the flag again; only
            // StartCountdown or ResetClock rewrites it.
            if (state.timeState == TimeState.Expired) return;

            state.timeRemaining -= Time.deltaTime;

            if (state.timeRemaining < 0f)
                state.timeRemaining = 0f;

            OnTimeChanged?.Invoke(state.timeRemaining);

            // Example with the default threshold of 10: going from 10.3 to 9.8 switches Normal to
            // Warning once, and later frames fire no state event until the time reaches 0.
            var newState = EvaluateTimeState(state.timeRemaining);
            if (newState != state.timeState)
            {
                state.timeState = newState;
                OnTimeStateChanged?.Invoke(newState);

                if (newState == TimeState.Expired)
                    _isRunning = false;
            }
        }

        private TimeState EvaluateTimeState(float remaining)
        {
            // Checked first so that exactly zero counts as Expired, not Warning, even when the
            // threshold is 0.
            if (remaining <= 0f)
                return TimeState.Expired;
            if (remaining <= warningThreshold)
                return TimeState.Warning;
            return TimeState.Normal;
        }

        public void StartCountdown(float duration)
        {
            var svc = GetGameStateService();
            if (svc == null) return;

            svc.Current.timeRemaining = duration;
            svc.Current.timeState = TimeState.Normal;
            _isRunning = true;

            // Both events fire even when the values are unchanged, so listeners refresh on every
            // restart.
            OnTimeChanged?.Invoke(duration);
            OnTimeStateChanged?.Invoke(TimeState.Normal);
        }

        public void SetWarningThreshold(float seconds)
        {
            // Negative input clamps to 0, which removes the Warning phase; the new value applies
            // on the next Update.
            warningThreshold = Mathf.Max(0f, seconds);
        }

        public void PauseCountdown()
        {
            _isRunning = false;
        }

        public void ResumeCountdown()
        {
            _isRunning = true;
        }

        public void StopCountdown()
        {
            _isRunning = false;
        }

        public void ResetClock()
        {
            var svc = GetGameStateService();
            if (svc == null) return;

            svc.Current.timeRemaining = 0f;
            svc.Current.timeState = TimeState.Normal;
            _isRunning = false;

            OnTimeChanged?.Invoke(0f);
            OnTimeStateChanged?.Invoke(TimeState.Normal);
        }

        private static GameStateService GetGameStateService()
        {
            // Returns null before AppRoot exists, and each caller treats that as a no-op.
            return AppRoot.Exists ? AppRoot.Instance.GameState : null;
        }
    }
}
