using System;
using UnityEngine;

namespace NORDERIA.UI.Cursor
{
    /// <summary>
    /// One cursor: textureOn is the glow shown on hover and falls back to textureOff.
    /// </summary>
    [Serializable]
    public sealed class CursorEntry
    {
        public Texture2D textureOff;
        public Texture2D textureOn;
        public Vector2 hotspot;
        public CursorMode cursorMode;
    }

    /// <summary>
    /// Cursors CursorManager shows per context.
    /// </summary>
    [CreateAssetMenu(fileName = "CursorConfig", menuName = "NORDERIA/Config/Cursor Config")]
    public sealed class CursorConfig : ScriptableObject
    {
        [Header("Pausa")]
        public CursorEntry pauseCursor;

        [Header("InGame")]
        public CursorEntry inGameAction;
        public CursorEntry inGamePerceive;
        public CursorEntry inGameTalk;

        [Header("OutGame")]
        public CursorEntry outGameCursor;

        [Header("Ítem (valores por defecto)")]
        public CursorEntry itemCursor;
    }
}
