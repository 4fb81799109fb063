using System;
using System.Collections.Generic;

namespace NORDERIA.Speak
{
    /// <summary>
    /// Contrato del servicio de lectura y navegación de Speak.
    /// </summary>
    public interface ISpeakService
    {
        // ----- Eventos que el Host (Adapter) escucha -----
        event Action<SpeakOrigin> OnDialogueStarted;
        event Action<SpeakOrigin> OnDialogueEnded;
        /// <summary>
        /// The arguments are speaker id then text, the same order NotifyLine takes.
        /// </summary>
        event Action<string, string> OnDialogueLine;
        event Action<IReadOnlyList<SpeakOption>> OnDialogueOptions;
        event Action<SpeakMode> OnDialogueMode;
        /// <summary>
        /// The puzzle event carries only an id string, the same value passed to NotifyPuzzleEvent.
        /// </summary>
        event Action<string> OnPuzzleEvent;

        /// <summary>
        /// Se emite cuando el adapter notifica vía NotifyChavalOptionPending que el diálogo
        /// interno de Chaval terminó y las opciones deben aparecer.
        /// </summary>
        event Action OnChavalOptionPending;

        // ----- API pública usada por el Host (interaction code) -----
        /// <summary>origin indica si arrancó desde el mundo (World) o desde el Bloc (Bloc).</summary>
        bool StartDialogue(string initiator, SpeakOrigin origin);

        /// <summary>origin indica si arrancó desde el mundo (World) o desde el Bloc (Bloc).</summary>
        bool StartDialogueByName(string dialogName, SpeakOrigin origin);
        void EndDialogue();
        void RequestAdvance();
        void SelectOption(int index);
        void CancelChoicePause();

        // ----- API pública usada por el Adapter para entregar datos al servicio -----
        void NotifyLine(string speakerId, string text);
        void NotifyOptions(IReadOnlyList<SpeakOption> options);
        void NotifyMode(SpeakMode mode);
        void NotifyEnded();
        void NotifyPuzzleEvent(string id);

        /// <summary>El adapter notifica al servicio que el diálogo interno de Chaval terminó y las opciones deben aparecer.</summary>
        void NotifyChavalOptionPending();

        /// <summary>Estado del typewriter de Chaval y completado inmediato de su texto.</summary>
        bool IsChavalTyping();
        void CompleteChavalText();

        // ----- Enganche del Adapter -----
        void SetAdapter(SpeakAdapter adapter);
        void ClearAdapter(SpeakAdapter adapter);
        SpeakAdapter GetAdapter();
    }

    /// <summary>
    /// Chat is 0 and the default. SpeakOrigin types both the start calls and the OnDialogueStarted
    /// and OnDialogueEnded events.
    /// </summary>
    public enum SpeakMode { Chat, Decision }
    public enum SpeakOrigin { World, Bloc }
}
