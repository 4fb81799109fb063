/*
 * Builds the inventory auto-close options panel and the language buttons by hand over a booted
 * app, then checks what they show and what they write to disk. The auto-close panel reads the
 * active friend profile's settings and saves edits to defaultSettings.json under the data path,
 * which BuildPanel can seed before boot. The language buttons switch the localization locale and
 * store it under the Language key of the player prefs file. They also relabel themselves and, when
 * a dialog preferences object exists, set the dialog database's language.
 */
using System.Collections.Generic;
using System.IO;
using NORDERIA.Save;
using NORDERIA.UI.Options;
using SOLVERIO.EasyNodeDialogSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Xunit;

namespace Norderia.Tests
{
    /// <summary>
    /// Job 14: the options panel's inventory auto-close settings and language buttons.
    /// </summary>
    public sealed class OptionsTests : Scene
    {
        private Toggle _toggle;
        private TMP_InputField _seconds;

        private string SettingsFile => Path.Combine(DataPath, "defaultSettings.json");

        /// <summary>
        /// Reads the first profile's settings back from the file, so each assertion sees only what
        /// was saved and not state held in memory.
        /// </summary>
        private FriendSettingsData Saved => JsonUtility.FromJson<DefaultSettings>(File.ReadAllText(SettingsFile)).friends[0].settings;

