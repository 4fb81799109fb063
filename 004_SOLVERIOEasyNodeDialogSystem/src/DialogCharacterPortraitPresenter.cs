/*
 * Shows and hides character portraits as the dialog runner reports lines, and removes them all
 * when a session ends or is cancelled. Each line's Show actions look up a sprite in the runner's
 * DialogDatabase and either reuse the portrait slot already shown for that character name or
 * instantiate a new one from the prefab under the container; Hide actions destroy that character's
 * slot. Start checks the Inspector references and then subscribes; OnEnable and OnDisable
 * resubscribe and unsubscribe only after Start has run, because the runner is fetched there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SOLVERIO.EasyNodeDialogSystem
{
    /// <summary>
    /// Subscribes to <see cref="DialogRunner"/> and shows or hides character portrait UI (Show / Hide in <see cref="DialogLinePresentation.CharacterActions"/>).
    /// Clears all portraits when a dialog session ends.
    /// </summary>
    public sealed class DialogCharacterPortraitPresenter : MonoBehaviour
    {
        /// <summary>
        /// Zoom scales only x and y; z stays 1, so a zoom of 1.5 gives a local scale of (1.5, 1.5,
        /// 1).
        /// </summary>
        private const float CHARACTER_LOCAL_SCALE_Z = 1f;

        [Tooltip("Parent for instantiated character portraits. Required when this component is used.")]
        [SerializeField]
        private RectTransform _charactersContainer;

        [Tooltip("Portrait slot prefab with DialogCharacterPortraitSlotUI. Required when this component is used.")]
        [SerializeField]
        private DialogCharacterPortraitSlotUI _characterPortraitSlotPrefab;

        /// <summary>
        /// Keyed by character name, so at most one portrait exists per character, and a second Show
        /// for the same name moves and re-skins the existing slot.
        /// </summary>
        private readonly Dictionary<string, DialogCharacterPortraitSlotUI> _characterSlots =
            new Dictionary<string, DialogCharacterPortraitSlotUI>();

        /// <summary>
        /// OnEnable runs before Start when the component is first enabled, when _runner is still
        /// null; this flag delays subscription until Start has fetched it.
        /// </summary>
        private bool _started;
        private DialogRunner _runner;

        /// <summary>Removes all shown character portraits.</summary>
        public void ClearAll()
        {
            ClearAllImpl();
        }

        private void Start()
        {
            _runner = DialogRunner.Instance;
            if (_runner == null)
            {
                throw new InvalidOperationException(
                    "DialogCharacterPortraitPresenter: DialogRunner.Instance is missing - place DialogRunner in the scene.");
            }

            if (_charactersContainer == null)
            {
                throw new InvalidOperationException(
                    "DialogCharacterPortraitPresenter: Characters Container is not assigned in the Inspector.");
            }

            if (_characterPortraitSlotPrefab == null)
            {
                throw new InvalidOperationException(
                    "DialogCharacterPortraitPresenter: Character Portrait Slot Prefab is not assigned in the Inspector.");
            }

            // The prefab's Image and RectTransform are checked once here because TryShowCharacter
            // uses them on every instance without further checks.
            if (_characterPortraitSlotPrefab.Image == null)
            {
                throw new InvalidOperationException(
                    "DialogCharacterPortraitPresenter: portrait slot prefab has no Image assigned.");
            }

            if (_characterPortraitSlotPrefab.RectTransform == null)
            {
                throw new InvalidOperationException(
                    "DialogCharacterPortraitPresenter: portrait slot prefab has no RectTransform assigned.");
            }

            // Removing a handler that was never added does nothing in C#, so unsubscribing first
            // keeps each handler from being added twice.
            UnsubscribeRunner();
            SubscribeRunner();
            _started = true;
        }

        private void OnEnable()
        {
            if (!_started)
            {
                return;
            }

            UnsubscribeRunner();
            SubscribeRunner();
        }

        private void OnDisable()
        {
            if (!_started)
            {
                return;
            }

            UnsubscribeRunner();
        }

        private void SubscribeRunner()
        {
            _runner.LineReady += HandleLineReady;
            _runner.DialogEnded += HandleSessionClosed;
            _runner.DialogCancelled += HandleSessionClosed;
        }

        private void UnsubscribeRunner()
        {
            _runner.LineReady -= HandleLineReady;
            _runner.DialogEnded -= HandleSessionClosed;
            _runner.DialogCancelled -= HandleSessionClosed;
        }

        /// <summary>
        /// Applies character actions from the current line. Multiple Show or Hide actions per line are supported.
        /// Missing assets log a warning and skip that action only.
        /// </summary>
        private void HandleLineReady(DialogLinePresentation line)
        {
            // A null action list means the line changes no portraits.
            IReadOnlyList<CharacterActionData> actions = line.CharacterActions;
            if (actions == null)
            {
                return;
            }

            for (int i = 0; i < actions.Count; i++)
            {
                CharacterActionData action = actions[i];
                if (action == null)
                {
                    Debug.LogWarning("DialogCharacterPortraitPresenter: CharacterActions contains a null entry - skipped.", this);
                    continue;
                }

                // Actions run in list order, so a Show then a Hide for the same character in one
                // line leaves it hidden.
                if (action.Action == CharacterAction.Show)
                {
                    if (DialogReferenceUtility.IsMissing(action.ReferenceState))
                    {
                        Debug.LogWarning(
                            "DialogCharacterPortraitPresenter: Show skipped - removed sprite (" + action.MissingReferenceLabel + ").",
                            this);
                        continue;
                    }

                    // A failed Show has already logged its own warning and leaves any portrait
                    // already shown for that character unchanged.
                    if (!TryShowCharacter(action.CharacterName, action.EmotionName, action.PosX, action.PosY, action.Zoom))
                    {
                        continue;
                    }
                }
                else if (action.Action == CharacterAction.Hide)
                {
                    if (DialogReferenceUtility.IsMissing(action.ReferenceState))
                    {
                        Debug.LogWarning(
                            "DialogCharacterPortraitPresenter: Hide skipped - removed character (" + action.MissingReferenceLabel + ").",
                            this);
                        continue;
                    }

                    // Hiding a character that is not shown does nothing.
                    HideCharacter(action.CharacterName);
                }
            }
        }

        /// <summary>
        /// Ended and cancelled sessions are handled alike: every portrait is removed.
        /// </summary>
        private void HandleSessionClosed(DialogSessionInfo info)
        {
            ClearAllImpl();
        }

        private bool TryShowCharacter(string characterName, string emotionName, float xPos, float yPos, float zoom)
        {
            // Both names are needed because the sprite is looked up by the character and emotion
            // pair.
            if (string.IsNullOrEmpty(characterName) || string.IsNullOrEmpty(emotionName))
            {
                Debug.LogWarning(
                    "DialogCharacterPortraitPresenter: Show skipped - characterName or emotionName is empty.",
                    this);
                return false;
            }

            // The database is read from the runner on each Show rather than cached, so it must be
            // set on the runner by the time lines arrive.
            DialogDatabase database = _runner.DialogDatabase;
            if (database == null)
            {
                Debug.LogWarning(
                    "DialogCharacterPortraitPresenter: Show skipped - DialogRunner has no DialogDatabase.",
                    this);
                return false;
            }

            // A null sprite covers an unknown character or emotion; the action is skipped and
            // nothing else changes.
            Sprite sprite = database.GetSprite(characterName, emotionName);
            if (sprite == null)
            {
                Debug.LogWarning(
                    "DialogCharacterPortraitPresenter: Show skipped - sprite not found for '" + characterName + "' / '" + emotionName + "'.",
                    this);
                return false;
            }

            // An existing slot gets the new sprite, position and zoom; its image type and aspect
            // setting were set when it was created.
            if (_characterSlots.TryGetValue(characterName, out DialogCharacterPortraitSlotUI existingSlot))
            {
                existingSlot.Image.sprite = sprite;
                RectTransform existingRect = existingSlot.RectTransform;
                existingRect.anchoredPosition = new Vector2(xPos, yPos);
                existingRect.localScale = new Vector3(zoom, zoom, CHARACTER_LOCAL_SCALE_Z);
            }
            else
            {
                DialogCharacterPortraitSlotUI newSlot =
                    Instantiate(_characterPortraitSlotPrefab, _charactersContainer);

                Image portraitImage = newSlot.Image;
                portraitImage.sprite = sprite;
                // A simple image with preserved aspect keeps portraits of different proportions
                // from stretching to the slot rect.
                portraitImage.type = Image.Type.Simple;
                portraitImage.preserveAspect = true;

                RectTransform rect = newSlot.RectTransform;
                rect.anchoredPosition = new Vector2(xPos, yPos);
                rect.localScale = new Vector3(zoom, zoom, CHARACTER_LOCAL_SCALE_Z);
                // Registered only after the slot is fully set up.
                _characterSlots[characterName] = newSlot;
            }

            return true;
        }

        private void HideCharacter(string characterName)
        {
            // Unknown names are ignored, so repeated Hides for the same character are harmless.
            if (!_characterSlots.TryGetValue(characterName, out DialogCharacterPortraitSlotUI existing))
            {
                return;
            }

            // Destroy takes effect at the end of the frame, but the entry is removed now, so a
            // later Show in the same line creates a fresh slot.
            Destroy(existing.gameObject);
            _characterSlots.Remove(characterName);
        }

        private void ClearAllImpl()
        {
            // The dictionary is not modified inside the loop; it is cleared only afterwards, so
            // iterating its values while destroying is allowed.
            foreach (DialogCharacterPortraitSlotUI slot in _characterSlots.Values)
            {
                Destroy(slot.gameObject);
            }

            _characterSlots.Clear();
        }
    }
}
