/*
 * Mirrors the game clock's time state on a HUD Image: spriteOk for Normal, spriteTimeout for
 * Expired, and a coroutine alternating both for Warning. OnEnable subscribes to the GameClock from
 * AppRoot and applies its current state, and OnDisable unsubscribes and stops the blink.
 * SetTimeState is the single handler for both the initial sync and later change events.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using NORDERIA.Bootstrap;
using NORDERIA.GameState;

namespace NORDERIA.UI.HUD
{
    [RequireComponent(typeof(Image))]
    public sealed class HudClockIcon : MonoBehaviour
    {
        [Header("Sprites")]
        [Tooltip("Sprite en TimeState.Normal (Watch_ok).")]
        [SerializeField] private Sprite spriteOk;
        [Tooltip("Sprite en TimeState.Expired (Watch_timeout).")]
        [SerializeField] private Sprite spriteTimeout;

        [Header("Parpadeo (TimeState.Warning)")]
        [Tooltip("Intervalo de parpadeo en segundos (uniforme).")]
        [SerializeField] private float blinkInterval = 0.5f;

        private Image _image;
        private Coroutine _blinkRoutine;
        /// <summary>
        /// Last applied state. It starts as Normal, so a first sync to Normal returns early and
        /// keeps whatever sprite the Image already holds.
        /// </summary>
        private TimeState _currentState = TimeState.Normal;

        private GameClock _clock;

        private void Awake()
        {
            _image = GetComponent<Image>();
        }

        /// <summary>
        /// Follows AppRoot's clock: its current state now and every change after.
        /// </summary>
        private void OnEnable()
        {
            _clock = AppRoot.Exists ? AppRoot.Instance.GameClock : null;
            if (_clock == null) return;
            _clock.OnTimeStateChanged += SetTimeState;
            SetTimeState(_clock.CurrentTimeState);
            // OnDisable stopped the blink, so an icon shown again during Warning starts it again.
            if (_currentState == TimeState.Warning) StartBlink();
        }

        private void OnDisable()
        {
            if (_clock != null) _clock.OnTimeStateChanged -= SetTimeState;
            _clock = null;
            StopBlink();
        }

        /// <summary>
        /// Actualiza el sprite según el estado del reloj. Arranca/para la corrutina de
        /// parpadeo cuando corresponde.
        /// </summary>
        public void SetTimeState(TimeState state)
        {
            if (_image == null) return;
            // Equal states return before StopBlink, so a repeated Warning event does not restart
            // the blink cycle.
            if (_currentState == state) return;

            _currentState = state;
            // Any running blink is stopped first, so a later blink step cannot overwrite the
            // Normal or Expired sprite.
            StopBlink();

            switch (state)
            {
                case TimeState.Normal:
                    SetSprite(spriteOk);
                    break;
                case TimeState.Warning:
                    StartBlink();
                    break;
                case TimeState.Expired:
                    SetSprite(spriteTimeout);
                    break;
            }
        }

        private void StartBlink()
        {
            // OnEnable can call this right after SetTimeState has already started the blink for a
            // new Warning state; the guard keeps a single coroutine.
            if (_blinkRoutine != null) return;
            _blinkRoutine = StartCoroutine(BlinkRoutine());
        }

        private void StopBlink()
        {
            if (_blinkRoutine != null)
            {
                StopCoroutine(_blinkRoutine);
                _blinkRoutine = null;
            }
        }

        private IEnumerator BlinkRoutine()
        {
            // Starts on spriteOk and toggles after each wait; with blinkInterval 0.5 each sprite
            // shows for half a second, making a full cycle of one second.
            bool showOk = true;
            while (true)
            {
                SetSprite(showOk ? spriteOk : spriteTimeout);
                showOk = !showOk;
                yield return new WaitForSeconds(blinkInterval);
            }
        }

        private void SetSprite(Sprite sprite)
        {
            // Unassigned sprites are skipped, leaving the previous sprite on screen.
            if (_image != null && sprite != null)
                _image.sprite = sprite;
        }
    }
}
