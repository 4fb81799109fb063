// Stand-in for Unity UI: graphics (colour, raycast target), images, selectables whose click is the
// host's OnPointerClick message, and layout elements. Layout rebuilds do nothing; a preferred size
// is the layout element's when it sets one, else the rect's own size.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform => transform as RectTransform;

        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();
    }

    public class Image : Graphic
    {
        public enum Type { Simple }

        public Sprite sprite;
        public Type type;
        public bool preserveAspect;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;

        // A canvas group above that is not interactable switches its selectables off too.
        internal bool IsInteractable()
        {
            if (!interactable) return false;
            // This walk never stops at a group with ignoreParentGroups, unlike Unity UI, where
            // such a group shields its selectables from the groups above it.
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable) return false;
                }
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public UnityEvent onClick = new UnityEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            // Only the mouse button and interactable state are checked. Unity's Button also
            // requires the component to be active and enabled before it invokes onClick.
            if (eventData.button == PointerEventData.InputButton.Left && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [SerializeField] private bool m_IsOn;

        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public void SetIsOnWithoutNotify(bool value) => m_IsOn = value;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsInteractable()) return;
            m_IsOn = !m_IsOn;
            onValueChanged.Invoke(m_IsOn);
        }
    }

    public class Slider : Selectable { }

    public class InputField : Selectable { }

    public class LayoutElement : MonoBehaviour
    {
        public float preferredWidth = -1f;
        public float preferredHeight = -1f;
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public static class LayoutUtility
    {
        public static float GetPreferredWidth(RectTransform rect)
        {
            LayoutElement element = rect.GetComponent<LayoutElement>();
            return element != null && element.enabled && element.preferredWidth >= 0f ? element.preferredWidth : rect.rect.width;
        }

        public static float GetPreferredHeight(RectTransform rect)
        {
            LayoutElement element = rect.GetComponent<LayoutElement>();
            return element != null && element.enabled && element.preferredHeight >= 0f ? element.preferredHeight : rect.rect.height;
        }
    }
}
