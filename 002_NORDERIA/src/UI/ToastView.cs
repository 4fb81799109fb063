/*
 * Shows toast messages requested through the app's message service and hides them after a delay. A
 * request applies optional theme styling, then Show sets the text, makes the group visible and
 * restarts the hide timer. When the timer ends, the group is hidden and the message service is
 * told the toast closed.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using NORDERIA.Bootstrap;
using NORDERIA.Messages;
namespace NORDERIA.UI
{
    /// <summary>
    /// Toast (burbuja): muestra un mensaje y se oculta solo pasado el tiempo indicado (o defaultDuration).
    /// Se suscribe a MsgMaster para recibir las peticiones de toast.
    /// </summary>
    public sealed class ToastView : MonoBehaviour
    {
        [SerializeField] private CanvasGroup group;
        [SerializeField] private TMP_Text text;
        [SerializeField] private float defaultDuration = 2f;
        private Coroutine _hideRoutine;
        private MsgMaster _msgMaster;
        private void Start()
        {
            TrySubscribe();
        }
        private void OnEnable()
        {
            TrySubscribe();
        }
        private void OnDisable()
        {
            Unsubscribe();
        }
        private void TrySubscribe()
        {
            // OnEnable and Start both call this, so the early return keeps the handler from being
            // attached twice, while Start can still subscribe if the service was missing at
            // OnEnable.
            if (_msgMaster != null)
            {
                return;
            }
            if (!AppRoot.Exists)
            {
                return;
            }
            _msgMaster = AppRoot.Instance.MsgMaster;
            if (_msgMaster != null)
            {
                _msgMaster.OnToastRequested += HandleToastRequested;
            }
        }
        private void Unsubscribe()
        {
            if (_msgMaster != null)
            {
                _msgMaster.OnToastRequested -= HandleToastRequested;
                // Dropping the reference lets the next OnEnable subscribe again.
                _msgMaster = null;
            }
        }
        private void HandleToastRequested(string message, float duration, UITheme theme)
        {
            // --- Aplicar theme si viene ---
            if (theme != null && theme.toast != null)
            {
                if (text != null && theme.toast.font != null)
                {
                    text.font = theme.toast.font;
                }
                if (text != null)
                {
                    text.fontSize = theme.toast.fontSize;
                    text.color = theme.toast.color;
                }
            }
            Show(message, duration);
        }
        public void Show(string message, float duration = -1f)
        {
            // A zero or negative duration, including the -1 default, falls back to
            // defaultDuration; with the Inspector default, Show("x") stays visible 2 seconds.
            if (duration <= 0f)
            {
                duration = defaultDuration;
            }
            if (text != null)
            {
                text.text = message;
            }
            if (group != null)
            {
                group.alpha = 1f;
            }
            // Stopping the older timer gives the new message its full duration instead of letting
            // the earlier one hide it early.
            if (_hideRoutine != null)
            {
                StopCoroutine(_hideRoutine);
            }
            _hideRoutine = StartCoroutine(HideAfter(duration));
        }
        public void HideImmediate()
        {
            if (_hideRoutine != null)
            {
                StopCoroutine(_hideRoutine);
                _hideRoutine = null;
            }
            if (group != null)
            {
                group.alpha = 0f;
            }
        }
        private IEnumerator HideAfter(float duration)
        {
            // Real time is used, so the toast still hides while Time.timeScale is zero.
            yield return new WaitForSecondsRealtime(duration);
            if (group != null)
            {
                group.alpha = 0f;
            }
            _hideRoutine = null;
            // Notificar al MsgMaster que el toast se ha cerrado.
            if (_msgMaster != null)
            {
                // Reached only when the timer runs out; HideImmediate and a replacing Show do not
                // send this notice.
                _msgMaster.NotifyToastClosed();
            }
        }
    }
}
