/*
 * Shows a thought bubble on a Canvas that follows a world-space anchor every frame. Show sets the
 * text and anchors and schedules an automatic hide after a duration. ShowText needs anchors set
 * first with SetAnchor, stays open until Hide, and reveals characters through a coroutine. While
 * the panel is active, LateUpdate projects the anchor through the camera into Canvas space. It
 * switches to the flip anchor and a top pivot when the bubble would pass the top edge, then clamps
 * the result inside the Canvas margins. The anchors, both coroutine handles and IsTyping are
 * shared by these paths.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NORDERIA.Interactions
{
    /// <summary>
    /// Burbuja de pensamiento para Chaval.
    /// - La burbuja aparece con el borde inferior sobre el ancla normal.
    /// - Flip dinámico: si no cabe arriba dentro del Canvas y hay ancla de flip, se coloca abajo.
    /// - La posición se limita a los bordes del Canvas.
    /// - <see cref="Show"/> muestra el texto durante un tiempo; <see cref="ShowText"/> lo escribe
    ///   con efecto typewriter sobre el ancla fijada con <see cref="SetAnchor"/>.
    /// </summary>
    public sealed class MindBubble : MonoBehaviour
    {
        /// <summary>
        /// Used as both anchor and pivot by ApplyPivot; its y below 0.5 also selects the upward
        /// branch in ClampToCanvas.
        /// </summary>
        private static readonly Vector2 AnchorNormal = new Vector2(0.5f, 0f);   // global-up (abajo, aparece arriba)
        /// <summary>
        /// With y = 1 the bubble's top edge sits on the anchor point, and ClampToCanvas takes its
        /// downward branch.
        /// </summary>
        private static readonly Vector2 AnchorFlip = new Vector2(0.5f, 1f);     // global-down (arriba, aparece abajo)

        [Header("Referencias")]
        [SerializeField] private GameObject bubblePanel;
        [SerializeField] private RectTransform bubblePanelRect;
        [SerializeField] private TMP_Text bubbleText;
        /// <summary>
        /// Defines the Canvas local space for projection and clamping; the conversions pass a null
        /// camera, which RectTransformUtility treats as a screen-space overlay canvas.
        /// </summary>
        [SerializeField] private RectTransform canvasRect;

        [Header("Límites de pantalla")]
        [Tooltip("Margen mínimo desde los bordes del Canvas (unidades locales del Canvas).")]
        [SerializeField] private float edgeMargin = 20f;

        [Header("Typewriter (solo para ShowText)")]
        [Tooltip("Caracteres por segundo. 0 = sin typewriter (instantáneo).")]
        [SerializeField] private float typingSpeed = 40f;

        [Header("Debug")]
        [SerializeField] private bool debugLogs = false;

        /// <summary>
        /// Stopped before a new one starts, so the timer from an earlier Show cannot close a later
        /// bubble early.
        /// </summary>
        private Coroutine _hideRoutine;
        private Coroutine _typeRoutine;
        /// <summary>
        /// Resolved lazily by ResolveCamera and kept once found.
        /// </summary>
        private Camera _mainCamera;
        /// <summary>
        /// Read by LateUpdate every frame and cleared by Hide, so after Hide a ShowText needs
        /// SetAnchor again.
        /// </summary>
        private Transform _anchorNormal;
        private Transform _anchorFlip;

        /// <summary>
        /// Logs each missing reference instead of throwing, then starts with the normal pivot and a
        /// hidden panel.
        /// </summary>
        void Awake()
        {
            if (bubblePanel == null) Debug.LogError("[MindBubble] Falta bubblePanel.", this);
            if (bubblePanelRect == null) Debug.LogError("[MindBubble] Falta bubblePanelRect.", this);
            if (bubbleText == null) Debug.LogError("[MindBubble] Falta bubbleText.", this);
            if (canvasRect == null) Debug.LogError("[MindBubble] Falta canvasRect.", this);

            ApplyPivot(AnchorNormal);
            if (bubblePanel != null) bubblePanel.SetActive(false);
        }

        /// <summary>
        /// Runs after the frame's Update calls, so anchor positions moved in Update are already
        /// applied; it exits while closed, without a camera or without a normal anchor.
        /// </summary>
        void LateUpdate()
        {
            if (!IsOpen) return;
            if (!ResolveCamera()) return;
            if (_anchorNormal == null) return;

            // Rebuilds the layout first so the size reflects the current text; a height of zero or
            // less means placement waits for a later frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(bubblePanelRect);
            Vector2 size = bubblePanelRect.rect.size;
            if (size.y <= 0f) return;

            // 1) Flip vertical: usamos el ancla normal (abajo, aparece arriba) como worldAnchor;
            //    si su borde superior sale del Canvas y hay ancla de flip, lo activamos.
            bool flipped = false;
            Transform anchor = _anchorNormal;
            Vector2 pivot;

            // The flip test runs only when a flip anchor exists; otherwise the bubble stays above
            // the normal anchor and relies on clamping.
            if (_anchorFlip != null)
            {
                Vector3 chavalScreen = _mainCamera.WorldToScreenPoint(_anchorNormal.position);
                Vector2 chavalLocal;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    canvasRect, chavalScreen, null, out chavalLocal);

                // The top of an upward bubble is the anchor's y plus its height: an anchor at y
                // 300 with height 120, yMax 400 and margin 20 gives 420 > 380, so the bubble
                // flips.
                float normalTopLocalY = chavalLocal.y + size.y;
                bool bubbleWouldExceedTop = normalTopLocalY > canvasRect.rect.yMax - edgeMargin;

                if (bubbleWouldExceedTop)
                {
                    flipped = true;
                    anchor = _anchorFlip;
                }
            }

            // The pivot is reapplied every frame, so the bubble returns to the normal side as soon
            // as it fits again.
            pivot = flipped ? AnchorFlip : AnchorNormal;
            ApplyPivot(pivot);

            // 2) Posición en pantalla del worldAnchor activo → local del Canvas → clamp
            Vector3 anchorScreen = _mainCamera.WorldToScreenPoint(anchor.position);
            Vector2 anchorLocal;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                canvasRect, anchorScreen, null, out anchorLocal);

            // Clamping uses the same pivot as the layout, so the limits match whichever edge sits
            // on the anchor.
            Vector2 clamped = ClampToCanvas(anchorLocal, size, pivot);
            bubblePanelRect.anchoredPosition = clamped;

            if (debugLogs)
            {
                Debug.Log($"[MindBubble] flip={flipped}, anchor={(anchor != null ? anchor.name : "null")}, raw={anchorLocal}, clamped={clamped}, size={size}");
            }
        }

        // ============================================================
        // Posicionamiento
        // ============================================================

        private Vector2 ClampToCanvas(Vector2 desired, Vector2 size, Vector2 pivot)
        {
            // Keeps the whole bubble inside the Canvas minus edgeMargin, given that the pivot
            // point is the one being positioned.
            Rect canvasLocalRect = canvasRect.rect;

            // The limits shift by the part of the width on each side of the pivot: pivot x 0.5,
            // width 200, xMin -480 and margin 20 give minX = -480 + 20 + 100 = -360.
            float minX = canvasLocalRect.xMin + edgeMargin + size.x * pivot.x;
            float maxX = canvasLocalRect.xMax - edgeMargin - size.x * (1f - pivot.x);
            float minY, maxY;

            if (pivot.y < 0.5f)
            {
                // La burbuja crece hacia arriba desde el ancla
                minY = canvasLocalRect.yMin + edgeMargin;
                // An upward bubble's anchor point may rise no higher than the top limit minus the
                // full height.
                maxY = canvasLocalRect.yMax - edgeMargin - size.y;
            }
            else
            {
                // La burbuja crece hacia abajo desde el ancla
                minY = canvasLocalRect.yMin + edgeMargin + size.y;
                maxY = canvasLocalRect.yMax - edgeMargin;
            }

            // If the bubble is larger than the Canvas minus its margins, the limits cross, and
            // that axis falls back to the Canvas centre instead of clamping with min above max.
            float x = minX <= maxX ? Mathf.Clamp(desired.x, minX, maxX) : canvasLocalRect.center.x;
            float y = minY <= maxY ? Mathf.Clamp(desired.y, minY, maxY) : canvasLocalRect.center.y;

            return new Vector2(x, y);
        }

        private void ApplyPivot(Vector2 pivot)
        {
            if (bubblePanelRect == null) return;
            // Anchors y pivot al mismo valor para que el AnchoredPosition se interprete
            // como la posición del pivot, no del centro del rect.
            bubblePanelRect.anchorMin = pivot;
            bubblePanelRect.anchorMax = pivot;
            bubblePanelRect.pivot = pivot;
        }

        /// <summary>
        /// Tries Camera.main first, then the first entry of Camera.allCameras; while nothing is
        /// found, it retries on later frames.
        /// </summary>
        private bool ResolveCamera()
        {
            if (_mainCamera != null) return true;
            _mainCamera = Camera.main;
            if (_mainCamera == null)
            {
                Camera[] cams = Camera.allCameras;
                if (cams != null && cams.Length > 0) _mainCamera = cams[0];
            }
            return _mainCamera != null;
        }

        // ============================================================
        // API pública
        // ============================================================

        public void Show(string message, float duration, Transform anchorNormal, Transform anchorFlip = null)
        {
            // Returns on missing references, empty text or a non-positive duration, and warns on a
            // null normal anchor; in each case the previous state is kept.
            if (bubblePanel == null || bubbleText == null) return;

            if (string.IsNullOrEmpty(message)) return;
            if (duration <= 0f) return;
            if (anchorNormal == null)
            {
                Debug.LogWarning("[MindBubble] Show llamado con anchorNormal null. Ignorando.", this);
                return;
            }

            // Stops any running typewriter and makes every character visible, since Show writes
            // the full text at once.
            ResetTypewriter();
            _anchorNormal = anchorNormal;
            _anchorFlip = anchorFlip;

            bubbleText.text = message;
            bubblePanel.SetActive(true);

            // Layout and canvases are refreshed immediately, so the size is current before the
            // first LateUpdate placement.
            LayoutRebuilder.ForceRebuildLayoutImmediate(bubblePanelRect);
            Canvas.ForceUpdateCanvases();

            // Restarting the timer makes a repeated Show close after its own duration rather than
            // the earlier one's.
            if (_hideRoutine != null) StopCoroutine(_hideRoutine);
            _hideRoutine = StartCoroutine(HideAfter(duration));
        }

        /// <summary>
        /// Cierre anticipado idempotente. Si no hay pensamiento abierto, no hace nada.
        /// </summary>
        public void Hide()
        {
            if (bubblePanel == null) return;

            if (_hideRoutine != null)
            {
                StopCoroutine(_hideRoutine);
                _hideRoutine = null;
            }

            ResetTypewriter();
            _anchorNormal = null;
            _anchorFlip = null;
            bubblePanel.SetActive(false);
        }

        /// <summary>
        /// WaitForSeconds uses scaled time, so the bubble stays open while Time.timeScale is 0.
        /// </summary>
        private IEnumerator HideAfter(float duration)
        {
            yield return new WaitForSeconds(duration);
            Hide();
        }

        /// <summary>
        /// Fija las anclas de la burbuja para <see cref="ShowText"/>.
        /// </summary>
        public void SetAnchor(Transform anchorNormal, Transform anchorFlip = null)
        {
            // Only stores the anchors; if the panel is already open, LateUpdate follows the new
            // anchors from the next frame.
            _anchorNormal = anchorNormal;
            _anchorFlip = anchorFlip;
        }

        /// <summary>
        /// Muestra el texto sin cierre automático, con typewriter si typingSpeed es mayor que 0.
        /// </summary>
        public void ShowText(string text)
        {
            if (bubblePanel == null || bubbleText == null) return;
            if (string.IsNullOrEmpty(text)) return;
            if (_anchorNormal == null)
            {
                Debug.LogWarning("[MindBubble] ShowText sin anchorNormal. ¿Se llamó a SetAnchor antes?", this);
                return;
            }

            // Cancels any pending auto-hide from Show, so this text stays until Hide is called.
            if (_hideRoutine != null)
            {
                StopCoroutine(_hideRoutine);
                _hideRoutine = null;
            }

            ResetTypewriter();
            bubblePanel.SetActive(true);

            // A non-positive speed writes everything at once; the other branch needs a positive
            // speed because TypeRoutine divides by it.
            if (typingSpeed <= 0f)
            {
                bubbleText.text = text;
                bubbleText.maxVisibleCharacters = int.MaxValue;
                IsTyping = false;
            }
            else
            {
                IsTyping = true;
                _typeRoutine = StartCoroutine(TypeRoutine(text));
            }

            // On the typewriter path, StartCoroutine has already run TypeRoutine up to its first
            // yield, so the text is set before this rebuild.
            LayoutRebuilder.ForceRebuildLayoutImmediate(bubblePanelRect);
            Canvas.ForceUpdateCanvases();
        }

        /// <summary>
        /// Completa al instante el texto que se está escribiendo.
        /// </summary>
        public void CompleteText()
        {
            // Acts only while the typewriter runs; stopping the coroutine and lifting the visible
            // limit shows the rest of the text at once.
            if (!IsTyping) return;

            StopTypeRoutine();
            IsTyping = false;
            if (bubbleText != null) bubbleText.maxVisibleCharacters = int.MaxValue;
        }

        private IEnumerator TypeRoutine(string text)
        {
            bubbleText.text = text;
            // Forces a mesh update so that textInfo.characterCount reflects the new text before
            // counting.
            bubbleText.ForceMeshUpdate(false, false);
            int total = bubbleText.textInfo.characterCount;
            bubbleText.maxVisibleCharacters = 0;

            float delay = 1f / typingSpeed;
            // Reveals one character per step, so 80 characters at 40 per second take about 2
            // seconds.
            for (int i = 0; i < total; i++)
            {
                bubbleText.maxVisibleCharacters = i + 1;
                yield return new WaitForSeconds(delay);
            }

            bubbleText.maxVisibleCharacters = int.MaxValue;
            IsTyping = false;
            _typeRoutine = null;
        }

        private void StopTypeRoutine()
        {
            if (_typeRoutine != null)
            {
                StopCoroutine(_typeRoutine);
                _typeRoutine = null;
            }
        }

        /// <summary>
        /// Leaves the text fully visible and IsTyping false, the state Show, ShowText and Hide need
        /// before they change content.
        /// </summary>
        private void ResetTypewriter()
        {
            StopTypeRoutine();
            IsTyping = false;
            if (bubbleText != null) bubbleText.maxVisibleCharacters = int.MaxValue;
        }

        /// <summary>
        /// Follows the panel's own active flag, not whether it is active in the hierarchy.
        /// </summary>
        public bool IsOpen => bubblePanel != null && bubblePanel.activeSelf;

        /// <summary>
        /// Set true only by ShowText with a positive speed; cleared when TypeRoutine ends, and by
        /// CompleteText and ResetTypewriter.
        /// </summary>
        public bool IsTyping { get; private set; }
    }
}
