using TMPro;
using UnityEngine;
using UnityEngine.UI;
using NORDERIA.Bootstrap;
using NORDERIA.Menu;
using NORDERIA.Messages;
using NORDERIA.Save;

namespace NORDERIA.Friends.UI
{
    /// <summary>
    /// Popup de gestión de amigos. Cada columna es una instancia de
    /// FriendColumnController (hijo del prefab Popup_Friends); este controlador
    /// las orquesta.
    ///
    /// Decisiones:
    ///   - No usa localización: strings fijos del GlobalMessages vía MessagesData
    ///     (campos friendServiceUnavailable, friendsNoneFeedback,
    ///     friendsPresentFeedback).
    ///   - Borrado: popup de confirmación anidado (ConfirmationPopupController),
    ///     nunca se borra sin él.
    ///   - Se refresca al abrirse y al recibir OnFriendsChanged.
    /// </summary>
    public sealed class FriendsPopupController : MonoBehaviour
    {
        [Header("Raíz y UI")]
        [SerializeField] private GameObject panelRoot;
        [SerializeField] private TMP_Text feedbackMessage;
        [SerializeField] private Button buttonAplicar;

        [Header("Columnas (4, en orden)")]
        [SerializeField] private FriendColumnController[] columns = new FriendColumnController[4];

        [Header("Popup de borrado")]
        [SerializeField] private ConfirmationPopupController deleteConfirmationPopup;

        [Header("Mensajes")]
        [SerializeField] private MessagesData messages;

        /// <summary>
        /// Id captured when Del is pressed and consumed by OnConfirmDelete. Only one delete can be
        /// pending: a second Del before confirming overwrites it, and Hide clears it.
        /// </summary>
        private string _pendingDeleteFriendId;

        public bool IsOpen => panelRoot != null && panelRoot.activeSelf;

        /// <summary>
        /// Column events are wired once, from Awake to OnDestroy. Only the service subscription
        /// follows OnEnable/OnDisable.
        /// </summary>
        private void Awake()
        {
            if (buttonAplicar != null)
            {
                buttonAplicar.onClick.AddListener(OnClickAplicar);
            }

            // Suscripción a las columnas instanciadas (hijas del prefab).
            foreach (var column in columns)
            {
                if (column == null)
                {
                    continue;
                }

                column.OnSubmitName += OnColumnSubmitName;
                column.OnEditRequested += OnColumnEditRequested;
                column.OnDeleteRequested += OnColumnDeleteRequested;
            }
        }

        /// <summary>
        /// If AppRoot or Friends is missing at enable time, no subscription is made. The popup then
        /// only refreshes when Show is called.
        /// </summary>
        private void OnEnable()
        {
            if (AppRoot.Exists && AppRoot.Instance.Friends != null)
            {
                AppRoot.Instance.Friends.OnFriendsChanged += OnFriendsChanged;
            }
        }

        private void OnDisable()
        {
            if (AppRoot.Exists && AppRoot.Instance.Friends != null)
            {
                AppRoot.Instance.Friends.OnFriendsChanged -= OnFriendsChanged;
            }
        }

        private void OnDestroy()
        {
            if (buttonAplicar != null)
            {
                buttonAplicar.onClick.RemoveListener(OnClickAplicar);
            }

            foreach (var column in columns)
            {
                if (column == null)
                {
                    continue;
                }

                column.OnSubmitName -= OnColumnSubmitName;
                column.OnEditRequested -= OnColumnEditRequested;
                column.OnDeleteRequested -= OnColumnDeleteRequested;
            }
        }

        // ---------- API ----------

        public void Show()
        {
            if (panelRoot != null)
            {
                panelRoot.SetActive(true);
            }

            // Refresh runs even without panelRoot, so feedback and columns are still updated.
            Refresh();
        }

        public void Hide()
        {
            // Cerrar el panel cancela también el popup de confirmación si
            // estaba abierto (no hay confirmación pendiente válida).
            if (deleteConfirmationPopup != null)
            {
                deleteConfirmationPopup.Hide();
            }

            // With the id cleared, a confirmation that arrives after closing does nothing.
            _pendingDeleteFriendId = null;

            if (panelRoot != null)
            {
                panelRoot.SetActive(false);
            }
        }

        // ---------- refresco ----------

        private void OnFriendsChanged()
        {
            Refresh();
        }

