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
        private GameObject _othersPanel;

        /// <summary>
        /// Null when the active scene handed no toast.
        /// </summary>
        public ToastView Toast => _toast;

        /// <summary>
        /// True while the scene's Others menu panel is active.
        /// </summary>
        public bool IsOthersOpen => _othersPanel != null && _othersPanel.activeInHierarchy;

        /// <summary>
        /// Replaces whatever the previous scene handed over.
        /// </summary>
        public void BindScene(ToastView toast, FriendsPopupController friendsPopup, GameObject othersPanel)
        {
            _toast = toast;
            _friendsPopup = friendsPopup;
            _othersPanel = othersPanel;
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
