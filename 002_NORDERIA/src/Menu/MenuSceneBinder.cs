using UnityEngine;
using NORDERIA.Bootstrap;
using NORDERIA.Friends.UI;
using NORDERIA.UI;
using NORDERIA.UI.Cursor;

namespace NORDERIA.Menu
{
    /// <summary>
    /// Entrega al MenuFlowController de AppRoot el toast y los popups de esta escena, y al
    /// CursorManager su contexto de menú.
    /// </summary>
    public sealed class MenuSceneBinder : MonoBehaviour
    {
        [Header("Escena")]
        [SerializeField] private MenuContext menuContext;
        [SerializeField] private ToastView toast;
        [SerializeField] private FriendsPopupController friendsPopup;
        [SerializeField] private GameObject othersPanel;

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

            AppRoot.Instance.MenuFlow.BindScene(toast, friendsPopup, othersPanel);

            // El cursor sigue el contexto de menú de la escena (menús fuera o dentro de partida).
            if (AppRoot.Instance.CursorManager != null)
            {
                AppRoot.Instance.CursorManager.SetContext(menuContext == MenuContext.InGame ? CursorContext.InGame : CursorContext.OutGame);
            }
        }
    }
}
