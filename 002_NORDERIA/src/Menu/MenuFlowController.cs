using UnityEngine;
using NORDERIA.Friends.UI;
using NORDERIA.UI;

namespace NORDERIA.Menu
{
    /// <summary>
    /// Flujo de menús persistente. Los elementos de cada escena (toast y popups) los entrega el
    /// MenuSceneBinder de esa escena; al descargarse la escena pasan a ser null.
    /// </summary>
    public sealed class MenuFlowController : MonoBehaviour
    {
        private ToastView _toast;
        private FriendsPopupController _friendsPopup;

        /// <summary>
        /// Null when the active scene handed no toast.
        /// </summary>
        public ToastView Toast => _toast;

        /// <summary>
        /// True while the scene's friends popup is open.
        /// </summary>
        public bool IsOthersOpen => _friendsPopup != null && _friendsPopup.IsOpen;

        /// <summary>
        /// Replaces whatever the previous scene handed over.
        /// </summary>
        public void BindScene(ToastView toast, FriendsPopupController friendsPopup)
        {
            _toast = toast;
            _friendsPopup = friendsPopup;
        }

        public void CloseFriendsPopup()
        {
            if (_friendsPopup == null)
            {
                return;
            }

            _friendsPopup.Hide();
        }
    }
}