        /// <summary>
        /// Toggle and Button both handle pointer clicks, so one cast drives either with a left
        /// click.
        /// </summary>
        private static void Click(Selectable s) => ((IPointerClickHandler)s).OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });

        /// <summary>A profile "Chaval" saved by an earlier run, then the boot and the panel.</summary>
        private void BuildPanel(bool withProfile = true)
        {
            if (withProfile)
            {
                var settings = new DefaultSettings { activeFriendId = "f1" };
                settings.friends.Add(new FriendProfileData { friendId = "f1", displayName = "Chaval" });
                // 4 seconds differ from the 3 shown without a profile, so the panel must be
                // reading the saved profile.
                settings.friends[0].settings.autoCloseInventorySeconds = 4f;
                Directory.CreateDirectory(DataPath);
                File.WriteAllText(SettingsFile, JsonUtility.ToJson(settings));
            }
            Boot();
            var go = new GameObject("InventoryAutoClose", typeof(RectTransform));
            // Inactive until both fields are set, so the panel's startup finds the toggle and the
            // input.
            go.SetActive(false);
            _toggle = go.AddComponent<Toggle>();
            _seconds = new GameObject("Seconds", typeof(RectTransform)).AddComponent<TMP_InputField>();
            _seconds.transform.SetParent(go.transform, false);
            InventoryAutoCloseSettings panel = go.AddComponent<InventoryAutoCloseSettings>();
            Set(panel, "autoCloseToggle", _toggle);
            Set(panel, "secondsInput", _seconds);
            go.SetActive(true);
        }

        private void EndEdit(string text)
        {
            _seconds.text = text;
            // Setting text does not fire onEndEdit, so it is invoked by hand, as finishing an edit
            // would.
            _seconds.onEndEdit.Invoke(text);
        }

        [Fact]
        public void AutoCloseSettings_ShowTheActiveProfilesValues_AndPersistEdits()
        {
            BuildPanel();
            Assert.Equal("4", _seconds.text);

            // The toggle starts on, so one click saves auto-close as off.
            Click(_toggle);
            Assert.False(Saved.autoCloseInventory);

            // A comma decimal is read as 2.5, leaves the auto-close flag alone, and is shown back
            // with a dot.
            EndEdit("2,5");
            Assert.Equal(2.5f, Saved.autoCloseInventorySeconds);
            Assert.False(Saved.autoCloseInventory);
            Assert.Equal("2.5", _seconds.text);
        }

        /// <summary>
        /// Negative input is stored as 0, unparsable input keeps the stored 4, and a valid value is
        /// stored as given but shown to two decimals.
        /// </summary>
        [Theory]
        [InlineData("-4", 0f, "0")]
        [InlineData("abc", 4f, "4")]
        [InlineData("1.257", 1.257f, "1.26")]
        public void Seconds_AreClampedAtZero_AndBadInputKeepsTheStoredValue(string input, float stored, string shown)
        {
            BuildPanel();

            EndEdit(input);

            Assert.Equal(stored, Saved.autoCloseInventorySeconds);
            Assert.Equal(shown, _seconds.text);
        }

        [Fact]
        public void WithoutAnActiveProfile_DefaultsAreShown_AndEditsAreNotSaved()
        {
            BuildPanel(withProfile: false);
            Assert.Equal("3", _seconds.text);

            Click(_toggle);
            EndEdit("7");

            // Edits made without an active profile leave no settings file behind.
            Assert.False(File.Exists(SettingsFile));
        }

        private (Button es, Button en, TMP_Text esLabel, TMP_Text enLabel) LanguagePanel()
        {
            var go = new GameObject("Languages", typeof(RectTransform));
            go.SetActive(false);
            // Each language button carries its own label on the same object.
            Button Part(string name)
            {
                var b = new GameObject(name, typeof(RectTransform));
                b.transform.SetParent(go.transform, false);
                b.AddComponent<TMP_Text>();
                return b.AddComponent<Button>();
            }
            Button es = Part("Spanish"), en = Part("English");
            LanguageButtons buttons = go.AddComponent<LanguageButtons>();
            Set(buttons, "spanishButton", es);
            Set(buttons, "englishButton", en);
            Set(buttons, "spanishLabel", es.GetComponent<TMP_Text>());
            Set(buttons, "englishLabel", en.GetComponent<TMP_Text>());
            // The buttons' OnClick lists as the scene wires them.
            es.onClick.AddListener(buttons.SetSpanish);
            en.onClick.AddListener(buttons.SetEnglish);
            go.SetActive(true);
            // One frame lets the buttons set their labels and which of them is interactable.
            Frames(1);
            return (es, en, es.GetComponent<TMP_Text>(), en.GetComponent<TMP_Text>());
        }

        [Fact]
        public void LanguageButtons_SwitchTheLocale_StoreIt_AndRelabel()
        {
            Boot();
            var (es, en, esLabel, enLabel) = LanguagePanel();
            // Starting in Spanish, the labels are in Spanish and the Spanish button is disabled as
            // the current choice.
            Assert.Equal(("Español", "Inglés"), (esLabel.text, enLabel.text));
            Assert.False(es.interactable);

            Click(en);

            Assert.Equal("en", LocalizationSettings.SelectedLocale.Identifier.Code);
            Assert.Contains("\"Language\":\"en\"", File.ReadAllText(Path.Combine(DataPath, "PlayerPrefs.json")));
            // After the switch the labels are in English and only the other button is enabled.
            Assert.Equal(("Spanish", "English"), (esLabel.text, enLabel.text));
            Assert.False(en.interactable);
            Assert.True(es.interactable);

            Click(es);
            Assert.Equal("es", LocalizationSettings.SelectedLocale.Identifier.Code);
            Assert.Contains("\"Language\":\"es\"", File.ReadAllText(Path.Combine(DataPath, "PlayerPrefs.json")));
        }

        [Fact]
        public void LanguageButtons_WithDialogPreferences_SetTheDialogLanguage()
        {
            Boot();
            var prefs = new GameObject("DialogPreferences").AddComponent<DialogPreferences>();
            DialogDatabase db = DialogDb(new DialogEntry[0]);
            db.AvailableLanguages = new List<string> { "es", "en" };
            DialogRunnerFor(db);
            // Built after the preferences and a runner for the database exist, both of which the
            // switches below update.
            var (es, en, _, _) = LanguagePanel();

            Click(en);
            Assert.Equal("en", db.CurrentLanguage);
            // Switching back sets both the preferences and the database to Spanish and stores it
            // in the player prefs.
            Click(es);

            Assert.Equal("es", prefs.CurrentLanguage);
            Assert.Equal("es", db.CurrentLanguage);
            Assert.Contains("\"Language\":\"es\"", File.ReadAllText(Path.Combine(DataPath, "PlayerPrefs.json")));
        }
    }
}
