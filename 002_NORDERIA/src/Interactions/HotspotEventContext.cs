using NORDERIA.GameState;

namespace NORDERIA.Interactions
{
    /// <summary>
    /// Información que recibe todo IHotspotEvent al ejecutarse.
    /// </summary>
    public sealed class HotspotEventContext
    {
        /// <summary>
        /// Filled by ExecuteInteraction with the hotspot itself and the triggering cursor.
        /// </summary>
        public HotspotController Hotspot;
        public CursorType Cursor;
    }
}
