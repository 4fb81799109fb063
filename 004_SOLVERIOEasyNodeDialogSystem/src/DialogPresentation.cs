using System.Collections.Generic;
using UnityEngine;

namespace SOLVERIO.EasyNodeDialogSystem
{
    // Dialog session identifier: DialogName from DialogDatabase, NodeId is Node.ID (empty after start and at session end).
    public sealed class DialogSessionInfo
    {
        public string DialogName;
        public string NodeId;
    }

    // Data for displaying one dialog line (LogicController + Presenter). Empty Text means the line block is hidden.
    public sealed class DialogLinePresentation
    {
        public string DialogName;
        public string NodeId;
        public string SpeakerKey;
        public string SpeakerDisplayName;
        public string Text;
        public AudioClip VoiceClip;
        public bool IsInstant;
        public IReadOnlyList<CharacterActionData> CharacterActions;

        /// <summary>
        /// Defaults to white when no color is assigned.
        /// </summary>
        private Color _speakerColor = Color.white;

        // Ready-to-use UI color. Inspector stores Color32 in LineData; here it is already Color.
        public Color SpeakerColor
        {
            get => _speakerColor;
            set => _speakerColor = value;
        }
    }

    // One UI choice button. Index is the original index in DialogChoice.Choices.
    public sealed class DialogChoicePresentation
    {
        /// <summary>
        /// Use Index, not button position, to refer back to the choice.
        /// </summary>
        public int Index;
        public string Text;
    }
}
