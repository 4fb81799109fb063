/*
 * Builds the relative storage keys for the settings document and per-friend save slots, and
 * defines the valid slot range; the keys carry no root or extension, which the repository adds.
 */
using System.IO;
using UnityEngine;

namespace NORDERIA.Save
{
    public static class SavePaths
    {
        public const int MaxSaveSlots = 3;

        public static string DefaultSettingsKey()
        {
            return "defaultSettings";
        }

        public static string FriendFolder(string friendId)
        {
            return Path.Combine("friends", friendId);
        }

        public static string FriendSavesFolder(string friendId)
        {
            return Path.Combine(FriendFolder(friendId), "saves");
        }

        public static string FriendSlotFileName(int slotNumber)
        {
            // The 00 format pads to two digits: slot 2 gives slot_02, slot 12 gives slot_12.
            return $"slot_{slotNumber:00}";
        }

        public static string FriendSlotKey(string friendId, int slotNumber)
        {
            return Path.Combine(FriendSavesFolder(friendId), FriendSlotFileName(slotNumber));
        }

        public static string PersistentPath()
        {
            return Application.persistentDataPath;
        }

        public static bool IsValidSlot(int slotNumber)
        {
            // Slots are numbered from 1, so with MaxSaveSlots at 3 only 1, 2 and 3 pass.
            return slotNumber >= 1 && slotNumber <= MaxSaveSlots;
        }
    }
}
