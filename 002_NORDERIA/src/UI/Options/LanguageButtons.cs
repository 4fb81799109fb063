using SOLVERIO.EasyNodeDialogSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace NORDERIA.UI.Options
{
    /// <summary>
    /// Botones de selección de idioma. Usa UnityEngine.Localization
    /// y guarda la selección en DialogPreferences.
    ///
    /// - Idiomas: "es" (español) y "en" (inglés)
    /// - Las etiquetas se actualizan según el idioma actual
    /// - Deshabilita el botón del idioma ya activo
    /// </summary>
    public sealed class LanguageButtons : MonoBehaviour
    {
        [Header("Botones")]
        [SerializeField] private Button spanishButton;
        [SerializeField] private Button englishButton;

        [Header("Etiquetas (TMP)")]
        [SerializeField] private TMP_Text spanishLabel;
        [SerializeField] private TMP_Text englishLabel;

        /// <summary>
        /// Labels update only here and after SetLanguage. A locale change made elsewhere is not
        /// reflected until then.
        /// </summary>
        private void Start()
        {
            Refresh();
        }

        public void SetSpanish()
        {
            SetLanguage("es");
        }

        public void SetEnglish()
        {
            SetLanguage("en");
        }

        private void SetLanguage(string code)
        {
            // 1. Cambiar el locale de UnityEngine.Localization.
            var locales = LocalizationSettings.AvailableLocales;
            if (locales != null)
            {
                // Matches the exact code or a regional variant: "es" finds "es" or "es-ES" but not
                // "est". With no match the locale stays unchanged.
                var locale = locales.Locales.Find(l => l.Identifier.Code == code || l.Identifier.Code.StartsWith(code + "-"));
                if (locale != null)
                    LocalizationSettings.SelectedLocale = locale;
            }

            // 2. Guardar preferencia del diálogo (o en PlayerPrefs si no hay DialogPreferences).
            if (DialogPreferences.Instance != null)
            {
                DialogPreferences.Instance.SetLanguage(code);
                DialogPreferences.Instance.SaveLanguage(false);
            }
            else
            {
                PlayerPrefs.SetString("Language", code);
                PlayerPrefs.Save();
            }

            Refresh();
        }

        private void Refresh()
        {
            var currentLocale = LocalizationSettings.SelectedLocale;
            // A null locale counts as Spanish. Any code starting with "es" counts as Spanish;
            // every other code gets English labels.
            bool isSpanish = (currentLocale != null ? currentLocale.Identifier.Code : "es").StartsWith("es");

            if (spanishLabel != null)
                spanishLabel.text = isSpanish ? "Español" : "Spanish";

            if (englishLabel != null)
                englishLabel.text = isSpanish ? "Inglés" : "English";

            // The button for the current language is disabled, so with a non-Spanish locale only
            // the Spanish button stays clickable.
            if (spanishButton != null)
                spanishButton.interactable = !isSpanish;

            if (englishButton != null)
                englishButton.interactable = isSpanish;
        }
    }
}
