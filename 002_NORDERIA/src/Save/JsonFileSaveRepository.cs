/*
 * Stores JSON text on the file system, where each key becomes a .json file under a root folder
 * given at construction. Every operation catches any exception and logs it. Failure comes back as
 * false or null instead of an exception, so callers such as SaveService only need to check return
 * values.
 */
using System;
using System.IO;
using UnityEngine;

namespace NORDERIA.Save
{
    public sealed class JsonFileSaveRepository : ISaveRepository
    {
        private readonly string _rootPath;

        public JsonFileSaveRepository(string rootPath)
        {
            _rootPath = rootPath;
        }

        public bool Exists(string key)
        {
            try
            {
                return File.Exists(GetPath(key));
            }
            catch (Exception e)
            {
                Debug.LogError($"[SaveRepo] Exists('{key}') falló: {e.Message}");
                return false;
            }
        }

        public string Read(string key)
        {
            try
            {
                string path = GetPath(key);
                // A missing file reads as null, the same result a failed read gives.
                if (!File.Exists(path)) return null;
                return File.ReadAllText(path);
            }
            catch (Exception e)
            {
                Debug.LogError($"[SaveRepo] Read('{key}') falló: {e.Message}");
                return null;
            }
        }

        public bool Write(string key, string content)
        {
            try
            {
                string path = GetPath(key);

                // Auto-create directory if it doesn't exist
                string directory = Path.GetDirectoryName(path);
                // Keys such as friends/f1/saves/slot_01 contain subfolders, so the parent folders
                // are created on the first write; without this, WriteAllText would throw for a
                // friend whose folders do not exist yet.
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                File.WriteAllText(path, content);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"[SaveRepo] Write('{key}') falló: {e.Message}");
                return false;
            }
        }

        public bool Delete(string key)
        {
            try
            {
                string path = GetPath(key);
                if (!File.Exists(path)) return true; // Success if file doesn't exist (idempotent)

                File.Delete(path);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"[SaveRepo] Delete('{key}') falló: {e.Message}");
                return false;
            }
        }

        private string GetPath(string key)
        {
            // Example: root R and key friends/f1/saves/slot_01 give
            // R/friends/f1/saves/slot_01.json, with the platform's separators chosen by
            // Path.Combine.
            return Path.Combine(_rootPath, key + ".json");
        }
    }
}
