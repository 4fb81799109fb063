using System;
using UnityEngine;
using UnityEngine.UI;

namespace NORDERIA.Friends.UI
{
    /// <summary>
    /// Popup de confirmación anidado (borrado de amigos). Confirmar ejecuta el
    /// callback recibido en Show y cierra; cancelar solo cierra.
    /// </summary>
    public sealed class ConfirmationPopupController : MonoBehaviour
    {
        [Header("Raíz y UI")]
        [SerializeField] private GameObject panelRoot;
        [SerializeField] private Button buttonConfirm;
        [SerializeField] private Button buttonCancel;

        /// <summary>
        /// Callback of the last Show. A second Show replaces it, and Hide clears it.
        /// </summary>
        private Action _onConfirm;

        private void Awake()
        {
            if (buttonConfirm != null)
            {
                buttonConfirm.onClick.AddListener(OnClickConfirm);
            }

            if (buttonCancel != null)
            {
                buttonCancel.onClick.AddListener(OnClickCancel);
            }
        }

        private void OnDestroy()
        {
            if (buttonConfirm != null)
            {
                buttonConfirm.onClick.RemoveListener(OnClickConfirm);
            }

            if (buttonCancel != null)
            {
                buttonCancel.onClick.RemoveListener(OnClickCancel);
            }
        }

        // ---------- API ----------

        public void Show(Action onConfirm)
        {
            _onConfirm = onConfirm;

            if (panelRoot != null)
            {
                panelRoot.SetActive(true);
            }
        }

        public void Hide()
        {
            _onConfirm = null;

            if (panelRoot != null)
            {
                panelRoot.SetActive(false);
            }
        }

        // ---------- botones ----------

        /// <summary>
        /// Hides before running the callback, so the callback can open the popup again.
        /// </summary>
        private void OnClickConfirm()
        {
            Action onConfirm = _onConfirm;
            Hide();
            onConfirm?.Invoke();
        }

        private void OnClickCancel()
        {
            Hide();
        }
    }
}
