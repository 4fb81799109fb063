/*
 * Starts a dialogue through the app-wide speak service when the hotspot calls Execute. A non-empty
 * forceSpeakText wins and goes to StartDialogueByName; otherwise initiator goes to StartDialogue.
 * Both calls pass the configured origin. If the service is missing, or both strings are empty, it
 * logs an error and starts nothing.
 */
using UnityEngine;
using NORDERIA.Bootstrap;
using NORDERIA.Interactions;

namespace NORDERIA.Speak
{
    /// <summary>
    /// Hotspot event que lanza el motor de charlas. Dos campos: initiator para
    /// mecanismo general, forceSpeakText para mecanismo específico
    /// (forceSpeakText prevalece).
    /// </summary>
    public sealed class SpeakHotspotEvent : MonoBehaviour, IHotspotEvent
    {
        [Header("Lanzamiento")]
        [Tooltip("Initiator (mecanismo general). Ej. 'Guitarrista'. Si forceSpeakText " +
                 "está vacío, se usa este.")]
        [SerializeField] private string initiator;

        [Tooltip("Nombre del diálogo (mecanismo específico: cinemática, tutorial, " +
                 "intro). Si está vacío, se usa initiator. Si no, PREVALECE sobre " +
                 "initiator.")]
        [SerializeField] private string forceSpeakText;

        [Tooltip("Origen del diálogo.")]
        [SerializeField] private SpeakOrigin origin;

        [Header("Debug")]
        [SerializeField] private bool debugLogs;

        public void Execute(HotspotEventContext context)
        {
            // The service is looked up on every call rather than cached, so it uses whatever
            // service AppRoot holds at that moment.
            ISpeakService service = AppRoot.Exists
                ? AppRoot.Instance.SpeakService
                : null;

            if (service == null)
            {
                Debug.LogError("[SpeakHotspotEvent] AppRoot.Instance.SpeakService " +
                               "no disponible o no implementa ISpeakService.", this);
                return;
            }

            // Mecanismo específico prevalece: forceSpeakText. Si no hay
            // forceSpeakText, fallback al initiator.
            if (!string.IsNullOrEmpty(forceSpeakText))
            {
                if (debugLogs)
                    Debug.Log($"[SpeakHotspotEvent] StartDialogueByName('{forceSpeakText}', {origin}).");
                // Returning here ignores initiator completely. For example, initiator
                // 'Guitarrista' together with forceSpeakText 'Intro' starts only 'Intro'.
                service.StartDialogueByName(forceSpeakText, origin);
                return;
            }

            // IsNullOrEmpty does not trim, so a whitespace-only initiator counts as set and is
            // passed to StartDialogue.
            if (string.IsNullOrEmpty(initiator))
            {
                Debug.LogError("[SpeakHotspotEvent] Ni forceSpeakText ni initiator configurados.", this);
                return;
            }

            if (debugLogs)
                Debug.Log($"[SpeakHotspotEvent] StartDialogue('{initiator}', {origin}).");
            service.StartDialogue(initiator, origin);
        }
    }
}
