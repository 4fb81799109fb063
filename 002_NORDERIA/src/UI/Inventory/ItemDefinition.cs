/*
 * Holds one inventory item's data as a ScriptableObject asset made from the Create menu: identity,
 * icon and description, the Perceive and Talk lines, cursor textures and settings for when the
 * item is in hand, and string flags. The serialized fields are private and are exposed through
 * getters with no setters. HasFlag answers flag conditions against the flags list.
 */
using System.Collections.Generic;
using UnityEngine;
namespace NORDERIA.UI.Inventory
{
    [CreateAssetMenu(fileName = "ItemDefinition", menuName = "NORDERIA/Inventory/Item Definition")]
    public sealed class ItemDefinition : ScriptableObject
    {
        [Header("Identidad")]
        [Tooltip("ID único del ítem. Ejemplo: 'key_red', 'cassette_blank'.")]
        [SerializeField] private string id;
        [Tooltip("Nombre visible para el jugador. Ejemplo: 'Llave roja'.")]
        [SerializeField] private string displayName;

        [Header("Presentación")]
        [Tooltip("Icono del ítem (Image en el ItemSlot). Debe guardarse como Simple/Single en el Project.")]
        [SerializeField] private Sprite icon;
        [Tooltip("Descripción del ítem (para inspeccionar).")]
        [TextArea(2, 5)][SerializeField] private string description;

        /// <summary>
        /// ItemInventory uses these lines only when its own override fields are empty. When these
        /// are empty too, it falls back to MsgData and then to a fixed line.
        /// </summary>
        [Header("Textos de interacción (Chaval)")]
        [Tooltip("Texto de Chaval al Percibir el ítem en el inventario. Si está vacío, se usa inventory/perceive_default de MsgData.")]
        [TextArea(2, 5)][SerializeField] private string perceiveText;
        [Tooltip("Texto de Chaval al Hablar con el ítem en el inventario. Si está vacío, se usa inventory/talk_default de MsgData.")]
        [TextArea(2, 5)][SerializeField] private string talkText;

        [Header("Cursor (ítem en mano)")]
        [Tooltip("Textura del cursor cuando el ítem está en la mano (normal). Importar como 'Cursor' (RGBA32, legible, sin mipmaps). Si está vacío, el CursorManager usa el Sprite.texture del Icon.")]
        [SerializeField] private Texture2D cursorTexture;
        [Tooltip("Textura del cursor cuando el ítem está en la mano y el ratón está sobre un hotspot que acepta el ítem (glow). Si está vacío, se usa cursorTexture.")]
        [SerializeField] private Texture2D cursorTextureOn;
        [Tooltip("Punto activo del cursor (en píxeles desde la esquina superior izquierda del PNG). Si está vacío, se usa el del CursorConfig.itemCursor.")]
        [SerializeField] private Vector2 cursorHotspot = Vector2.zero;
        /// <summary>
        /// Left unset, this holds the enum's default value, CursorMode.Auto.
        /// </summary>
        [Tooltip("Modo de renderizado del cursor (Auto / ForceSoftware / ForceHardware). Si está vacío, se usa el del CursorConfig.itemCursor. ForceSoftware suele ser necesario para que el cursor se vea bien.")]
        [SerializeField] private CursorMode cursorMode;

        /// <summary>
        /// Starts as an empty list, so HasFlag and Flags have a list even on a fresh asset.
        /// </summary>
        [Header("Flags")]
        [Tooltip("Flags del ítem (List<string>). Para condiciones tipo has_key_red.")]
        [SerializeField] private List<string> flags = new List<string>();

        public string Id => id;
        public string DisplayName => displayName;
        public Sprite Icon => icon;
        public string Description => description;
        public string PerceiveText => perceiveText;
        public string TalkText => talkText;
        public Texture2D CursorTexture => cursorTexture;
        public Texture2D CursorTextureOn => cursorTextureOn;
        public Vector2 CursorHotspot => cursorHotspot;
        public CursorMode CursorMode => cursorMode;
        /// <summary>
        /// Returns the serialized list itself as a read-only view, not a copy.
        /// </summary>
        public IReadOnlyList<string> Flags => flags;

        public bool HasFlag(string flag)
        {
            if (string.IsNullOrEmpty(flag))
                return false;
            // Matching is exact and case-sensitive, so a flag 'has_key_red' does not match
            // 'Has_Key_Red'; null or empty queries and a null list both give false.
            return flags != null && flags.Contains(flag);
        }
    }
}
