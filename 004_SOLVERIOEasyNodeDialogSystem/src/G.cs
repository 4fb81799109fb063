/*
 * Holds bool, int, float and string dialog variables in four static name-keyed dictionaries, seeds
 * them from a DialogDatabase's variable definitions, and persists them as a versioned JSON file.
 * Seeding clears all four and fills in defaults. Loading only overwrites names already present, so
 * a save never adds variables, and seeding has to run before loading for a load to change
 * anything. Saving snapshots every entry into serializable lists, validates them, and swaps a
 * temporary file into place. Editor helpers rename, remove or re-type single entries, and reads of
 * unknown names return the type's default instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace SOLVERIO.EasyNodeDialogSystem
{
    /// <summary>
    /// Global runtime variable storage (G = globals) and file persistence.
    /// Seed values from DialogDatabase via DialogSave (optional plug-in). JSON persistence provided.
    /// </summary>
    public static class G
    {
        /// <summary>
        /// Success with Missing true means no file existed at Path, which is not treated as an
        /// error; on failure Error holds the exception message and Version stays 0.
        /// </summary>
        public sealed class FileResult
        {
            public string Path { get; internal set; }
            public bool Success { get; internal set; }
            public bool Missing { get; internal set; }
            public int Version { get; internal set; }
            public string Error { get; internal set; }
        }

        /// <summary>
        /// Each type gets its own list of key/value pairs because Unity's JsonUtility cannot
        /// serialize dictionaries; the short field names k and v are the keys that appear in the
        /// file.
        /// </summary>
        [Serializable]
        private class SaveData
        {
            public int saveVersion;
            public List<BoolEntry> boolVars;
            public List<IntEntry> intVars;
            public List<FloatEntry> floatVars;
            public List<StringEntry> stringVars;

            [Serializable] public class BoolEntry { public string k; public bool v; }
            [Serializable] public class IntEntry { public string k; public int v; }
            [Serializable] public class FloatEntry { public string k; public float v; }
            [Serializable] public class StringEntry { public string k; public string v; }
        }

        /// <summary>
        /// Written into every save; a file with a higher number still loads, with a warning, and
        /// only matching fields are applied.
        /// </summary>
        private const int CURRENT_SAVE_VERSION = 1;

        /// <summary>
        /// Last DialogDatabase synchronized by <see cref="EnsureInitialized"/> or <see cref="InitializeFromDefinitions"/>.
        /// Cleared on play-mode load reset.
        /// </summary>
        public static DialogDatabase DefinitionSource { get; private set; }

        /// <summary>
        /// The dictionaries are separate, so one name can exist in several types at once;
        /// SetVariableFromDefinition removes a name from all of them before setting it.
        /// </summary>
        private static readonly Dictionary<string, bool> boolVariables = new();
        private static readonly Dictionary<string, int> intVariables = new();
        private static readonly Dictionary<string, float> floatVariables = new();
        private static readonly Dictionary<string, string> stringVariables = new();

        /// <summary>
        /// Runs at SubsystemRegistration, before any scene loads, so values from an earlier play
        /// session in the same process are not carried over.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetRuntime()
        {
            DefinitionSource = null;
            boolVariables.Clear();
            intVariables.Clear();
            floatVariables.Clear();
            stringVariables.Clear();
        }

        public static void EnsureInitialized(DialogDatabase database)
        {
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            // This is a reference comparison: passing the same asset again is a no-op that keeps
            // values changed at runtime, while a different database triggers a full reset to its
            // defaults.
            if (DefinitionSource == database)
            {
                return;
            }

            InitializeFromDefinitions(database);
        }

        public static void SetBool(string name, bool value)
        {
            // Setters add names that are missing and do not check them against the database
            // definitions, so any non-empty name is accepted.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Variable name cannot be empty.", nameof(name));
            }

            boolVariables[name] = value;
        }

        public static void SetInt(string name, int value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Variable name cannot be empty.", nameof(name));
            }

            intVariables[name] = value;
        }

        public static void SetFloat(string name, float value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Variable name cannot be empty.", nameof(name));
            }

            floatVariables[name] = value;
        }

        public static void SetString(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Variable name cannot be empty.", nameof(name));
            }

            stringVariables[name] = value;
        }

        public static void InitializeFromDefinitions(DialogDatabase database)
        {
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            var defs = database.Variables;
            if (defs == null)
            {
                throw new InvalidOperationException("DialogDatabase.Variables is null.");
            }

            // Every definition is checked before anything is cleared, so one bad row throws and
            // leaves the current values and DefinitionSource unchanged.
            foreach (var d in defs)
            {
                if (d == null || string.IsNullOrEmpty(d.variableName))
                {
                    throw new InvalidOperationException("DialogDatabase has a null variable definition or empty variableName.");
                }

                if (!Enum.IsDefined(typeof(ConditionVariableType), d.variableType))
                {
                    throw new InvalidOperationException("Variable type is not supported.");
                }
            }

            boolVariables.Clear();
            intVariables.Clear();
            floatVariables.Clear();
            stringVariables.Clear();

            // When a name is defined twice with the same type, the later row's default wins; the
            // same name under two types ends up in both dictionaries.
            foreach (var def in defs)
            {
                if (def.variableType == ConditionVariableType.Bool)
                {
                    boolVariables[def.variableName] = def.boolDefault;
                }
                else if (def.variableType == ConditionVariableType.Int)
                {
                    intVariables[def.variableName] = def.intDefault;
                }
                else if (def.variableType == ConditionVariableType.Float)
                {
                    floatVariables[def.variableName] = def.floatDefault;
                }
                else if (def.variableType == ConditionVariableType.String)
                {
                    stringVariables[def.variableName] = def.stringDefault ?? string.Empty;
                }
            }

            // Set only after seeding has fully succeeded, so EnsureInitialized skips this database
            // from now on.
            DefinitionSource = database;
        }

        public static string GetSavePath()
        {
            return Path.Combine(Application.persistentDataPath, "save.json");
        }

        /// <summary>
        /// Never throws for file or parse problems. Success is checked before Missing because an
        /// absent file reports Success true with Missing true.
        /// </summary>
        public static void LoadGame(string filePath = null)
        {
            var result = TryLoadGame(filePath);
            if (!result.Success)
            {
                Debug.LogError($"Load error: {result.Error}. Keeping current G values.");
                return;
            }

            if (result.Missing)
            {
                Debug.Log($"Save file not found ({result.Path}). Using default values from SO.");
                return;
            }

            Debug.Log($"Game loaded from {result.Path} (save version {result.Version}).");
        }

        public static FileResult TryLoadGame(string filePath = null)
        {
            var result = new FileResult
            {
                Path = string.IsNullOrEmpty(filePath) ? GetSavePath() : filePath,
            };

            // Any exception in this block ends up in result.Error with Success false, and no
            // variable is changed unless ApplyLoadedSaveData has already run.
            try
            {
                if (!File.Exists(result.Path))
                {
                    // A missing file is a normal first-run case: the current values, usually the
                    // defaults, stay as they are.
                    result.Success = true;
                    result.Missing = true;
                    return result;
                }

                string json = File.ReadAllText(result.Path);
                var data = JsonUtility.FromJson<SaveData>(json);
                if (data == null)
                {
                    throw new InvalidOperationException("Save file is empty or invalid JSON: " + result.Path);
                }

                // A version of 0 or less counts as 1; for example, a file without saveVersion
                // deserializes to 0 and is read as version 1.
                int version = data.saveVersion <= 0 ? 1 : data.saveVersion;
                if (version > CURRENT_SAVE_VERSION)
                {
                    Debug.LogWarning(
                        $"G: save.json version {version} is newer than supported {CURRENT_SAVE_VERSION}. Loading known fields only.");
                }

                // Validation runs before anything is applied, so a file with a single bad entry
                // changes no variable.
                ValidateSaveData(data);
                ApplyLoadedSaveData(data);

                result.Version = version;
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Error = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Used for both loading and saving. A null list means no entries and is allowed, but a
        /// null entry in any list, or a float that is NaN or infinite, rejects the whole data set.
        /// </summary>
        private static void ValidateSaveData(SaveData data)
        {
            if (data.boolVars != null && data.boolVars.Any(entry => entry == null))
            {
                throw new InvalidOperationException("Save file contains a null Bool entry.");
            }

            if (data.intVars != null && data.intVars.Any(entry => entry == null))
            {
                throw new InvalidOperationException("Save file contains a null Int entry.");
            }

            if (data.floatVars != null && data.floatVars.Any(entry => entry == null || float.IsNaN(entry.v) || float.IsInfinity(entry.v)))
            {
                throw new InvalidOperationException("Save file contains an invalid Float entry.");
            }

            if (data.stringVars != null && data.stringVars.Any(entry => entry == null))
            {
                throw new InvalidOperationException("Save file contains a null String entry.");
            }
        }

        /// <summary>
        /// Keys are matched within each type only. For example, if the file has int "gold" but the
        /// database no longer defines it, that entry is ignored; a defined name absent from the
        /// file keeps its default; and a name saved as int but now defined as bool is not applied.
        /// </summary>
        private static void ApplyLoadedSaveData(SaveData data)
        {
            if (data.boolVars != null)
            {
                foreach (var e in data.boolVars)
                {
                    if (!string.IsNullOrEmpty(e.k) && boolVariables.ContainsKey(e.k))
                    {
                        boolVariables[e.k] = e.v;
                    }
                }
            }

            if (data.intVars != null)
            {
                foreach (var e in data.intVars)
                {
                    if (!string.IsNullOrEmpty(e.k) && intVariables.ContainsKey(e.k))
                    {
                        intVariables[e.k] = e.v;
                    }
                }
            }

            if (data.floatVars != null)
            {
                foreach (var e in data.floatVars)
                {
                    if (!string.IsNullOrEmpty(e.k) && floatVariables.ContainsKey(e.k))
                    {
                        floatVariables[e.k] = e.v;
                    }
                }
            }

            if (data.stringVars != null)
            {
                foreach (var e in data.stringVars)
                {
                    if (!string.IsNullOrEmpty(e.k) && stringVariables.ContainsKey(e.k))
                    {
                        // A null string in the file is stored as empty, matching how seeding
                        // treats a null default.
                        stringVariables[e.k] = e.v ?? string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// logResult only silences the success message; errors are always logged and never thrown.
        /// </summary>
        public static void SaveGame(string filePath = null, bool logResult = true)
        {
            var result = TrySaveGame(filePath);
            if (!result.Success)
            {
                Debug.LogError($"Save error: {result.Error}");
                return;
            }

            if (logResult)
            {
                Debug.Log($"Saving variables: {result.Path}");
            }
        }

        public static FileResult TrySaveGame(string filePath = null)
        {
            var result = new FileResult
            {
                Path = string.IsNullOrEmpty(filePath) ? GetSavePath() : filePath,
            };

            try
            {
                // A snapshot of all four dictionaries, including names added through setters that
                // the database does not define.
                var data = new SaveData
                {
                    saveVersion = CURRENT_SAVE_VERSION,
                    boolVars = boolVariables.Select(kv => new SaveData.BoolEntry { k = kv.Key, v = kv.Value }).ToList(),
                    intVars = intVariables.Select(kv => new SaveData.IntEntry { k = kv.Key, v = kv.Value }).ToList(),
                    floatVars = floatVariables.Select(kv => new SaveData.FloatEntry { k = kv.Key, v = kv.Value }).ToList(),
                    stringVars = stringVariables.Select(kv => new SaveData.StringEntry { k = kv.Key, v = kv.Value ?? string.Empty }).ToList(),
                };

                // A NaN or infinite float stored through SetFloat makes the save fail here, before
                // any file is touched, so the previous save stays intact.
                ValidateSaveData(data);

                string json = JsonUtility.ToJson(data, true);
                WriteAllTextAtomic(result.Path, json);

                result.Success = true;
                result.Version = CURRENT_SAVE_VERSION;
            }
            catch (Exception ex)
            {
                result.Error = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// The content goes to "&lt;path&gt;.tmp" first and replaces the target only after it is
        /// fully written, so an exception while writing leaves the old file in place; a missing
        /// parent directory is created.
        /// </summary>
        private static void WriteAllTextAtomic(string filePath, string contents)
        {
            string directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            string temporaryPath = filePath + ".tmp";
            File.WriteAllText(temporaryPath, contents);

            if (File.Exists(filePath))
            {
                // A null backup name means File.Replace keeps no backup copy of the old file.
                File.Replace(temporaryPath, filePath, null);
            }
            else
            {
                File.Move(temporaryPath, filePath);
            }
        }

        /// <summary>
        /// Runtime rename bridge for editor tools. When adding a new name, call <see cref="SetVariableFromDefinition"/>.
        /// </summary>
        public static void RenameVariable(string oldName, string newName, ConditionVariableType type)
        {
            // Does nothing when either name is empty or the two names are equal.
            if (string.IsNullOrEmpty(oldName) || string.IsNullOrEmpty(newName) || oldName == newName)
            {
                return;
            }

            switch (type)
            {
                case ConditionVariableType.Bool:
                    // Only the given type's dictionary is touched; a missing oldName does nothing,
                    // and an existing newName is overwritten with the old value.
                    if (boolVariables.TryGetValue(oldName, out var bv))
                    {
                        // The value is copied under the new name before the old key is removed.
                        boolVariables[newName] = bv;
                        boolVariables.Remove(oldName);
                    }

                    break;
                case ConditionVariableType.Int:
                    if (intVariables.TryGetValue(oldName, out var iv))
                    {
                        intVariables[newName] = iv;
                        intVariables.Remove(oldName);
                    }

                    break;
                case ConditionVariableType.Float:
                    if (floatVariables.TryGetValue(oldName, out var fv))
                    {
                        floatVariables[newName] = fv;
                        floatVariables.Remove(oldName);
                    }

                    break;
                case ConditionVariableType.String:
                    if (stringVariables.TryGetValue(oldName, out var sv))
                    {
                        stringVariables[newName] = sv;
                        stringVariables.Remove(oldName);
                    }

                    break;
            }
        }

        /// <summary>
        /// Remove a variable from the runtime dictionaries (editor meta-operation).
        /// </summary>
        public static void RemoveVariable(string name, ConditionVariableType type)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            // Removing an absent name does nothing, so callers can clear a name from every type
            // without checking first.
            switch (type)
            {
                case ConditionVariableType.Bool:
                    boolVariables.Remove(name);
                    break;
                case ConditionVariableType.Int:
                    intVariables.Remove(name);
                    break;
                case ConditionVariableType.Float:
                    floatVariables.Remove(name);
                    break;
                case ConditionVariableType.String:
                    stringVariables.Remove(name);
                    break;
            }
        }

        /// <summary>
        /// Align runtime G with a definition row after it changes type (removes stale entries and applies defaults).
        /// </summary>
        public static void SetVariableFromDefinition(VariableDefinition def)
        {
            if (def == null || string.IsNullOrEmpty(def.variableName))
            {
                return;
            }

            // The name is dropped from every type first, so a type change leaves no stale entry.
            foreach (ConditionVariableType type in Enum.GetValues(typeof(ConditionVariableType)))
            {
                RemoveVariable(def.variableName, type);
            }

            // With a type outside these four cases, the name has just been removed everywhere and
            // nothing is set.
            if (def.variableType == ConditionVariableType.Bool)
            {
                SetBool(def.variableName, def.boolDefault);
                return;
            }

            if (def.variableType == ConditionVariableType.Int)
            {
                SetInt(def.variableName, def.intDefault);
                return;
            }

            if (def.variableType == ConditionVariableType.Float)
            {
                SetFloat(def.variableName, def.floatDefault);
                return;
            }

            if (def.variableType == ConditionVariableType.String)
            {
                SetString(def.variableName, def.stringDefault ?? string.Empty);
            }
        }

        /// <summary>
        /// Returns bool with default false when the name is not registered yet.
        /// Call EnsureInitialized with a DialogDatabase before reading.
        /// </summary>
        public static bool GetBool(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Variable name cannot be empty.", nameof(name));
            }

            // An unknown name returns false, which cannot be told apart from a stored false.
            return boolVariables.TryGetValue(name, out var v) && v;
        }

        public static int GetInt(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Variable name cannot be empty.", nameof(name));
            }

            // An unknown name gives 0, the same as a stored 0; GetFloat and GetString follow this
            // pattern with 0f and an empty string.
            return intVariables.TryGetValue(name, out var v) ? v : 0;
        }

        public static float GetFloat(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Variable name cannot be empty.", nameof(name));
            }

            return floatVariables.TryGetValue(name, out var v) ? v : 0f;
        }

        public static string GetString(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Variable name cannot be empty.", nameof(name));
            }

            return stringVariables.TryGetValue(name, out var v) ? v : string.Empty;
        }

        /// <summary>
        /// Each call copies the keys into a new array, so callers can change G while looping over
        /// the result.
        /// </summary>
        public static string[] GetBoolVariableNames() => boolVariables.Keys.ToArray();
        public static string[] GetIntVariableNames() => intVariables.Keys.ToArray();
        public static string[] GetFloatVariableNames() => floatVariables.Keys.ToArray();
        public static string[] GetStringVariableNames() => stringVariables.Keys.ToArray();
    }
}
