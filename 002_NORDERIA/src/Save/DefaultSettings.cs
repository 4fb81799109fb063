/*
 * Serializable shapes for the settings document saved under the defaultSettings key: a format
 * version, the friend profiles and the active friend's id. Each profile holds inventory auto-close
 * settings, an achievements block and its active save slot.
 */
using System;
using System.Collections.Generic;

namespace NORDERIA.Save
{
    [Serializable]
    public sealed class DefaultSettings
    {
        public int settingsVersion = 1;
        public List<FriendProfileData> friends = new();
        public string activeFriendId = "";
    }

    [Serializable]
    public sealed class FriendProfileData
    {
        public string friendId = "";
        public string displayName = "";
        public string createdAt = "";
        public FriendSettingsData settings = new();
        public FriendAchievementsData achievements = new();
        /// <summary>
        /// Defaults to 1, the lowest slot SavePaths.IsValidSlot accepts.
        /// </summary>
        public int activeSaveSlot = 1;
    }

    [Serializable]
    public sealed class FriendSettingsData
    {
        public bool autoCloseInventory = true;
        public float autoCloseInventorySeconds = 3f;
    }

    [Serializable]
    public sealed class FriendAchievementsData
    {
        // Vacío por ahora. Campo reservado para futuras implementaciones.
    }
}
