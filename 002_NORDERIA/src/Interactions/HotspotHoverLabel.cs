using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NORDERIA.Interactions
{
    /// Etiqueta visual que aparece junto al cursor cuando pasa por encima
    /// de un hotspot por el que se puede pasar.
    ///
    /// Lógica minimalista: muestra el texto pasado en Show(), posicionado
    /// un poco por encima-derecha del cursor, con límites dentro del Canvas.
    /// No importa el sistema de inventario; no importa si el hotspot acepta
    /// un ítem o no — solo muestra el texto que le pasan.
    public sealed class HotspotHoverLabel : MonoBehaviour
    {
        [Header("Referencias")]
        [SerializeField] private RectTransform labelRect;
        [SerializeField] private TMP_Text labelTMP;
        [SerializeField] private RectTransform canvasRect;

        [Header("Comportamiento")]
        [SerializeField] private Vector2 cursorOffset = new Vector2(10f, 10f);

        /// <summary>
        /// With the default of 0, the label can sit flush against the canvas edge.
        /// </summary>
        [SerializeField] private float edgeMargin;

        [Header("Debug")]
        [SerializeField] private bool debugLogs = false;

        private void Awake()
        {
            // The label starts hidden and appears only through Show.
            if (labelRect != null)
                labelRect.gameObject.SetActive(false);
        }

        /// Muestra el label con el texto dado, posicionado junto a la posición
        /// de pantalla del cursor. Llámalo solo cuando quieras mostrarlo
        /// (cursor sobre hotspot, modo ítem activo, …).
        public void Show(Vector2 screenPosition, string text)
        {
            // If any reference is missing, the label is left exactly as it was, visible or not.
            if (labelRect == null || labelTMP == null || canvasRect == null) return;

            labelTMP.text = text;
            labelRect.gameObject.SetActive(true);

            // Forzar layout para medir el preferred size antes de posicionar
            LayoutRebuilder.ForceRebuildLayoutImmediate(labelRect);

            var tmpRect = labelTMP.rectTransform;
            // Measured after the forced rebuild, so the size reflects the text just set in this
            // same frame.
            var prefWidth = LayoutUtility.GetPreferredWidth(tmpRect);
            var prefHeight = LayoutUtility.GetPreferredHeight(tmpRect);

            // Convertir posición de pantalla a local del canvas
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                canvasRect, screenPosition, null, out var localPos);

            // Aplicar offset (junto al cursor, un poquito arriba-derecha)
            var desired = localPos + cursorOffset;

            // Clampear dentro de los bordes del canvas.
            // Se asume pivote (0.5, 0.5) en el RectTransform del label.
            var canvasRectRect = canvasRect.rect;
            // Halves are used because the label is assumed to be centred on its position. For
            // example, a canvas from -960 to 960, edgeMargin 10 and a label 200 wide clamp x to
            // the range -850 to 850.
            var halfW = prefWidth * 0.5f;
            var halfH = prefHeight * 0.5f;

            var minX = canvasRectRect.xMin + edgeMargin + halfW;
            var maxX = canvasRectRect.xMax - edgeMargin - halfW;
            var minY = canvasRectRect.yMin + edgeMargin + halfH;
            var maxY = canvasRectRect.yMax - edgeMargin - halfH;

            // Si el texto no cabe, lo centramos (no debería pasar con texto corto)
            float x = (minX <= maxX) ? Mathf.Clamp(desired.x, minX, maxX) : canvasRectRect.center.x;
            // When the label is larger than the space left on an axis, minimum exceeds maximum and
            // the label is centred on that axis instead.
            float y = (minY <= maxY) ? Mathf.Clamp(desired.y, minY, maxY) : canvasRectRect.center.y;

            labelRect.anchoredPosition = new Vector2(x, y);

            if (debugLogs)
                Debug.Log($"[HoverLabel] cursor={localPos}, size=({prefWidth},{prefHeight}), final=({x},{y})");
        }

        /// Oculta el label. Llámalo cuando el cursor deja de apuntar al hotspot.
        public void Hide()
        {
            if (labelRect != null)
                labelRect.gameObject.SetActive(false);
        }
    }
}
