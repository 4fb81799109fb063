/*
 * Loads and saves the settings document and each friend's save slots as JSON through an injected
 * repository, and moves game state between the live GameState and slot data. Initialize must run
 * first. Until a non-null repository is set, the load, save, exists, delete and autosave methods
 * report failure without touching storage. Slot methods also reject an empty friend id or a slot
 * outside the SavePaths range. RequestAutoSave ties these together: it captures the current state,
 * writes it to a new or loaded slot, and returns a SaveResult.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NORDERIA.GameState;
using NORDERIA.Bootstrap;
using NORDERIA.UI.Inventory;
using NORDERIA.UI.Cursor;

namespace NORDERIA.Save
{
    public sealed class SaveService : MonoBehaviour
    {
        /// <summary>
        /// Stamped into every written settings or slot document; older loaded documents are
        /// accepted with only a warning.
        /// </summary>
        private const int CurrentSettingsVersion = 1;
        private const int CurrentSlotVersion = 1;

        private ISaveRepository _repository;

        public bool IsReady { get; private set; }

        public void Initialize(ISaveRepository repository)
        {
            _repository = repository;
            // IsReady only records that a repository was given; it does not probe the storage.
            IsReady = _repository != null;
        }

        public bool ExistsDefaultSettings()
        {
            return IsReady && _repository.Exists(SavePaths.DefaultSettingsKey());
        }

        public bool TryLoadDefaultSettings(out DefaultSettings settings)
        {
            settings = null;

            if (!IsReady)
            {
                Debug.LogError("[SaveService] No inicializado.");
                return false;
            }

            if (!_repository.Exists(SavePaths.DefaultSettingsKey()))
            {
                // First-run: return new empty DefaultSettings, not null
                settings = CreateDefaultSettings();
                return true;
            }

            // From here the file exists, so an empty read, a read error, a null parse result or a
            // parse exception all return false.
            string content = _repository.Read(SavePaths.DefaultSettingsKey());
            if (string.IsNullOrEmpty(content))
            {
                return false;
            }

            try
            {
                // JsonUtility throws on malformed JSON, and the catch below turns that into false
                // with settings still null.
                settings = JsonUtility.FromJson<DefaultSettings>(content);
                if (settings == null)
                {
                    return false;
                }

                // The version is only compared and logged; nothing is migrated, and newer versions
                // pass without a message.
                if (settings.settingsVersion < CurrentSettingsVersion)
                {
                    Debug.LogWarning($"[SaveService] settingsVersion {settings.settingsVersion} < {CurrentSettingsVersion}.");
                }

                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"[SaveService] JSON corrupto (defaultSettings): {e.Message}");
                return false;
            }
        }

        public bool TrySaveDefaultSettings(DefaultSettings settings)
        {
            if (!IsReady || settings == null)
            {
                return false;
            }

            // The version is written onto the caller's object before serialising, so the passed
            // settings change too.
            settings.settingsVersion = CurrentSettingsVersion;
            string json = JsonUtility.ToJson(settings, true);
            return _repository.Write(SavePaths.DefaultSettingsKey(), json);
        }

        /// <summary>
        /// Crea DefaultSettings vacías sin friends ni activeFriendId.
        /// Usado cuando no existe defaultSettings.json (first-run).
        /// </summary>
        private static DefaultSettings CreateDefaultSettings()
        {
            return new DefaultSettings
            {
                settingsVersion = CurrentSettingsVersion,
                friends = new List<FriendProfileData>(),
                activeFriendId = ""
            };
        }

        public bool IsValidSlot(int slotNumber)
        {
            return SavePaths.IsValidSlot(slotNumber);
        }

        public bool HasSave(string friendId, int slotNumber)
        {
            return ExistsSlot(friendId, slotNumber);
        }

        public bool ExistsSlot(string friendId, int slotNumber)
        {
            if (!IsReady || string.IsNullOrEmpty(friendId))
            {
                return false;
            }

            if (!SavePaths.IsValidSlot(slotNumber))
            {
                return false;
            }

            // Only checks that the file exists; a corrupt file still counts as present.
            return _repository.Exists(SavePaths.FriendSlotKey(friendId, slotNumber));
        }

        /// <summary>
        /// Returns a fresh metadata object whose hasData stays false for invalid input or a missing
        /// file. A file that exists but fails to load still reports hasData true with an empty
        /// timestamp and scene, so the slot shows as occupied.
        /// </summary>
        public SaveSlotMetadata GetMetadata(string friendId, int slotNumber)
        {
            SaveSlotMetadata meta = new SaveSlotMetadata();

            if (!IsReady || string.IsNullOrEmpty(friendId))
            {
                return meta;
            }

            if (!SavePaths.IsValidSlot(slotNumber))
            {
                return meta;
            }

            string key = SavePaths.FriendSlotKey(friendId, slotNumber);

            if (!_repository.Exists(key))
            {
                meta.hasData = false;
                return meta;
            }

            if (TryLoadSlot(friendId, slotNumber, out SaveSlotData slot) && slot != null)
            {
                meta.hasData = true;
                meta.timestamp = slot.timestamp ?? "";
                meta.currentScene = slot.currentScene ?? "";
            }
            else
            {
                meta.hasData = true;
                meta.timestamp = "";
                meta.currentScene = "";
            }

            return meta;
        }

        public bool TryLoadSlot(string friendId, int slotNumber, out SaveSlotData slot)
        {
            slot = null;

            if (!IsReady || string.IsNullOrEmpty(friendId))
            {
                return false;
            }

            if (!SavePaths.IsValidSlot(slotNumber))
            {
                return false;
            }

            string key = SavePaths.FriendSlotKey(friendId, slotNumber);

            if (!_repository.Exists(key))
            {
                return false;
            }

            string content = _repository.Read(key);
            if (string.IsNullOrEmpty(content))
            {
                return false;
            }

            try
            {
                // Parse failures are caught below, logged as corrupt JSON and returned as false.
                SaveSlotData loadedSlot = JsonUtility.FromJson<SaveSlotData>(content);
                if (loadedSlot == null)
                {
                    return false;
                }

                // Older slot versions load with a warning only.
                if (loadedSlot.saveVersion < CurrentSlotVersion)
                {
                    Debug.LogWarning($"[SaveService] saveVersion {loadedSlot.saveVersion} < {CurrentSlotVersion} en {friendId}/{slotNumber}.");
                }

                // The out parameter is set only after parsing succeeded, so every false return
                // leaves slot null.
                slot = loadedSlot;
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"[SaveService] JSON corrupto (slot {friendId}/{slotNumber}): {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Validates the slot's own friend id and number, then stamps version and timestamp on the
        /// passed object before writing, so the caller's object carries the new timestamp even if
        /// the write fails.
        /// </summary>
        public bool TrySaveSlot(SaveSlotData slot)
        {
            if (!IsReady || slot == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(slot.friendId))
            {
                return false;
            }

            if (!SavePaths.IsValidSlot(slot.slotNumber))
            {
                return false;
            }

            if (slot.gameState == null)
            {
                // A missing game state is replaced with a default one, so the written JSON always
                // has a gameState section.
                slot.gameState = new GameStateData();
            }

            slot.saveVersion = CurrentSlotVersion;
            // The round-trip "o" format gives an ISO 8601 UTC string, which GetMetadata later
            // exposes as the slot's timestamp.
            slot.timestamp = DateTime.UtcNow.ToString("o");

            string json = JsonUtility.ToJson(slot, true);
            string key = SavePaths.FriendSlotKey(slot.friendId, slot.slotNumber);

            return _repository.Write(key, json);
        }

        public bool TryDeleteSlot(string friendId, int slotNumber)
        {
            if (!IsReady || string.IsNullOrEmpty(friendId))
            {
                return false;
            }

            if (!SavePaths.IsValidSlot(slotNumber))
            {
                return false;
            }

            string key = SavePaths.FriendSlotKey(friendId, slotNumber);

            // With JsonFileSaveRepository, deleting a slot that does not exist returns true.
            return _repository.Delete(key);
        }

        /// <summary>
        /// An empty scene name is also rejected. With no slot file, a new slot is built with a
        /// saveId taken from the slot file name: slot 1 gives slot_01. An existing slot is loaded,
        /// and only its scene and game state are replaced. A slot file that exists but cannot be
        /// loaded yields SlotCorrupted and is not overwritten.
        /// </summary>
        public SaveResult RequestAutoSave(string friendId, int slotNumber, string currentScene)
        {
            if (!IsReady)
            {
                return SaveResult.Failed;
            }

            if (string.IsNullOrEmpty(friendId))
            {
                return SaveResult.Failed;
            }

            if (!SavePaths.IsValidSlot(slotNumber))
            {
                return SaveResult.Failed;
            }

            if (string.IsNullOrEmpty(currentScene))
            {
                return SaveResult.Failed;
            }

            bool slotExists = ExistsSlot(friendId, slotNumber);

            SaveSlotData slot;

            if (!slotExists)
            {
                slot = new SaveSlotData
                {
                    saveId = SavePaths.FriendSlotFileName(slotNumber),
                    friendId = friendId,
                    slotNumber = slotNumber,
                    currentScene = currentScene,
                    gameState = CaptureGameStateData()
                };

                if (!TrySaveSlot(slot))
                {
                    return SaveResult.Failed;
                }

                return SaveResult.Success;
            }

            if (!TryLoadSlot(friendId, slotNumber, out slot) || slot == null)
            {
                return SaveResult.SlotCorrupted;
            }

            slot.currentScene = currentScene;
            slot.gameState = CaptureGameStateData();

            if (!TrySaveSlot(slot))
            {
                return SaveResult.Failed;
            }

            return SaveResult.Success;
        }

        /// <summary>
        /// Starts from a default GameStateData, so without AppRoot or its GameState service the
        /// save holds day 1 and the other defaults instead of failing.
        /// </summary>
        private GameStateData CaptureGameStateData()
        {
            GameStateData data = new GameStateData();

            if (AppRoot.Exists && AppRoot.Instance.GameState != null)
            {
                GameState.GameState current = AppRoot.Instance.GameState.Current;

                data.day = current.day;
                data.timeState = current.timeState;
                data.timeRemaining = current.timeRemaining;
                data.currentMapId = current.currentMapId;
                // Inventory and notes go into new lists, so the snapshot does not share those
                // lists with the live state.
                data.inventory = current.inventory != null ? new List<string>(current.inventory) : new List<string>();
                data.flags = current.flags != null ? current.flags : new SerializableDictionary<string, bool>();
                data.notes = current.notes != null ? new List<string>(current.notes) : new List<string>();
                data.progress = current.progress;
                data.chavalMood = current.chavalMood;
                data.baseMood = current.baseMood;
            }

            return data;
        }

        /// <summary>
        /// Writes a loaded snapshot back into the live GameState field by field, then closes the
        /// inventory UI and resets the selected cursor. Null data or a missing GameState service
        /// leaves everything unchanged.
        /// </summary>
        public void RestoreGameStateData(GameStateData data)
        {
            if (data == null)
            {
                return;
            }

            if (!AppRoot.Exists || AppRoot.Instance.GameState == null)
            {
                return;
            }

            GameState.GameState current = AppRoot.Instance.GameState.Current;

            current.day = data.day;
            current.timeState = data.timeState;
            current.timeRemaining = data.timeRemaining;
            current.currentMapId = data.currentMapId;
            // New lists, so the live state does not share them with the slot data.
            current.inventory = data.inventory != null ? new List<string>(data.inventory) : new List<string>();
            current.flags = data.flags != null ? data.flags : new SerializableDictionary<string, bool>();
            current.notes = data.notes != null ? new List<string>(data.notes) : new List<string>();
            current.progress = data.progress;
            current.chavalMood = data.chavalMood;
            current.baseMood = data.baseMood;

            // Inactive objects are included, so a disabled inventory controller is still found and
            // reset.
            var invCtrl = UnityEngine.Object.FindFirstObjectByType<InventoryController>(FindObjectsInactive.Include);
            if (invCtrl != null)
            {
                invCtrl.ResetToClosed();
            }

            if (AppRoot.Instance.CursorManager != null)
            {
                AppRoot.Instance.CursorManager.ResetSelectedCursor();
            }
        }
    }
}
