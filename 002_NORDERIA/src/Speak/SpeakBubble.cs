using System;
using UnityEngine;
using NORDERIA.Interactions;

namespace NORDERIA.Speak
{
    /// <summary>
    /// Interlocutor del motor de charlas. Compone un <see cref="MindBubble"/> sobre un
    /// personaje de la escena: el MindBubble se encarga del texto y el
    /// anclaje, y este componente añade el emisor
    /// <see cref="OnLineCompleted"/> al terminar de escribir cada línea.
    /// </summary>
    public sealed class SpeakBubble : MonoBehaviour
    {
        [Tooltip("SpeakerKey de ENDS (ej. 'Guitarrista'). Mapea a este SpeakBubble " +
                 "en el SpeakAdapter.")]
        [SerializeField] private string speakerId;

        [Tooltip("AnchorHead del personaje. El MindBubble se ancla aquí.")]
        [SerializeField] private Transform anchorHead;

        [Tooltip("MindBubble que compone. Se autoasigna si está vacío.")]
        [SerializeField] private MindBubble bubble;

        public string SpeakerId => speakerId;
        public bool IsTyping => bubble != null && bubble.IsTyping;

        /// <summary>Emitido al terminar de escribir una línea (pasa a typing=false).</summary>
        public event Action OnLineCompleted;

        /// <summary>
        /// Typing state from the previous frame. OnLineCompleted fires only on the edge from true
        /// to false, so at most once per line.
        /// </summary>
        private bool _wasTyping;

        private void Awake()
        {
            // The bubble is found in this order: the serialized field, then this GameObject, then
            // its children. If none is found, ShowText only logs and the other calls do nothing.
            if (bubble == null)
                bubble = GetComponent<MindBubble>();
            if (bubble == null)
                bubble = GetComponentInChildren<MindBubble>();

            // Anclar el MindBubble a la cabeza del personaje.
            if (bubble != null && anchorHead != null)
                bubble.SetAnchor(anchorHead, null);
        }

        private void Update()
        {
            if (bubble == null) return;
            bool typing = bubble.IsTyping;
            // A line that starts and ends between two Update calls is never seen here. ShowText
            // covers that case.
            if (_wasTyping && !typing)
                OnLineCompleted?.Invoke();
            _wasTyping = typing;
        }

        public void ShowText(string text)
        {
            if (bubble == null)
            {
                Debug.LogWarning($"[SpeakBubble] '{name}' sin MindBubble. " +
                                 "ShowText ignorado.", this);
                return;
            }
            // Re-anclar a la cabeza antes de cada línea.
            if (anchorHead != null)
                bubble.SetAnchor(anchorHead, null);
            bubble.ShowText(text);
            // Si el texto no queda escribiéndose, emitir OnLineCompleted ya:
            // Update solo detecta transiciones.
            _wasTyping = false;
            if (!bubble.IsTyping) OnLineCompleted?.Invoke();
        }

        /// <summary>Completa el texto en curso.</summary>
        public void CompleteText()
        {
            if (bubble != null)
                bubble.CompleteText();
        }

        public void Hide()
        {
            if (bubble != null)
                bubble.Hide();
            // Reset so that a bubble hidden in the middle of a line does not raise OnLineCompleted
            // on the next Update.
            _wasTyping = false;
        }
    }
}
