using UnityEngine;
using UnityEngine.UI;

namespace SOLVERIO.EasyNodeDialogSystem
{
    /// <summary>
    /// UI references for one character portrait on the dialog canvas (instantiated by <see cref="DialogCharacterPortraitPresenter"/>).
    /// </summary>
    public sealed class DialogCharacterPortraitSlotUI : MonoBehaviour
    {
        /// <summary>
        /// Both references must be set on the prefab. The presenter's Start throws if either one is
        /// missing.
        /// </summary>
        [SerializeField]
        private Image _image;

        [SerializeField]
        private RectTransform _rectTransform;

        /// <summary>UI image that displays the emotion sprite.</summary>
        public Image Image
        {
            get { return _image; }
        }

        /// <summary>Character root rect.</summary>
        public RectTransform RectTransform
        {
            get { return _rectTransform; }
        }
    }
}
