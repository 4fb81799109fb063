using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SOLVERIO.EasyNodeDialogSystem
{
    /// <summary>
    /// UI references for a dialog choice button (prefab and runtime instances).
    /// </summary>
    public sealed class DialogChoiceButtonUI : MonoBehaviour
    {
        /// <summary>
        /// All four references must be set on the prefab, and DialogWindow's Start throws if any is
        /// missing. The label's raycastTarget is switched off at spawn so clicks reach the button.
        /// </summary>
        [SerializeField]
        private TMP_Text _label;

        [SerializeField]
        private LayoutElement _layoutElement;

        [SerializeField]
        private RectTransform _rectTransform;

        [SerializeField]
        private Button _button;

        /// <summary>Choice text label.</summary>
        public TMP_Text Label
        {
            get { return _label; }
        }

        /// <summary>Layout element for preferred height and width sizing.</summary>
        public LayoutElement LayoutElement
        {
            get { return _layoutElement; }
        }

        /// <summary>Root rect transform for the button.</summary>
        public RectTransform RectTransform
        {
            get { return _rectTransform; }
        }

        /// <summary>Button component for click registration.</summary>
        public Button Button
        {
            get { return _button; }
        }
    }
}
