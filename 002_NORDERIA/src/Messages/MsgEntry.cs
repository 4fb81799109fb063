/*
 * One editable message entry: a key unique within its group, its text, a channel, a default
 * duration and a priority. MsgMaster reads the duration and priority when showing an entry as a
 * toast by id, but does not read the channel.
 */
using System;
using UnityEngine;

namespace NORDERIA.Messages
{
    [Serializable]
    public sealed class MsgEntry
    {
        [Tooltip("Clave única dentro del grupo. Ejemplo: 'unavailable_action'.")]
        public string key;

        [Tooltip("Texto del mensaje.")]
        [TextArea(2, 5)]
        public string text;

        [Tooltip("Canal del mensaje. Clasificación, sin lógica.")]
        public MessageChannel channel;

        [Tooltip("Duración por defecto (segundos). Solo aplica a mensajes con duración (Toast, MindBubble).")]
        public float defaultDuration = 2f;

        [Tooltip("Prioridad. Low/Normal reemplazan si priority >= actual. High reemplaza siempre.")]
        public MessagePriority priority = MessagePriority.Normal;
    }
}
