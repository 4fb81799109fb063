using System;
using System.Collections.Generic;
using UnityEngine;
using NORDERIA.Messages;
using NORDERIA.Save;

namespace NORDERIA.Friends
{
    /// <summary>
    /// Perfiles de amigos (DefaultSettings.friends) y el amigo activo. Cada cambio se guarda con
    /// SaveService y se avisa con OnFriendsChanged. Los textos de error salen de MessagesData.
    /// </summary>
    public sealed class FriendsService : MonoBehaviour
    {
        private const int MaxFriends = 4;
        private const int MaxNameLength = 15;

        // Caracteres no válidos en nombres de archivo de Windows.
        private static readonly char[] ForbiddenChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        private SaveService _save;
        private MessagesData _messages;
        private DefaultSettings _settings = new DefaultSettings();

        public event Action OnFriendsChanged;

        /// <summary>
        /// In creation order and without gaps.
        /// </summary>
        public IReadOnlyList<FriendProfileData> Friends => _settings.friends;

        /// <summary>
        /// Empty when there is no friend.
        /// </summary>
        public string ActiveFriendId => _settings.activeFriendId;

        public int ActiveSaveSlot
        {
            get
            {
                FriendProfileData active = FindFriend(_settings.activeFriendId);
                return active != null ? active.activeSaveSlot : 1;
            }
        }

        /// <summary>
        /// Without SaveService, or when the file cannot be read, it starts with no friends.
        /// </summary>
        public void Initialize(SaveService save, MessagesData messages)
        {
            _save = save;
            _messages = messages;

            if (_save == null || !_save.TryLoadDefaultSettings(out _settings))
            {
                _settings = new DefaultSettings();
            }
        }

        /// <summary>
        /// Null when there is no active friend.
        /// </summary>
        public FriendSettingsData GetActiveFriendSettings()
        {
            FriendProfileData active = FindFriend(_settings.activeFriendId);
            return active != null ? active.settings : null;
        }

        public void PersistSettings()
        {
            if (_save == null)
            {
                return;
            }

            _save.TrySaveDefaultSettings(_settings);
        }

        /// <summary>
        /// The first friend created while none is active becomes the active one.
        /// </summary>
        public bool TryCreateFriend(string rawName, out string error)
        {
            string name = (rawName ?? string.Empty).Trim();

            if (!TryValidateName(name, null, out error))
            {
                return false;
            }

            if (_settings.friends.Count >= MaxFriends)
            {
                error = GetText(m => m.friendMaxReached);
                return false;
            }

            var friend = new FriendProfileData
            {
                friendId = Guid.NewGuid().ToString("N"),
                displayName = name,
                createdAt = DateTime.UtcNow.ToString("o")
            };

            _settings.friends.Add(friend);

            if (string.IsNullOrEmpty(_settings.activeFriendId))
            {
                _settings.activeFriendId = friend.friendId;
            }

            PersistSettings();
            OnFriendsChanged?.Invoke();
            return true;
        }

        /// <summary>
        /// The id stays the same, so the friend's saves are kept.
        /// </summary>
        public bool TryRenameFriend(string friendId, string newName, out string error)
        {
            FriendProfileData friend = FindFriend(friendId);
            if (friend == null)
            {
                error = GetText(m => m.friendNotFound);
                return false;
            }

            string name = (newName ?? string.Empty).Trim();

            if (!TryValidateName(name, friend, out error))
            {
                return false;
            }

            friend.displayName = name;

            PersistSettings();
            OnFriendsChanged?.Invoke();
            return true;
        }

        /// <summary>
        /// Deleting the active friend makes the first remaining one active, or none. The friend's
        /// save files are left on disk.
        /// </summary>
        public bool TryDeleteFriend(string friendId)
        {
            FriendProfileData friend = FindFriend(friendId);
            if (friend == null)
            {
                return false;
            }

            _settings.friends.Remove(friend);

            if (_settings.activeFriendId == friend.friendId)
            {
                _settings.activeFriendId = _settings.friends.Count > 0 ? _settings.friends[0].friendId : "";
            }

            PersistSettings();
            OnFriendsChanged?.Invoke();
            return true;
        }

        /// <summary>
        /// Checks run in MessagesData order: empty, too long, forbidden characters, duplicate. The
        /// duplicate check ignores case and skips the friend being renamed.
        /// </summary>
        private bool TryValidateName(string name, FriendProfileData renamed, out string error)
        {
            error = null;

            if (name.Length == 0)
            {
                error = GetText(m => m.friendEmptyName);
                return false;
            }

            if (name.Length > MaxNameLength)
            {
                error = GetText(m => m.friendTooLongName);
                return false;
            }

            if (name.IndexOfAny(ForbiddenChars) >= 0)
            {
                error = GetText(m => m.friendForbiddenChars);
                return false;
            }

            foreach (FriendProfileData other in _settings.friends)
            {
                if (other != renamed && string.Equals(other.displayName, name, StringComparison.OrdinalIgnoreCase))
                {
                    error = GetText(m => m.friendDuplicateName);
                    return false;
                }
            }

            return true;
        }

        private FriendProfileData FindFriend(string friendId)
        {
            if (string.IsNullOrEmpty(friendId))
            {
                return null;
            }

            return _settings.friends.Find(f => f.friendId == friendId);
        }

        /// <summary>
        /// Without MessagesData the error text is empty.
        /// </summary>
        private string GetText(Func<MessagesData, string> pick)
        {
            return _messages != null ? pick(_messages) : string.Empty;
        }
    }
}
