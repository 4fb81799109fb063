/*
 * Describes one clickable spot in a scene for each cursor verb (Action, Perceive, Talk): its hover
 * text, whether the character walks to an interaction point first, delays, message durations, and
 * which event runs. Callers read this data through the getters and GetHoverText, then call
 * ExecuteInteraction. That runs an IHotspotEvent behaviour assigned in the inspector, or, for
 * Action, the obsolete sceneLink and onInteract when no usable new event exists. It also answers
 * whether a given item id can be used on it and where the character should face.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using NORDERIA.GameState;

namespace NORDERIA.Interactions
{
    public sealed class HotspotController : MonoBehaviour
    {
        [Header("Texts")]
        [TextArea(1, 3)]
        [SerializeField] private string descriptionText = "";

        [TextArea(2, 5)]
        [SerializeField] private string thoughtText = "";

        [SerializeField] private float thoughtDuration = 1f;

        [SerializeField] private Transform interactionPoint;
        [SerializeField] private bool moveToInteractionPointBeforeDescription = true;
        [SerializeField] private float descriptionDelay;

        [Header("Action")]
        [TextArea(1, 3)]
        [SerializeField] private string actionHoverText = "";

        [TextArea(2, 5)]
        [SerializeField] private string actionMessage = "";

        [SerializeField] private float actionMessageDuration = 1f;

        /// <summary>
        /// It runs only if it implements IHotspotEvent, since GetInteraction casts it with as and
        /// any other behaviour yields null. It also runs only while executeActionEvent is set.
        /// </summary>
        [SerializeField] private MonoBehaviour actionEventBehaviour;
        [SerializeField] private bool executeActionEvent;
        [SerializeField] private bool moveToInteractionPointBeforeAction;
        [SerializeField] private float actionDelay;

        [Header("Perceive")]
        [TextArea(1, 3)]
        [SerializeField] private string perceiveHoverText = "";

        [TextArea(2, 5)]
        [SerializeField] private string perceiveMessage = "";

        [SerializeField] private float perceiveMessageDuration = 1f;

        /// <summary>
        /// Assigning any behaviour here turns Perceive on for HasInteraction and GetHoverText, even
        /// one that does not implement IHotspotEvent; in that case executing it runs nothing.
        /// </summary>
        [SerializeField] private MonoBehaviour perceiveEventBehaviour;
        [SerializeField] private bool moveToInteractionPointBeforePerceive = true;
        [SerializeField] private float perceiveDelay;

        [Header("Talk")]
        [TextArea(1, 3)]
        [SerializeField] private string talkHoverText = "";

        [TextArea(2, 5)]
        [SerializeField] private string talkMessage = "";

        [SerializeField] private float talkMessageDuration = 1f;

        /// <summary>
        /// Same rules as perceiveEventBehaviour, for the Talk cursor.
        /// </summary>
        [SerializeField] private MonoBehaviour talkEventBehaviour;
        [SerializeField] private bool moveToInteractionPointBeforeTalk = true;
        [SerializeField] private float talkDelay;

        [Header("LEGACY — Migrar a IHotspotEvent")]
        [System.Obsolete("Usar actionEventBehaviour / IHotspotEvent. Se eliminará.")]
        [SerializeField] private HotspotSceneLink sceneLink;

        [System.Obsolete("Usar actionEventBehaviour / IHotspotEvent. Se eliminará.")]
        [SerializeField] private UnityEvent onInteract;

        [Header("References")]
        [SerializeField] private HotspotVisual visual;
        [SerializeField] private Collider2D hotspotCollider;

        [Header("Ítems aceptados")]
        [Tooltip("IDs de los ítems que este hotspot acepta (snake_case). Ejemplo: 'pick'. Si la lista está vacía, el hotspot no acepta ningún ítem.")]
        [SerializeField] private List<string> acceptsItemIds = new List<string>();

        public string DescriptionText => descriptionText;
        public string ThoughtText => thoughtText;
        /// <summary>
        /// Each duration getter falls back to 1 second when the stored value is zero or negative,
        /// so a stored 0 or -2 still yields 1.
        /// </summary>
        public float ThoughtDuration => thoughtDuration > 0f ? thoughtDuration : 1f;
        public Transform InteractionPoint => interactionPoint;
        public Collider2D Collider => hotspotCollider;
        public string ActionMessage => actionMessage;
        public float ActionMessageDuration => actionMessageDuration > 0f ? actionMessageDuration : 1f;
        public string PerceiveMessage => perceiveMessage;
        public float PerceiveMessageDuration => perceiveMessageDuration > 0f ? perceiveMessageDuration : 1f;
        public string TalkMessage => talkMessage;
        public float TalkMessageDuration => talkMessageDuration > 0f ? talkMessageDuration : 1f;

        /// <summary>
        /// Always true; every hotspot counts as describable.
        /// </summary>
        public bool HasDescription => true;
        /// <summary>
        /// Unlike HasAnyNewEvent, this also needs the executeActionEvent flag; it does not check
        /// that the behaviour implements IHotspotEvent.
        /// </summary>
        public bool HasActionEvent => executeActionEvent && actionEventBehaviour != null;
        public bool HasThought => !string.IsNullOrEmpty(thoughtText);
        public bool HasInteractionPoint => interactionPoint != null;

        public IReadOnlyList<string> AcceptsItemIds => acceptsItemIds;

        [System.Obsolete("Usar GetInteraction(CursorType). Se eliminará.")]
        public HotspotSceneLink SceneLink => sceneLink;

        /// <summary>
        /// Ignores executeActionEvent and only checks that some behaviour is assigned.
        /// </summary>
        public bool HasAnyNewEvent =>
            actionEventBehaviour != null ||
            perceiveEventBehaviour != null ||
            talkEventBehaviour != null;

        /// <summary>
        /// A sceneLink counts only while its component is active and enabled. onInteract counts
        /// only through persistent, inspector-set listeners, so listeners added from code with
        /// AddListener do not make this true.
        /// </summary>
        public bool HasLegacyEvent =>
            (sceneLink != null && sceneLink.isActiveAndEnabled) ||
            (onInteract is not null && onInteract.GetPersistentEventCount() > 0);

        [System.Obsolete("Usar HasLegacyEvent. Se eliminará.")]
        public bool HasLinkedEvent => HasLegacyEvent;

        public float DescriptionDelay => descriptionDelay;
        public float ActionDelay => actionDelay;
        public float PerceiveDelay => perceiveDelay;
        public float TalkDelay => talkDelay;

        /// <summary>
        /// Fills missing references from the hierarchy: a Collider2D on this same GameObject and a
        /// direct child named InteractionPoint. Either stays null if absent, and
        /// HasInteractionPoint then reports false.
        /// </summary>
        private void Awake()
        {
            if (hotspotCollider == null)
            {
                hotspotCollider = GetComponent<Collider2D>();
            }

            if (interactionPoint == null)
            {
                Transform found = transform.Find("InteractionPoint");

                if (found != null)
                {
                    interactionPoint = found;
                }
            }
        }

        /// <summary>
        /// Shows and hides the highlight; with no visual assigned, hovering has no visible effect.
        /// </summary>
        public void HoverEnter()
        {
            if (visual != null)
            {
                visual.Show();
            }
        }

        public void HoverExit()
        {
            if (visual != null)
            {
                visual.Hide();
            }
        }

        /// <summary>
        /// Devuelve el texto que debe mostrarse al pasar el cursor por este hotspot
        /// para el cursor dado. Para Action se compone la plantilla del verbo + la
        /// descripción del objeto. Para Perceive / Talk se compone igual, pero solo si
        /// el hotspot tiene esa interacción; por defecto se devuelve la descripción.
        /// </summary>
        public string GetHoverText(CursorType cursor)
        {
            // Perceive and Talk return an empty string, not the description, when the hotspot
            // lacks that interaction. Action always composes because HasInteraction is always true
            // for it.
            switch (cursor)
            {
                case CursorType.Action:
                    return Compose(actionHoverText, descriptionText);

                case CursorType.Perceive:
                    return !HasInteraction(CursorType.Perceive)
                        ? string.Empty
                        : Compose(perceiveHoverText, descriptionText);

                case CursorType.Talk:
                    return !HasInteraction(CursorType.Talk)
                        ? string.Empty
                        : Compose(talkHoverText, descriptionText);

                default:
                    return descriptionText;
            }
        }

        /// <summary>
        /// Joins a verb template and an object name with one space, after trimming the template's
        /// trailing whitespace. "Open " and "door" give "Open door", "Open " alone gives "Open",
        /// "door" alone gives "door", and two empties give an empty string. The name itself is not
        /// trimmed.
        /// </summary>
        private static string Compose(string template, string name)
        {
            bool hasTemplate = !string.IsNullOrEmpty(template);
            bool hasName = !string.IsNullOrEmpty(name);

            return hasTemplate && hasName ? template.TrimEnd() + " " + name :
                hasTemplate && !hasName ? template.TrimEnd() :
                hasName ? name : string.Empty;

        }

        /// <summary>
        /// Action moves if either the description flag or the action flag is set; since
        /// moveToInteractionPointBeforeDescription defaults to true, Action moves unless both are
        /// cleared. Other cursors have one flag each, and unknown cursors never move.
        /// </summary>
        public bool ShouldMoveToInteractionPoint(CursorType cursor)
        {
            switch (cursor)
            {
                case CursorType.Action:
                    return moveToInteractionPointBeforeDescription ||
                           moveToInteractionPointBeforeAction;

                case CursorType.Perceive:
                    return moveToInteractionPointBeforePerceive;

                case CursorType.Talk:
                    return moveToInteractionPointBeforeTalk;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Action always counts as available; Perceive and Talk depend only on whether a behaviour
        /// is assigned.
        /// </summary>
        public bool HasInteraction(CursorType cursor)
        {
            return cursor switch
            {
                CursorType.Action => true,
                CursorType.Perceive => perceiveEventBehaviour != null,
                CursorType.Talk => talkEventBehaviour != null,
                _ => false
            };
        }


        /// <summary>
        /// Devuelve el evento que corresponde al hotspot para el cursor dado.
        /// Para Action devuelve null si el evento de acción está desactivado.
        /// </summary>
        public IHotspotEvent GetInteraction(CursorType cursor)
        {
            // Returns null for Action while executeActionEvent is off, and for any cursor whose
            // behaviour is missing or does not implement IHotspotEvent.
            switch (cursor)
            {
                case CursorType.Action:
                    if (!executeActionEvent)
                    {
                        return null;
                    }

                    return actionEventBehaviour as IHotspotEvent;

                case CursorType.Perceive:
                    return perceiveEventBehaviour as IHotspotEvent;

                case CursorType.Talk:
                    return talkEventBehaviour as IHotspotEvent;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Ejecuta el evento correspondiente al cursor. Para Action con evento nuevo, usa ese;
        /// si no, evalúa HasLegacyEvent y usa el sceneLink/onInteract antiguos.
        /// </summary>
        public void ExecuteInteraction(CursorType cursor)
        {
            // Example: with the flag on but actionEventBehaviour left empty, GetInteraction
            // returns null, and the obsolete sceneLink or onInteract runs if HasLegacyEvent holds.
            if (cursor == CursorType.Action)
            {
                // With the flag off, only a legacy event can run: GetInteraction returns null.
                if (!executeActionEvent && !HasLegacyEvent)
                {
                    return;
                }

                IHotspotEvent interaction = GetInteraction(cursor);

                if (interaction is not null)
                {
                    // Each execution gets a new context carrying this hotspot and the cursor used.
                    HotspotEventContext context = new HotspotEventContext
                    {
                        Hotspot = this,
                        Cursor = cursor
                    };

                    interaction.Execute(context);
                    return;
                }

                // Legacy runs only when no usable new event exists (flag off, or no IHotspotEvent).
                if (HasLegacyEvent)
                {
                    ExecuteLegacy();
                }

                return;
            }

            // Perceive, Talk and any other cursor never fall back to the legacy events; with no
            // usable IHotspotEvent, the call does nothing.
            IHotspotEvent otherInteraction = GetInteraction(cursor);

            if (otherInteraction is not null)
            {
                HotspotEventContext context = new HotspotEventContext
                {
                    Hotspot = this,
                    Cursor = cursor
                };

                otherInteraction.Execute(context);
            }
        }

        /// <summary>
        /// Checks no flag itself, so it ignores executeActionEvent. When both legacy sources are
        /// set, the sceneLink runs first and onInteract after it.
        /// </summary>
        public void ExecuteLegacy()
        {
            if (sceneLink != null && sceneLink.isActiveAndEnabled)
            {
                sceneLink.Execute();
            }

            onInteract?.Invoke();
        }

        /// <summary>
        /// Punto al que el personaje debe orientarse mientras ejecuta la interacción.
        /// Usa el centro del Collider del hotspot si existe; si no, la posición del transform.
        /// </summary>
        public Vector2 GetFacingTarget()
        {
            // The collider's bounds are in world space, so the center is a world point; the
            // implicit Vector3 to Vector2 conversion drops z.
            if (hotspotCollider != null)
            {
                return hotspotCollider.bounds.center;
            }

            return transform.position;
        }

        /// <summary>
        /// True si el item dado (id en snake_case) está en la lista acceptsItemIds de este hotspot.
        /// </summary>
        public bool AcceptsItem(string itemId)
        {
            // Matching is exact and ordinal, so "Pick" or "pick " does not match "pick". A null or
            // empty id, or an empty list, always gives false.
            if (string.IsNullOrEmpty(itemId))
            {
                return false;
            }

            if (acceptsItemIds is null || acceptsItemIds.Count == 0)
            {
                return false;
            }

            for (int i = 0; i < acceptsItemIds.Count; i++)
            {
                if (string.Equals(acceptsItemIds[i], itemId, System.StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
