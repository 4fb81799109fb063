/*
 * Fades a TextMeshPro label in while the player is inside the dialog zone and out when the player
 * leaves. Awake resolves the relay and the label and forces the label hidden. OnEnable subscribes
 * and starts a fade out. Range reports then switch between the FadeIn and FadeOut coroutines, and
 * each new fade cancels the running one.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace SOLVERIO.EasyNodeDialogSystem.Samples
{
    public class NpcInteractionPromptLabelAnimator : MonoBehaviour
    {
        private const float ALPHA_HIDDEN = 0f;
        private const float ALPHA_VISIBLE = 1f;

        [Tooltip("Zone relay. Empty - on this object or parent.")]
        [SerializeField] private NpcInteractionTriggerRelay _triggerRelay;
        [Tooltip("Object with TMP. Empty - first TMP on Canvas.")]
        [SerializeField] private GameObject _promptLabel;
        [Tooltip("Fade duration, sec. 0 - instant.")]
        [SerializeField, Range(0f, 20f)] private float _fadeDurationSeconds = 0.5f;

        private float _labelAlpha;
        /// <summary>
        /// True while heading toward hidden. It gates OnPlayerInRangeChanged, so a repeated report
        /// in the same direction does not restart a fade already under way.
        /// </summary>
        private bool _isFading;
        private TMP_Text _labelText;

        private void Awake()
        {
            if (_triggerRelay == null)
            {
                _triggerRelay = GetComponentInParent<NpcInteractionTriggerRelay>();
            }

            if (_promptLabel != null)
            {
                _labelText = _promptLabel.GetComponent<TMP_Text>();
            }
            else
            {
                // The fallback takes the first TMP_Text under the nearest ancestor Canvas,
                // inactive objects included.
                Canvas canvas = GetComponentInParent<Canvas>();
                if (canvas != null)
                {
                    _labelText = canvas.GetComponentInChildren<TMP_Text>(true);
                }
            }

            // Starting at zero keeps the label invisible until the first fade in.
            _labelAlpha = ALPHA_HIDDEN;
            ApplyAlpha(_labelAlpha);
        }

        private void OnEnable()
        {
            if (_triggerRelay != null)
            {
                _triggerRelay.PlayerInRangeChanged += OnPlayerInRangeChanged;
            }

            // Every enable starts toward hidden from the current alpha. If the player is already
            // inside at that moment, the label stays hidden until a later enter report.
            _isFading = true;
            StopAllCoroutines();
            StartCoroutine(FadeOut());
        }

        private void OnDisable()
        {
            if (_triggerRelay != null)
            {
                _triggerRelay.PlayerInRangeChanged -= OnPlayerInRangeChanged;
            }

            StopAllCoroutines();
        }

        private void OnPlayerInRangeChanged(bool isInRange)
        {
            if (isInRange && _isFading)
            {
                _isFading = false;
                // Stopping the running fade keeps two coroutines from writing alpha at once. The
                // new fade starts from the current _labelAlpha, so a reversal midway is
                // continuous.
                StopAllCoroutines();
                StartCoroutine(FadeIn());
                return;
            }

            if (!isInRange && !_isFading)
            {
                _isFading = true;
                StopAllCoroutines();
                StartCoroutine(FadeOut());
            }
        }

        private IEnumerator FadeOut()
        {
            yield return AnimateAlpha(ALPHA_HIDDEN);
        }

        private IEnumerator FadeIn()
        {
            yield return AnimateAlpha(ALPHA_VISIBLE);
        }

        private IEnumerator AnimateAlpha(float targetAlpha)
        {
            // A duration of zero or less sets the target at once, which also avoids dividing by
            // zero below.
            if (_fadeDurationSeconds <= 0f)
            {
                _labelAlpha = targetAlpha;
                ApplyAlpha(_labelAlpha);
                yield break;
            }

            float startAlpha = _labelAlpha;
            float elapsed = 0f;

            while (elapsed < _fadeDurationSeconds)
            {
                elapsed += Time.deltaTime;
                // Example: duration 0.5 and deltaTime 0.2 give progress 0.4, then 0.8. Elapsed
                // then reaches 0.6, which clamps to 1 and ends the loop.
                float progress = Mathf.Clamp01(elapsed / _fadeDurationSeconds);
                _labelAlpha = Mathf.Lerp(startAlpha, targetAlpha, progress);
                ApplyAlpha(_labelAlpha);
                yield return null;
            }

            // Sets the exact target in case the last interpolated step stopped short of it.
            _labelAlpha = targetAlpha;
            ApplyAlpha(_labelAlpha);
        }

        private void ApplyAlpha(float amount)
        {
            if (_labelText == null)
            {
                return;
            }

            Color col = _labelText.color;
            // ALPHA_VISIBLE is 1, so the alpha equals amount. The RGB color is kept.
            col.a = ALPHA_VISIBLE * amount;
            _labelText.color = col;
        }
    }
}
