/*
 * Connects the static G variable store to the scene's DialogRunner. At Start it requires
 * DialogRunner.Instance and its DialogDatabase, and it seeds G from that database unless G is
 * already synced to it. It then optionally loads the save file over those values and optionally
 * subscribes so that each DialogEnded or DialogCancelled event writes G to disk. Until Start has
 * run, the _started flag keeps OnEnable, OnDisable and Configure from touching events, so they
 * only store flags that Start reads later.
 */
using System;
using UnityEngine;

namespace SOLVERIO.EasyNodeDialogSystem
{
    /// <summary>
    /// OPTIONAL plug-in: when added to a GameObject, wires G variables to DialogRunner after DialogDatabase is available.
    /// Remove this component to disable persistence without changing core scripts.
    /// </summary>
    public sealed class DialogSave : MonoBehaviour
    {
        [Tooltip("After Initialize, load save.json from persistentDataPath if the file exists.")]
        [SerializeField] private bool _loadSavedVariablesOnStart = true;

        [Tooltip("When enabled, saves G variables whenever DialogRunner fires DialogEnded or DialogCancelled.")]
        [SerializeField] private bool _autoSaveOnDialogEnded = false;

        public string SavePath => G.GetSavePath();

        /// <summary>
        /// Unity calls OnEnable before Start, while _runner is still null, so this flag defers all
        /// subscription handling until Start has resolved the runner; it is set only after every
        /// Start step has succeeded.
        /// </summary>
        private bool _started;
        /// <summary>
        /// Cached once in Start; InitializeVariables and the event hooks use this reference rather
        /// than looking up DialogRunner.Instance again.
        /// </summary>
        private DialogRunner _runner;

        /// <summary>
        /// Updates behavior flags. If already started, applies load-on-start and auto-save subscription immediately.
        /// </summary>
        public void Configure(bool loadSavedVariablesOnStart, bool autoSaveOnDialogEnded = false)
            => ConfigureImpl(loadSavedVariablesOnStart, autoSaveOnDialogEnded);

        /// <summary>
        /// Seeds G from DialogRunner.DialogDatabase defaults.
        /// </summary>
        public void InitializeVariables() => InitializeVariablesImpl();

        /// <summary>
        /// Loads save JSON over current G (call Initialize first if needed).
        /// </summary>
        public void Load(string filePath = null) => G.LoadGame(filePath);

        /// <summary>
        /// Saves current G to save.json.
        /// </summary>
        public void Save(string filePath = null, bool logResult = true) => G.SaveGame(filePath, logResult);

        /// <summary>
        /// The order matters: G must be seeded before Load, because loading only overwrites
        /// variable names that already exist in G, so loading first would apply nothing.
        /// </summary>
        private void Start()
        {
            _runner = DialogRunner.Instance;
            if (_runner == null)
            {
                // Throws instead of disabling itself, so a missing runner aborts Start and
                // _started stays false.
                throw new InvalidOperationException(
                    "DialogSave: DialogRunner.Instance is missing - place DialogRunner in the scene.");
            }

            var database = _runner.DialogDatabase;
            if (database == null)
            {
                throw new InvalidOperationException("DialogSave: DialogRunner has no DialogDatabase assigned.");
            }

            // If G is already synced to this same database asset, its current runtime values are
            // kept and not reset to defaults.
            G.EnsureInitialized(database);

            if (_loadSavedVariablesOnStart)
            {
                Load();
            }

            if (_autoSaveOnDialogEnded)
            {
                // Removing before adding keeps a single copy of each handler, since C# events
                // accept the same handler twice and removing an absent handler is harmless.
                UnsubscribeRunner();
                SubscribeRunner();
            }

            _started = true;
            ApplyAutoSaveSubscription();
        }

        private void OnEnable()
        {
            if (!_started)
            {
                return;
            }

            ApplyAutoSaveSubscription();
        }

        /// <summary>
        /// While disabled, the component saves nothing; OnEnable re-subscribes according to the
        /// current flag.
        /// </summary>
        private void OnDisable()
        {
            if (!_started)
            {
                return;
            }

            UnsubscribeRunner();
        }

        /// <summary>
        /// Calling this any number of times leaves exactly one subscription per event when
        /// auto-save is on, and none when it is off.
        /// </summary>
        private void ApplyAutoSaveSubscription()
        {
            UnsubscribeRunner();
            if (_autoSaveOnDialogEnded)
            {
                SubscribeRunner();
            }
        }

        private void SubscribeRunner()
        {
            _runner.DialogEnded += HandleDialogEnded;
            _runner.DialogCancelled += HandleDialogEnded;
        }

        private void UnsubscribeRunner()
        {
            if (_runner == null)
            {
                return;
            }

            _runner.DialogEnded -= HandleDialogEnded;
            _runner.DialogCancelled -= HandleDialogEnded;
        }

        /// <summary>
        /// The session info is ignored; both completion and cancellation save to the default path
        /// with logging.
        /// </summary>
        private void HandleDialogEnded(DialogSessionInfo info)
        {
            Save();
        }

        private void ConfigureImpl(bool loadSavedVariablesOnStart, bool autoSaveOnDialogEnded)
        {
            _loadSavedVariablesOnStart = loadSavedVariablesOnStart;
            _autoSaveOnDialogEnded = autoSaveOnDialogEnded;
            if (!_started)
            {
                return;
            }

            ApplyAutoSaveSubscription();
        }

        /// <summary>
        /// Unlike Start, this always resets G to the database defaults, even when G is already
        /// synced to that database, and so discards runtime changes.
        /// </summary>
        private void InitializeVariablesImpl()
        {
            var database = _runner.DialogDatabase;
            if (database == null)
            {
                throw new InvalidOperationException("DialogSave: DialogRunner has no DialogDatabase assigned.");
            }

            G.InitializeFromDefinitions(database);
        }
    }
}
