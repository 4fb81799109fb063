/*
 * Defines a ScriptableObject asset that holds every dialog, along with languages, character sprite
 * groups, name colors and typed variable definitions. Each dialog entry is a list of nodes whose
 * NodeType decides which payload (start, line, choices, condition, redirect) applies; payloads
 * refer to other nodes and dialogs by string ids and names. The lookup methods search these lists
 * in order and take the first match. GetStartNode finds a dialog's entry node, GetNodeText
 * resolves line text with a fallback to English, and GetSprite walks the character groups.
 * ChoiceConsequence applies assign, add or subtract to int or float values, with overflow and
 * finiteness checks. DialogEntryUtility sorts entries by lock state and by whether their start
 * conditions can be evaluated.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

namespace SOLVERIO.EasyNodeDialogSystem
{
    [CreateAssetMenu(fileName = "Dialog Database", menuName = "Easy Node Dialog System/Dialog Database")]
    public class DialogDatabase : ScriptableObject
    {
        //Current language
        [UnityEngine.Serialization.FormerlySerializedAs("CurrentLanguage")]
        [SerializeField]
        private string _currentLanguage = "en";
        /// <summary>
        /// The first language GetNodeText tries; when a line has no non-empty text in it, "en" is
        /// tried next.
        /// </summary>
        public string CurrentLanguage { get => _currentLanguage; set => _currentLanguage = value; }

        // Categories list
        [UnityEngine.Serialization.FormerlySerializedAs("Categories")]
        [SerializeField]
        private List<string> _categories;
        public List<string> Categories { get => _categories; set => _categories = value; }

        //Dialogs
        [UnityEngine.Serialization.FormerlySerializedAs("Dialogs")]
        [SerializeField]
        private List<DialogEntry> _dialogs;
        public List<DialogEntry> Dialogs { get => _dialogs; set => _dialogs = value; }

        //Available Languages
        [UnityEngine.Serialization.FormerlySerializedAs("AvailableLanguages")]
        [SerializeField]
        private List<string> _availableLanguages = new List<string> { "ru", "en" };
        public List<string> AvailableLanguages { get => _availableLanguages; set => _availableLanguages = value; }

        //Character name colors
        [UnityEngine.Serialization.FormerlySerializedAs("CharacterNameColors")]
        [SerializeField]
        private List<CharacterNameColor> _characterNameColors;
        public List<CharacterNameColor> CharacterNameColors { get => _characterNameColors; set => _characterNameColors = value; }

        [SerializeField]
        private List<VariableDefinition> _variables = new List<VariableDefinition>();
        /// <summary>
        /// A read-only view of the same serialized list, so later changes show through, but this
        /// property offers no add or remove.
        /// </summary>
        public IReadOnlyList<VariableDefinition> Variables => _variables;

        // Dialog Characters (character store)
        [SerializeField]
        private List<CharacterGroup> _characterGroups = new List<CharacterGroup>();
        public List<CharacterGroup> CharacterGroups { get => _characterGroups; set => _characterGroups = value; }

        [SerializeField]
        private bool _voiceClipsEnabled = true;
        public bool VoiceClipsEnabled { get => _voiceClipsEnabled; set => _voiceClipsEnabled = value; }

        [SerializeField]
        private int _nextNodeNumber = 1;
        /// <summary>
        /// Starts at 1 and has only a getter here, so it can change only through the serialized
        /// field.
        /// </summary>
        public int NextNodeNumber => _nextNodeNumber;

        [SerializeField]
        private int _nodeIdentityVersion;
        public int NodeIdentityVersion => _nodeIdentityVersion;

        /// <summary>
        /// Returns the first Start node of the first dialog whose name matches exactly. It returns
        /// null when no dialog matches or the dialog has no Start node, and null nodes are skipped.
        /// Dialogs, and the matched dialog's nodes list, must be non-null, or the Find call throws.
        /// </summary>
        public DialogNode GetStartNode(string dialogName)
        {
            var dialog = Dialogs.Find(d => d.dialogName == dialogName);
            return dialog?.nodes.Find(n => n != null && n.NodeType == NodeType.Start);
        }

        /// <summary>
        /// Only Line nodes yield text; every other node type gives "". For a Line node, an empty or
        /// missing translation falls through: with CurrentLanguage "ru", an empty ru text and en
        /// "Hi", the result is "Hi". If both are empty, the literal "Text not found!" is returned.
        /// The node, its LineData and its DialogsText must be non-null.
        /// </summary>
        public string GetNodeText(DialogNode node)
        {
            if (node.NodeType == NodeType.Line)
            {
                string result = node.LineData.GetTextForLanguage(CurrentLanguage);
                if (!string.IsNullOrEmpty(result))
                    return result;

                result = node.LineData.GetTextForLanguage("en");
                if (!string.IsNullOrEmpty(result))
                    return result;

                return "Text not found!";
            }

            return "";
        }

        // Sprites are stored in the Dialog Database, not in the scene folder.
        public Sprite GetSprite(string characterName, string spriteName)
        {
            if (_characterGroups == null)
                return null;

            var group = _characterGroups.FirstOrDefault(g => g != null && g.characterName == characterName);
            if (group == null)
            {
                Debug.LogError($"Character '{characterName}' not found in the database!");
                return null;
            }

            var spriteEntry = group.sprites?.FirstOrDefault(s => s != null && s.spriteName == spriteName);
            if (spriteEntry == null)
            {
                Debug.LogWarning($"Sprite '{spriteName}' not found for character '{characterName}'!");
                return null;
            }

            return spriteEntry.sprite;
        }

        /// <summary>
        /// Keeps list order, skips null definitions but keeps null names, and returns an empty
        /// array when the list is null. Every call allocates a new array.
        /// </summary>
        public string[] GetVariableNamesByType(ConditionVariableType type)
        {
            var names = new List<string>();
            if (_variables == null)
                return names.ToArray();

            foreach (var variable in _variables)
            {
                if (variable != null && variable.variableType == type)
                    names.Add(variable.variableName);
            }

            return names.ToArray();
        }

        /// <summary>
        /// The four wrappers differ only in the type they pass to GetVariableNamesByType.
        /// </summary>
        public string[] GetBoolVariableNames() => GetVariableNamesByType(ConditionVariableType.Bool);
        public string[] GetIntVariableNames() => GetVariableNamesByType(ConditionVariableType.Int);
        public string[] GetFloatVariableNames() => GetVariableNamesByType(ConditionVariableType.Float);
        public string[] GetStringVariableNames() => GetVariableNamesByType(ConditionVariableType.String);
    }

    [Serializable]
    public class VariableDefinition
    {
        public string variableName;
        public ConditionVariableType variableType;
        public bool boolDefault;
        public int intDefault;
        public float floatDefault;
        public string stringDefault;

        /// <summary>
        /// Returns a boxed value for the chosen type only; the other default fields are ignored. A
        /// null string default becomes "", and an enum value outside the four cases returns null.
        /// </summary>
        public object GetDefaultValue()
        {
            switch (variableType)
            {
                case ConditionVariableType.Bool: return boolDefault;
                case ConditionVariableType.Int: return intDefault;
                case ConditionVariableType.Float: return floatDefault;
                case ConditionVariableType.String: return stringDefault ?? "";
                default: return null;
            }
        }
    }

    [Serializable]
    public class CharacterGroup
    {
        /// <summary>
        /// Key matched exactly by GetSprite, together with CharacterSprite.spriteName.
        /// </summary>
        public string characterName;
        public List<CharacterSprite> sprites = new List<CharacterSprite>();
    }

    [Serializable]
    public class CharacterSprite
    {
        public string spriteName;
        public Sprite sprite;
    }

    [Serializable]
    public class DialogEntry
    {
        [SerializeField, HideInInspector]
        private string _nodeIdentityKey;

        [SerializeField, HideInInspector]
        private List<int> _nextNodeNumbers = new List<int> { 1, 1, 1, 1, 1 };

        public string dialogName;
        public string initiator;
        public List<DialogCondition> conditions;
        /// <summary>
        /// isLocked drives DialogEntryUtility: locked entries are left out of initiator selection
        /// and always count as redirect candidates.
        /// </summary>
        public bool isAndLogic = true;
        public bool isLocked = false;
        public List<DialogNode> nodes;
    }

    /// <summary>
    /// Only the payload that matches NodeType is meant to be read; GetNodeText, for example, reads
    /// LineData only for Line nodes.
    /// </summary>
    [Serializable]
    public class DialogNode
    {
        public NodeType NodeType;
        public string nodeId;
        public Vector2 Position;

        public StartNode StartData;
        public LineNode LineData;
        public List<ChoiceNode> ChoiceData;
        public ConditionNode ConditionData;
        public RedirectNode RedirectData;

        /// <summary>
        /// Pre-creates the choice, condition and redirect payloads; StartData and LineData are not
        /// created here.
        /// </summary>
        public DialogNode()
        {
            ChoiceData = new List<ChoiceNode>();
            ConditionData = new ConditionNode();
            RedirectData = new RedirectNode();
        }
    }

    [Serializable]
    public class StartNode
    {
        public string NextNodeId;

        public StartNode()
        {
            NextNodeId = null;
        }
    }

    [Serializable]
    public class LineNode
    {
        public string CharacterName;
        public DialogReferenceState CharacterReferenceState;
        public string MissingCharacterReferenceLabel;
        public List<CharacterActionData> CharacterActions;
        public List<LineText> DialogsText;
        public string NextNodeId;
        public bool isInstant;

        //Returns text for specified language
        public string GetTextForLanguage(string language)
        {
            return DialogsText.Find(t => t.LanguageCode == language)?.Text ?? "";
        }

        // Returns the character name for the specified language
        public string GetSayerNameForLanguage(string language)
        {
            var text = DialogsText.Find(t => t.LanguageCode == language);
            return string.IsNullOrEmpty(text?.SayerName) ? CharacterName : text.SayerName;
        }

        // Returns the voice clip for the specified language
        public AudioClip GetVoiceClipForLanguage(string language)
        {
            var text = DialogsText.Find(t => t.LanguageCode == language);
            return text?.VoiceClip;
        }

    }

    [Serializable]
    public class LineText : IDialogText
    {
        public string LanguageCode;
        public string SayerName;
        [TextArea(3, 3)]
        public string Text;
        public AudioClip VoiceClip;

        /// <summary>
        /// Explicit interface members map straight onto the public fields, so both routes read and
        /// write the same data.
        /// </summary>
        string IDialogText.LanguageCode { get => LanguageCode; set => LanguageCode = value; }
        string IDialogText.Text { get => Text; set => Text = value; }
    }

    [Serializable]
    public sealed class ChoiceText : IDialogText
    {
        [UnityEngine.Serialization.FormerlySerializedAs("LanguageCode")]
        [SerializeField]
        private string _languageCode;
        [UnityEngine.Serialization.FormerlySerializedAs("Text")]
        [TextArea(3, 3)]
        [SerializeField]
        private string _text;

        /// <summary>
        /// Plain public properties over the private fields also satisfy IDialogText implicitly.
        /// </summary>
        public string LanguageCode { get => _languageCode; set => _languageCode = value; }
        public string Text { get => _text; set => _text = value; }
    }

    [Serializable]
    public class NameTranslation
    {
        public string languageCode;
        public string displayName;
    }

    [Serializable]
    public class CharacterNameColor
    {
        public string Name;
        public List<NameTranslation> Translations = new List<NameTranslation>();

        [SerializeField]
        private Color _color = Color.white;
        public Color Color { get => _color; set => _color = value; }

        /// <summary>
        /// A null Translations list or an empty displayName gives Name, or "" when Name is null.
        /// For example, with translations {en: "Bob"}, "en" gives "Bob" and "ru" gives Name.
        /// </summary>
        public string GetDisplayNameForLanguage(string languageCode)
        {
            if (Translations == null)
                return Name ?? "";

            var translation = Translations.Find(x => x.languageCode == languageCode);
            return string.IsNullOrEmpty(translation?.displayName) ? (Name ?? "") : translation.displayName;
        }
    }

    [Serializable]
    public class CharacterActionData : DialogBlockData
    {
        public DialogReferenceState ReferenceState;
        public string MissingReferenceLabel;
        public string CharacterName;
        public string EmotionName;
        public CharacterAction Action;
        public float PosX;
        public float PosY;
        public float Zoom;
    }

    [Serializable]
    public class ConditionNode
    {
        public List<DialogCondition> DialogConditions;
        public bool IsAndLogic = true;  // true = AND, false = OR
        public string TrueNodeId;
        public string FalseNodeId;

        /// <summary>
        /// Starts with an empty condition list, AND logic and no branch targets.
        /// </summary>
        public ConditionNode()
        {
            DialogConditions = new List<DialogCondition>();
            IsAndLogic = true;
            TrueNodeId = null;
            FalseNodeId = null;
        }
    }

    [Serializable]
    public class RedirectNode
    {
        public string TargetCategory;       // Target category
        public string TargetDialogName;     // Target dialog name
        public DialogReferenceState DialogReferenceState;
        public string MissingDialogReferenceLabel;

        /// <summary>
        /// Starts with empty target strings and a Valid reference state, so a new redirect is not
        /// flagged as missing.
        /// </summary>
        public RedirectNode()
        {
            TargetCategory = "";
            TargetDialogName = "";
            DialogReferenceState = DialogReferenceState.Valid;
            MissingDialogReferenceLabel = "";
        }
    }
    [Serializable]
    public class DialogCondition : DialogBlockData
    {
        public DialogReferenceState ReferenceState;
        public string MissingReferenceLabel;
        public string VariableName;
        public ConditionVariableType VariableType;
        public ConditionOperator ConditionOperator;

        //For Bool
        public bool BoolValue;
        //For Int
        public int IntValue;
        //For Float
        public float FloatValue;
        //For String
        public string StringValue;
    }

    [Serializable]
    public class ChoiceNode : DialogBlockData
    {
        public string NextNodeId;
        public List<ChoiceCondition> ChoiceCondition;
        public List<ChoiceConsequence> ChoiceConsequence;
        public List<ChoiceText> Translations;
        public bool IsAndLogic = true;

        public ChoiceNode()
        {
            Translations = new List<ChoiceText>();
            ChoiceConsequence = new List<ChoiceConsequence>();
            ChoiceCondition = new List<ChoiceCondition>();
        }
    }

    [Serializable]
    public class ChoiceConsequence : DialogBlockData
    {
        [UnityEngine.Serialization.FormerlySerializedAs("Operation")]
        [SerializeField]
        private ConsequenceOperation _operation;
        public DialogReferenceState ReferenceState;
        public string MissingReferenceLabel;
        public ConditionVariableType VariableType;
        public string VariableName;
        public bool BoolValue;
        public int IntValue;
        public float FloatValue;
        public string StringValue;

        public ConsequenceOperation Operation { get => _operation; set => _operation = value; }
        /// <summary>
        /// True only for Int and Float; Bool and String are not numeric.
        /// </summary>
        public bool IsNumeric => VariableType == ConditionVariableType.Int
            || VariableType == ConditionVariableType.Float;
        /// <summary>
        /// Assign is allowed for every variable type, while Add and Subtract are allowed only for
        /// numeric ones. For example, Add on a Bool variable returns false.
        /// </summary>
        public bool IsOperationSupported
            => _operation == ConsequenceOperation.Assign
               || (IsNumeric
                   && (_operation == ConsequenceOperation.Add
                       || _operation == ConsequenceOperation.Subtract));

        /// <summary>
        /// Throws unless the consequence is Int-typed. Add and Subtract run in a checked context,
        /// so overflow throws OverflowException instead of wrapping. For example, current 5 with
        /// Subtract 3 gives 2, and int.MaxValue with Add 1 throws.
        /// </summary>
        public int Evaluate(int currentValue)
        {
            if (VariableType != ConditionVariableType.Int)
                throw new InvalidOperationException("An integer consequence is required.");
            switch (_operation)
            {
                case ConsequenceOperation.Assign: return IntValue;
                case ConsequenceOperation.Add: return checked(currentValue + IntValue);
                case ConsequenceOperation.Subtract: return checked(currentValue - IntValue);
                default: throw new InvalidOperationException("Unknown consequence operation: " + _operation + ".");
            }
        }

        /// <summary>
        /// Throws unless the consequence is Float-typed. Any NaN or infinite result is rejected,
        /// including an Assign of a NaN FloatValue. For example, float.MaxValue plus float.MaxValue
        /// overflows to Infinity and throws.
        /// </summary>
        public float Evaluate(float currentValue)
        {
            if (VariableType != ConditionVariableType.Float)
                throw new InvalidOperationException("A float consequence is required.");
            float result;
            switch (_operation)
            {
                case ConsequenceOperation.Assign: result = FloatValue; break;
                case ConsequenceOperation.Add: result = currentValue + FloatValue; break;
                case ConsequenceOperation.Subtract: result = currentValue - FloatValue; break;
                default: throw new InvalidOperationException("Unknown consequence operation: " + _operation + ".");
            }

            if (float.IsNaN(result) || float.IsInfinity(result))
                throw new InvalidOperationException("A consequence must produce a finite float value.");
            return result;
        }
    }
    [Serializable]
    public class ChoiceCondition : DialogBlockData
    {
        public DialogReferenceState ReferenceState;
        public string MissingReferenceLabel;
        public ConditionVariableType VariableType;
        public string VariableName;
        public ConditionOperator ConditionOperator;

        //For Bool
        public bool BoolValue;
        //For Int
        public int IntValue;
        //For Float
        public float FloatValue;
        //For String
        public string StringValue;
    }

    public static class DialogReferenceUtility
    {
        public static bool IsMissing(DialogReferenceState state)
            => state == DialogReferenceState.Missing;
    }

    public static class DialogEntryUtility
    {
        /// <summary>
        /// A locked entry or one with a null list returns false right away, and so does an empty
        /// list. Otherwise it is true as soon as any condition is non-null, not Missing, and has a
        /// non-empty VariableName.
        /// </summary>
        public static bool HasEvaluableStartConditions(DialogEntry entry)
        {
            if (entry == null || entry.isLocked || entry.conditions == null)
                return false;

            foreach (var condition in entry.conditions)
            {
                if (condition != null
                    && !DialogReferenceUtility.IsMissing(condition.ReferenceState)
                    && !string.IsNullOrEmpty(condition.VariableName))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A null entry is not excluded; only a non-null locked one is.
        /// </summary>
        public static bool IsExcludedFromInitiatorSelection(DialogEntry entry)
            => entry != null && entry.isLocked;

        /// <summary>
        /// Needs a non-empty dialogName; beyond that, the entry qualifies if it is locked or has no
        /// evaluable start conditions. For example, an unlocked entry with one valid, named
        /// condition is rejected, while the same entry locked qualifies.
        /// </summary>
        public static bool IsRedirectTargetCandidate(DialogEntry entry)
        {
            if (entry == null || string.IsNullOrEmpty(entry.dialogName))
                return false;

            return entry.isLocked || !HasEvaluableStartConditions(entry);
        }
    }

    public interface IDialogText
    {
        string LanguageCode { get; set; }
        string Text { get; set; }
    }

    /// <summary>
    /// Unity stores enum fields as their integer values, so reordering or inserting members here
    /// changes what saved nodes mean. The same holds for the enums below.
    /// </summary>
    [Serializable]
    public enum NodeType
    {
        Start,
        Line,
        Choice,
        Condition,
        Redirect
    }

    public enum CharacterAction
    {
        Show,
        Hide
    }

    public enum ConditionVariableType
    {
        Bool,
        Int,
        Float,
        String
    }

    public enum DialogReferenceState
    {
        Valid,
        Missing
    }

    public enum ConditionOperator
    {
        Equals,
        NotEquals,
        GreaterThan,
        LessThan,
        GreaterThanOrEquals,
        LessThanOrEquals
    }

    public enum ConsequenceOperation { Assign, Add, Subtract }
}
