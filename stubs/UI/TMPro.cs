// Stand-in for TextMeshPro: text with colour, font and visible-character limit; textInfo counts
// come from the text itself (rich-text tags left out, one line per line break, no wrapping since
// no glyphs are measured). Mesh updates do nothing. The input field's end of editing is its
// onEndEdit event.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextWrappingModes { Normal }

    public enum TextOverflowModes { Overflow }

    public sealed class TMP_FontAsset : Object { }

    public class TMP_TextInfo
    {
        public int characterCount;
        public int lineCount;
    }

    public class TMP_Text : Graphic
    {
        private static readonly Regex Tag = new Regex("</?[A-Za-z#][^<>]*>");
        private readonly TMP_TextInfo _textInfo = new TMP_TextInfo();

        public string text = "";
        public TMP_FontAsset font;
        public float fontSize = 36f;
        public int maxVisibleCharacters = 99999;
        public TextWrappingModes textWrappingMode;
        public TextOverflowModes overflowMode;

        public TMP_TextInfo textInfo
        {
            get
            {
                string shown = Tag.Replace(text ?? "", "");
                _textInfo.characterCount = shown.Length;
                _textInfo.lineCount = shown.Length == 0 ? 0 : shown.Split('\n').Length;
                return _textInfo;
            }
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
    }

    public class TMP_InputField : Selectable
    {
        public string text = "";
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();

        public void SetTextWithoutNotify(string input) => text = input;
    }
}
