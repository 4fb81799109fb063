using UnityEngine;
using NORDERIA.Bootstrap;
using NORDERIA.Friends.UI;
using NORDERIA.UI;

namespace NORDERIA.Menu
{
    /// <summary>
    /// Entrega al MenuFlowController de AppRoot el toast y los popups de esta escena.
    /// </summary>
    public sealed class MenuSceneBinder : MonoBehaviour
    {
        [Header("Escena")]
        [SerializeField] private ToastView toast;
        [SerializeField] private FriendsPopupController friendsPopup;

        /// <summary>
        /// AppRoot is created before the first scene loads, so it already exists here.
        /// </summary>
        private void Awake()
        {
            if (!AppRoot.Exists || AppRoot.Instance.MenuFlow == null)
            {
                Debug.LogWarning("[MenuSceneBinder] AppRoot o MenuFlow no disponible.", this);
                return;
            }

            AppRoot.Instance.MenuFlow.BindScene(toast, friendsPopup);
        }
    }
}
