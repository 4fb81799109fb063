using System;

namespace NORDERIA.Save
{
    [Serializable]
    public sealed class SaveSlotData
    {
        public int saveVersion = 1;
        public string saveId = ""; // Ej: "slot_01"
        public string friendId = "";
        public int slotNumber = 1; // 1, 2 o 3
        public string timestamp = ""; // ISO 8601 UTC: se regenera en cada guardado via TrySaveSlot
        public string currentScene = ""; // se persiste en cada autoguardado
        public GameStateData gameState = new GameStateData();
    }

    /// <summary>
    /// Summary used for slot listings. hasData can be true with an empty timestamp and scene when
    /// the file exists but cannot be loaded.
    /// </summary>
    public sealed class SaveSlotMetadata
    {
        public bool hasData;
        public string timestamp = "";
        public string currentScene = "";
    }
}
