/*
 * Exercises friend profiles end to end. A hand-built MainMenu popup with four name columns and a
 * nested delete confirmation drives FriendsService through typed names and button clicks. Each
 * step is checked on the UI, on the service and in defaultSettings.json under DataPath. Other
 * tests call the service directly for the four-friend limit, unknown ids, handing over the active
 * friend and reading profiles back after a restart. A UI test must call MainMenu before it touches
 * the fields, because MainMenu creates every object they point at; service-only tests just Boot.
 */
using System.IO;
using System.Linq;
using NORDERIA.Bootstrap;
using NORDERIA.Friends;
using NORDERIA.Friends.UI;
using NORDERIA.Menu;
using NORDERIA.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Norderia.Tests
{
    public class FriendsTests : Scene
    {
        private FriendsPopupController _popup;
        private GameObject _panel, _confirmPanel;
        private TMP_Text _feedback;
        private Button _aplicar, _confirm, _cancel;
        /// <summary>
        /// One slot per popup column. MainMenu fills index i of these five arrays from the same
        /// Column i object, so one index always means one column across inputs, labels and buttons.
        /// </summary>
        private readonly FriendColumnController[] _columns = new FriendColumnController[4];
        private readonly TMP_InputField[] _inputs = new TMP_InputField[4];
        private readonly TMP_Text[] _labels = new TMP_Text[4];
        private readonly Button[] _edit = new Button[4], _delete = new Button[4];

        private FriendsService Friends => AppRoot.Instance.Friends;

        /// <summary>
        /// The file is read again on every use, so each assertion sees it as written at that
        /// moment.
        /// </summary>
        private string SettingsFile => File.ReadAllText(Path.Combine(DataPath, "defaultSettings.json"));

        /// <summary>MainMenu with Popup_Friends (4 columns, nested delete confirmation) and its MenuSceneBinder.</summary>
        private void MainMenu()
        {
            // Boot runs before the scene loads so that AppRoot.Instance, with its Friends service
            // and Messages, exists when the popup is wired below.
            Boot();
            SceneManager.LoadScene("MainMenu");
            var canvas = Ui("Canvas");
            var root = Ui("Popup_Friends", canvas.transform);
            _panel = Ui("Panel", root.transform);
            // The panel starts hidden, and the tests open it with _popup.Show().
            _panel.SetActive(false);
            _feedback = Ui("Feedback", _panel.transform).AddComponent<TMP_Text>();
            _aplicar = Ui("Aplicar", _panel.transform).AddComponent<Button>();
            for (int i = 0; i < 4; i++)
            {
                var col = Ui("Column" + i, _panel.transform);
                _inputs[i] = Ui("Name", col.transform).AddComponent<TMP_InputField>();
                _labels[i] = Ui("Label", col.transform).AddComponent<TMP_Text>();
                _edit[i] = Ui("Edit", col.transform).AddComponent<Button>();
                _delete[i] = Ui("Del", col.transform).AddComponent<Button>();
                // Each column controller gets its own input, label, edit and delete buttons, and
                // the same objects stay in the arrays so tests can type and click per column.
                _columns[i] = Wire<FriendColumnController>(col, ("nameInput", _inputs[i]), ("nameLabel", _labels[i]),
                    ("buttonEdit", _edit[i]), ("buttonDelete", _delete[i]));
            }
            _confirmPanel = Ui("ConfirmPanel", root.transform);
            _confirm = Ui("Yes", _confirmPanel.transform).AddComponent<Button>();
            _cancel = Ui("No", _confirmPanel.transform).AddComponent<Button>();
            // The confirmation starts hidden and sits beside the panel under the popup root, so it
            // is a separate object from the panel that Aplicar hides.
            _confirmPanel.SetActive(false);
            var confirmation = Wire<ConfirmationPopupController>(root, ("panelRoot", _confirmPanel), ("buttonConfirm", _confirm), ("buttonCancel", _cancel));
            // The columns are passed as one array in index order, so column 0 of the popup is
            // _columns[0] here.
            _popup = Wire<FriendsPopupController>(root, ("panelRoot", _panel), ("feedbackMessage", _feedback), ("buttonAplicar", _aplicar),
                ("columns", _columns), ("deleteConfirmationPopup", confirmation), ("messages", AppRoot.Instance.Messages));
            var toast = Wire<ToastView>(Ui("Toast", canvas.transform), ("text", Ui("Text").AddComponent<TMP_Text>()));
            Wire<MenuSceneBinder>(new GameObject("MenuSceneBinder"), ("toast", toast), ("friendsPopup", _popup));
            // One frame lets the wired components start before a test calls Show.
            Frames(1);
        }

        /// <summary>
        /// Setting text only fills the field. Invoking onEndEdit with the same string is the submit
        /// step every test uses, and the name goes through untrimmed.
        /// </summary>
        private void Type(int column, string name)
        {
            _inputs[column].text = name;
            _inputs[column].onEndEdit.Invoke(name);
        }

        [Fact]
        public void PopupCreatesRenamesAndDeletesProfilesAndAplicarClosesIt()
        {
            MainMenu();
            _popup.Show();
            Assert.Equal("Necesito, al menos, un amigo en esta vida...", _feedback.text);

            // The surrounding spaces are trimmed, so both the label and the saved displayName read
            // Paco.
            Type(0, "  Paco ");

            Assert.Equal("Paco", _labels[0].text);
            Assert.True(_labels[0].gameObject.activeSelf);
            Assert.False(_inputs[0].gameObject.activeSelf);
            // Filling column 0 moves the next column into the Add state.
            Assert.Equal(FriendColumnController.ColumnState.Add, _columns[1].CurrentState);
            Assert.Equal("Gracias a los amigos, que se cuentan con 1 mano", _feedback.text);
            // The first friend created becomes the active one. Its id is kept to show that a
            // rename keeps the same profile.
            string id = Friends.ActiveFriendId;
            Assert.Contains("\"displayName\": \"Paco\"", SettingsFile);
            Assert.Contains(id, SettingsFile);

            Click(_edit[0]);
            Assert.Equal("Paco", _inputs[0].text);
            Assert.True(_inputs[0].gameObject.activeSelf);
            Type(0, "Pepe");

            Assert.Equal("Pepe", _labels[0].text);
            Assert.Equal(id, Friends.Friends.Single().friendId);
            Assert.Contains("\"displayName\": \"Pepe\"", SettingsFile);
            // Renaming replaces the stored name, so the old name is gone from the file.
            Assert.DoesNotContain("Paco", SettingsFile);

            Click(_delete[0]);
            Assert.True(_confirmPanel.activeSelf);
            Assert.Single(Friends.Friends);
            // The friend stays until the confirmation is accepted.
            Click(_confirm);

            Assert.False(_confirmPanel.activeSelf);
            Assert.Empty(Friends.Friends);
            // With no friends left, the active id is the empty string and column 0 returns to Add.
            Assert.Equal("", Friends.ActiveFriendId);
            Assert.DoesNotContain("Pepe", SettingsFile);
            Assert.Equal(FriendColumnController.ColumnState.Add, _columns[0].CurrentState);

            Click(_aplicar);
            Assert.False(_popup.IsOpen);
            Assert.False(_panel.activeSelf);
        }

        /// <summary>
        /// The cases are only spaces, 16 characters (one over the 15 accepted by the next test), a
        /// slash, and a case-only duplicate of the Paco created first; each is typed into column 1
        /// while column 0 holds Paco.
        /// </summary>
        [Theory]
        [InlineData("   ", "Todos tenemos un nombre, por ejemplo, El Cartones")]
        [InlineData("Abcdefghijklmnop", "El nombre no puede pasar de 15 caracteres.")]
        [InlineData("Pa/co", "El nombre contiene caracteres no permitidos.")]
        [InlineData("PACO", "Ya existe un amigo con ese nombre.")]
        public void InvalidNameShowsItsMessageAndCreatesNothing(string name, string error)
        {
            MainMenu();
            _popup.Show();
            Type(0, "Paco");

            Type(1, name);

            // The error shows in red, the friend count stays at one and column 1 stays in Add.
            Assert.Equal(error, _feedback.text);
            Assert.Equal(Color.red, _feedback.color);
            Assert.Single(Friends.Friends);
            Assert.Equal(FriendColumnController.ColumnState.Add, _columns[1].CurrentState);
        }

        [Fact]
        public void FifteenCharactersIsTheLongestName()
        {
            MainMenu();
            _popup.Show();
            // Exactly 15 characters is accepted, the boundary next to the 16-character case above.
            Type(0, "Abcdefghijklmno");
            Assert.Equal("Abcdefghijklmno", _labels[0].text);
        }

        [Fact]
        public void RenameKeepsOwnNameInOtherCaseButRefusesAnInvalidOne()
        {
            MainMenu();
            _popup.Show();
            Type(0, "Paco");
            Type(1, "Lola");

            Click(_edit[0]);
            // Renaming a friend to its own name in another case does not count as a duplicate.
            Type(0, "PACO");
            Assert.Equal("PACO", _labels[0].text);

            Click(_edit[1]);
            // Changing Lola to paco clashes with PACO regardless of case, so the name stays Lola
            // and column 1 stays in Edit for another try.
            Type(1, "paco");
            Assert.Equal("Ya existe un amigo con ese nombre.", _feedback.text);
            Assert.Equal("Lola", Friends.Friends[1].displayName);
            Assert.Equal(FriendColumnController.ColumnState.Edit, _columns[1].CurrentState);
        }

        [Fact]
        public void AtMostFourFriendsAndUnknownIdsAreNotFound()
        {
            Boot();
            // Four creations succeed; the fifth fails with the limit message and the list stays at
            // four.
            foreach (string n in new[] { "A", "B", "C", "D" }) Assert.True(Friends.TryCreateFriend(n, out _));

            Assert.False(Friends.TryCreateFriend("E", out string error));
            Assert.Equal("Máximo 4 amigos.", error);
            Assert.Equal(4, Friends.Friends.Count);

            // Rename and delete with an id no friend has both fail by returning false.
            Assert.False(Friends.TryRenameFriend("missing", "X", out error));
            Assert.Equal("Amigo no encontrado.", error);
            Assert.False(Friends.TryDeleteFriend("missing"));
        }

        [Fact]
        public void DeletingTheActiveFriendMakesTheFirstRemainingActive()
        {
            Boot();
            Friends.TryCreateFriend("A", out _);
            Friends.TryCreateFriend("B", out _);
            Friends.TryCreateFriend("C", out _);
            // The first friend created is active and sits at index 0.
            string a = Friends.ActiveFriendId;
            Assert.Equal("A", Friends.Friends[0].displayName);
            Assert.Equal(Friends.Friends[0].friendId, a);

            Friends.TryDeleteFriend(a);

            // After A is deleted, the active id moves to the new index 0, which is B.
            Assert.Equal(Friends.Friends[0].friendId, Friends.ActiveFriendId);
            Assert.Equal("B", Friends.Friends[0].displayName);
        }

        [Fact]
        public void CancelOrClosingThePopupDeletesNothing()
        {
            MainMenu();
            _popup.Show();
            Type(0, "Paco");

            Click(_delete[0]);
            // Cancel closes the confirmation without deleting.
            Click(_cancel);
            Assert.False(_confirmPanel.activeSelf);

            Click(_delete[0]);
            // Aplicar closes the popup while the confirmation is open; the later click on Yes
            // deletes nothing and the confirmation stays closed.
            Click(_aplicar);
            Click(_confirm);

            Assert.Single(Friends.Friends);
            Assert.False(_confirmPanel.activeSelf);
        }

        [Fact]
        public void ProfilesAreReadBackOnTheNextRun()
        {
            Boot();
            Friends.TryCreateFriend("Paco", out _);
            // Changes to the active friend's settings object are written only when PersistSettings
            // is called.
            Friends.GetActiveFriendSettings().autoCloseInventorySeconds = 7f;
            Friends.PersistSettings();
            string id = Friends.ActiveFriendId;

            // The host is reset before the second Boot, so the asserted name, active id and 7 s
            // can only come from the saved file.
            UnityStandIn.Host.Reset();
            Boot();

            Assert.Equal("Paco", Friends.Friends.Single().displayName);
            Assert.Equal(id, Friends.ActiveFriendId);
            Assert.Equal(7f, Friends.GetActiveFriendSettings().autoCloseInventorySeconds);
        }

        [Fact]
        public void UnreadableSettingsFileStartsWithNoFriends()
        {
            Directory.CreateDirectory(DataPath);
            // Text that is not valid JSON is written before Boot, so the service loads from a
            // broken file.
            File.WriteAllText(Path.Combine(DataPath, "defaultSettings.json"), "{ not json");
            Boot();
            Assert.Empty(Friends.Friends);
            // With a broken file it starts with an empty friend list and save slot 1.
            Assert.Equal(1, Friends.ActiveSaveSlot);
        }
    }
}
