using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLVERIO.EasyNodeDialogSystem
{
    // Global active dialog language is stored in PlayerPrefs.
    // Key: Language, value - language code like "en" or "ru".
    public class DialogPreferences : MonoBehaviour
    {
        public const string LANGUAGE_PLAYER_PREFS_KEY = "Language";
        public const string DEFAULT_LANGUAGE_CODE = "en";

        [Tooltip("If there is no translation for Current Language, this code is used.")]
        [SerializeField] private string _fallbackLanguageCode = DEFAULT_LANGUAGE_CODE;

        [Tooltip("Language list from DialogDatabase is pulled on RegisterDialogDatabase when empty here.")]
        [SerializeField] private List<string> _availableLanguages = new List<string>();

        [SerializeField] private string _currentLanguage = DEFAULT_LANGUAGE_CODE;

        private readonly List<DialogDatabase> _registeredDatabases = new List<DialogDatabase>();

        public static DialogPreferences Instance { get; private set; }

        public static event Action<string> LanguageChanged;

        public string CurrentLanguage => _currentLanguage;
        public string FallbackLanguageCode => _fallbackLanguageCode;
        public IReadOnlyList<string> AvailableLanguages => _availableLanguages;

        // Whether "Language" key exists in PlayerPrefs.
        public bool HasSavedLanguage()
        {
            return PlayerPrefs.HasKey(LANGUAGE_PLAYER_PREFS_KEY);
        }

        // Used by databases when language is empty, during first load, or when a saved language is no longer supported.
        public static string GetFallbackLanguageCode()
        {
            if (Instance != null && !string.IsNullOrEmpty(Instance._fallbackLanguageCode))
            {
                return Instance.FallbackLanguageCode;
            }

            return DEFAULT_LANGUAGE_CODE;
        }

        private void Awake()
        {
            // A second DialogPreferences destroys its whole GameObject, not only this component,
            // and the first one keeps the static Instance.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            // Instance is set before loading, so GetFallbackLanguageCode already reads this
            // component's fallback. The startup load is not logged.
            LoadLanguage(logResult: false);
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        // Call from DialogDatabase.OnEnable. Immediately applies the current language to the database.
        public void RegisterDialogDatabase(DialogDatabase dialogDatabase)
        {
            if (dialogDatabase == null)
            {
                throw new ArgumentNullException(nameof(dialogDatabase));
            }

            // A repeated registration returns early and does not re-apply the language.
            if (_registeredDatabases.Contains(dialogDatabase))
            {
                return;
            }

            _registeredDatabases.Add(dialogDatabase);

            // Only the first registering database that has languages fills the list. It is copied,
            // later databases never replace it, and the current language is resolved against it.
            if (_availableLanguages.Count == 0 && dialogDatabase.AvailableLanguages != null && dialogDatabase.AvailableLanguages.Count > 0)
            {
                _availableLanguages = new List<string>(dialogDatabase.AvailableLanguages);
                SetLanguage(_currentLanguage);
            }

            ApplyLanguageToDatabase(dialogDatabase);
        }

        // Call from DialogDatabase.OnDisable.
        public void UnregisterDialogDatabase(DialogDatabase dialogDatabase)
        {
            if (dialogDatabase == null)
            {
                throw new ArgumentNullException(nameof(dialogDatabase));
            }

            _registeredDatabases.Remove(dialogDatabase);
        }

        // Changes language and notifies all registered databases. Returns false for an empty code.
        public bool SetLanguage(string languageCode)
        {
            if (string.IsNullOrEmpty(languageCode))
            {
                return false;
            }

            string resolvedLanguageCode = ResolveLanguageCode(languageCode);

            // The same language still re-applies to every database but does not raise
            // LanguageChanged, so listeners only see real changes.
            if (_currentLanguage == resolvedLanguageCode)
            {
                ApplyLanguageToAllDatabases();
                return true;
            }

            _currentLanguage = resolvedLanguageCode;

            ApplyLanguageToAllDatabases();
            LanguageChanged?.Invoke(_currentLanguage);
            return true;
        }

        // Writes CurrentLanguage to the Language key.
        public void SaveLanguage(bool logResult = true)
        {
            PlayerPrefs.SetString(LANGUAGE_PLAYER_PREFS_KEY, _currentLanguage);
            PlayerPrefs.Save();

            if (logResult)
            {
                Debug.Log($"DialogPreferences: language saved to PlayerPrefs ('{LANGUAGE_PLAYER_PREFS_KEY}' = '{_currentLanguage}').");
            }
        }

        // Reads the Language key and updates all registered databases. No save if key is missing.
        public void LoadLanguage(bool logResult = true)
        {
            // A missing key yields the fallback code, which is then resolved like any other code.
            // Nothing is written back.
            string languageCode = PlayerPrefs.GetString(LANGUAGE_PLAYER_PREFS_KEY, GetFallbackLanguageCode());
            SetLanguage(languageCode);

            if (logResult)
            {
                Debug.Log($"DialogPreferences: language loaded from PlayerPrefs ('{LANGUAGE_PLAYER_PREFS_KEY}' → '{_currentLanguage}').");
            }
        }

        // If languageCode is not in the database language list, uses fallback, then the first registered language.
        private string ResolveLanguageCode(string languageCode)
        {
            // With no known languages, any non-empty code is accepted as given.
            if (_availableLanguages == null || _availableLanguages.Count == 0)
            {
                return languageCode;
            }

            if (_availableLanguages.Contains(languageCode))
            {
                return languageCode;
            }

            string fallbackLanguageCode = GetFallbackLanguageCode();
            if (_availableLanguages.Contains(fallbackLanguageCode))
            {
                return fallbackLanguageCode;
            }

            // Example: with available ["ru", "de"] and fallback "en", a request for "fr" resolves
            // to "ru".
            return _availableLanguages[0];
        }

        // Each database independently switches to the current language.
        private void ApplyLanguageToAllDatabases()
        {
            for (int i = 0; i < _registeredDatabases.Count; i++)
            {
                ApplyLanguageToDatabase(_registeredDatabases[i]);
            }
        }

        // One database independently switches to the current language.
        private void ApplyLanguageToDatabase(DialogDatabase dialogDatabase)
        {
            dialogDatabase.CurrentLanguage = _currentLanguage;
        }
    }
}