        /// <summary>
        /// Rebuilds every column from the service list. A null service shows the unavailable
        /// message and leaves the columns as they were.
        /// </summary>
        private void Refresh()
        {
            var friendsService = GetFriendsService();
            if (friendsService == null)
            {
                SetFeedbackServiceDown();
                return;
            }

            var friends = friendsService.Friends;

            // Alineación por índice: columna i <-> friends[i]. Los huecos van
            // al final (la lista ya viene compactada, sin huecos).
            for (int i = 0; i < columns.Length; i++)
            {
                var column = columns[i];
                if (column == null)
                {
                    continue;
                }

                // Column i shows friends[i], and the rest are emptied. For example, 2 friends fill
                // columns 0 and 1 and empty 2 and 3. Friends beyond columns.Length are not shown.
                if (i < friends.Count)
                {
                    column.SetFriend(friends[i]);
                }
                else
                {
                    column.SetEmpty();
                }
            }

            // This overwrites any earlier error text, so an error only lasts until the next
            // refresh.
            UpdateStatusFeedback(friends.Count);
        }

        private void UpdateStatusFeedback(int friendCount)
        {
            if (feedbackMessage == null || messages == null)
            {
                return;
            }

            if (friendCount == 0)
            {
                feedbackMessage.text = messages.friendsNoneFeedback;
                feedbackMessage.color = Color.red;
                return;
            }

            // Con amigos presentes, el feedback es neutro (solo aviso) —
            // los errores se muestran puntualmente al fallar una operación.
            feedbackMessage.text = messages.friendsPresentFeedback;
            feedbackMessage.color = Color.black;
        }

        private void SetFeedbackServiceDown()
        {
            if (feedbackMessage == null || messages == null)
            {
                return;
            }

            feedbackMessage.text = messages.friendServiceUnavailable;
            feedbackMessage.color = Color.red;
        }

        /// <summary>
        /// Unlike the status messages, this does not need MessagesData because the text comes from
        /// the caller.
        /// </summary>
        private void SetError(string message)
        {
            if (feedbackMessage == null)
            {
                return;
            }

            feedbackMessage.text = message;
            feedbackMessage.color = Color.red;
        }

        // ---------- handlers de columnas ----------

        private void OnColumnSubmitName(string rawName, FriendColumnController column)
        {
            var friendsService = GetFriendsService();
            if (friendsService == null)
            {
                SetFeedbackServiceDown();
                return;
            }

            // Column state decides between create and rename. Submits from any other state are
            // ignored.
            if (column.CurrentState == FriendColumnController.ColumnState.Add)
            {
                if (!friendsService.TryCreateFriend(rawName, out var createError))
                {
                    SetError(createError);
                }
                // El refresco lo hará OnFriendsChanged si se creó.
            }
            else if (column.CurrentState == FriendColumnController.ColumnState.Edit)
            {
                // Edit without a current friend does nothing and shows no error.
                if (column.CurrentFriend != null
                    && !friendsService.TryRenameFriend(column.CurrentFriend.friendId, rawName, out var renameError))
                {
                    SetError(renameError);
                }
            }
        }

        private void OnColumnEditRequested(FriendColumnController column)
        {
            // Botón Edit de una columna ocupada -> pasar a Edit precargando
            // el nombre actual.
            if (column.CurrentFriend == null)
            {
                return;
            }

            column.SetEditing(column.CurrentFriend);
        }

        private void OnColumnDeleteRequested(FriendColumnController column)
        {
            // Botón Del de una columna ocupada -> popup de confirmación
            // anidado; NUNCA se borra sin confirmar.
            if (column.CurrentFriend == null)
            {
                return;
            }

            if (deleteConfirmationPopup == null)
            {
                return;
            }

            // The id is stored before Show so the callback can find it.
            _pendingDeleteFriendId = column.CurrentFriend.friendId;
            deleteConfirmationPopup.Show(OnConfirmDelete);
        }

        private void OnConfirmDelete()
        {
            if (string.IsNullOrEmpty(_pendingDeleteFriendId))
            {
                return;
            }

            var friendsService = GetFriendsService();
            // The result is ignored and no error is shown. If the service is gone, nothing is
            // deleted, but the pending id is still cleared.
            friendsService?.TryDeleteFriend(_pendingDeleteFriendId);
            _pendingDeleteFriendId = null;
            // El refresco lo hará OnFriendsChanged.
        }

        // ---------- botón global ----------

        private void OnClickAplicar()
        {
            // Closing goes through MenuFlow. Without AppRoot the button does nothing.
            if (AppRoot.Exists)
            {
                AppRoot.Instance.MenuFlow.CloseFriendsPopup();
            }
        }

        // ---------- helpers ----------

        private FriendsService GetFriendsService()
        {
            if (!AppRoot.Exists)
            {
                return null;
            }

            return AppRoot.Instance.Friends;
        }
    }
}
