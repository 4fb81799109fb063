using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using NORDERIA.Save;

namespace NORDERIA.Friends.UI
{
    /// <summary>
    /// Una columna del popup de amigos. No habla con FriendsService: solo muestra
    /// su estado y avisa a FriendsPopupController mediante eventos.
    ///
    ///   - Add: columna vacía, campo de nombre para crear un amigo.
    ///   - Occupied: muestra el nombre del amigo y los botones Edit y Del.
    ///   - Edit: campo de nombre precargado para renombrar al amigo.
    /// </summary>
    public sealed class FriendColumnController : MonoBehaviour
    {
        public enum ColumnState
        {
            Add,
            Occupied,
            Edit
        }

        [Header("UI")]
        [SerializeField] private TMP_InputField nameInput;
        [SerializeField] private TMP_Text nameLabel;
        [SerializeField] private Button buttonEdit;
        [SerializeField] private Button buttonDelete;

        public event Action<string, FriendColumnController> OnSubmitName;
        public event Action<FriendColumnController> OnEditRequested;
        public event Action<FriendColumnController> OnDeleteRequested;

        public ColumnState CurrentState { get; private set; } = ColumnState.Add;

        /// <summary>
        /// Null in Add; the shown friend in Occupied and Edit.
        /// </summary>
        public FriendProfileData CurrentFriend { get; private set; }

        private void Awake()
        {
            if (nameInput != null)
            {
                nameInput.onEndEdit.AddListener(OnNameEndEdit);
            }

            if (buttonEdit != null)
            {
                buttonEdit.onClick.AddListener(OnClickEdit);
            }

            if (buttonDelete != null)
            {
                buttonDelete.onClick.AddListener(OnClickDelete);
            }
        }

        private void OnDestroy()
        {
            if (nameInput != null)
            {
                nameInput.onEndEdit.RemoveListener(OnNameEndEdit);
            }

            if (buttonEdit != null)
            {
                buttonEdit.onClick.RemoveListener(OnClickEdit);
            }

            if (buttonDelete != null)
            {
                buttonDelete.onClick.RemoveListener(OnClickDelete);
            }
        }

        // ---------- API ----------

        public void SetFriend(FriendProfileData friend)
        {
            CurrentFriend = friend;

            if (nameLabel != null)
            {
                nameLabel.text = friend.displayName;
            }

            ApplyState(ColumnState.Occupied);
        }

        public void SetEmpty()
        {
            CurrentFriend = null;

            if (nameInput != null)
            {
                nameInput.text = string.Empty;
            }

            ApplyState(ColumnState.Add);
        }

        /// <summary>
        /// Preloads the friend's current name in the field.
        /// </summary>
        public void SetEditing(FriendProfileData friend)
        {
            CurrentFriend = friend;

            if (nameInput != null)
            {
                nameInput.text = friend.displayName;
            }

            ApplyState(ColumnState.Edit);
        }

        // ---------- estado ----------

        /// <summary>
        /// The name field shows in Add and Edit; the label and the Edit/Del buttons only in
        /// Occupied.
        /// </summary>
        private void ApplyState(ColumnState state)
        {
            CurrentState = state;

            bool occupied = state == ColumnState.Occupied;

            if (nameInput != null)
            {
                nameInput.gameObject.SetActive(!occupied);
            }

            if (nameLabel != null)
            {
                nameLabel.gameObject.SetActive(occupied);
            }

            if (buttonEdit != null)
            {
                buttonEdit.gameObject.SetActive(occupied);
            }

            if (buttonDelete != null)
            {
                buttonDelete.gameObject.SetActive(occupied);
            }
        }

        // ---------- handlers ----------

        /// <summary>
        /// The raw text goes to the popup as typed; FriendsService validates it.
        /// </summary>
        private void OnNameEndEdit(string text)
        {
            OnSubmitName?.Invoke(text, this);
        }

        private void OnClickEdit()
        {
            OnEditRequested?.Invoke(this);
        }

        private void OnClickDelete()
        {
            OnDeleteRequested?.Invoke(this);
        }
    }
}
