// Stand-in for Unity: the event system as far as the code calls it. Nothing is drawn, so
// RaycastAll finds nothing; pointer events reach the handlers when the host sends them (e.g.
// Host.SendMessage(go, "OnPointerClick", new PointerEventData(EventSystem.current))).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> s_active = new List<EventSystem>();

        // The first enabled event system, as in Unity.
        public static EventSystem current => s_active.Count > 0 ? s_active[0] : null;

        private void OnEnable() => s_active.Add(this);

        private void OnDisable() => s_active.Remove(this);

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class PointerEventData
    {
        public enum InputButton { Left, Right, Middle }

        public PointerEventData(EventSystem eventSystem) { }

        public Vector2 position { get; set; }

        public InputButton button { get; set; }

    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerMoveHandler
    {
        void OnPointerMove(PointerEventData eventData);
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
