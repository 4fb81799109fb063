/*
 * Toggles an optional highlight sprite for a hotspot. Awake hides it, then Show and Hide switch it
 * on and off. Each step skips silently when no renderer is assigned, so the component also works
 * without one.
 */
using UnityEngine;

namespace NORDERIA.Interactions
{
    public sealed class HotspotVisual : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer highlightRenderer;

        private void Awake()
        {
            if (highlightRenderer != null)
            {
                highlightRenderer.enabled = false;
            }
        }

        public void Show()
        {
            if (highlightRenderer != null)
            {
                highlightRenderer.enabled = true;
            }
        }

        public void Hide()
        {
            if (highlightRenderer != null)
            {
                highlightRenderer.enabled = false;
            }
        }
    }
}
