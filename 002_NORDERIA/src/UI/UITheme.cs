using System;
using TMPro;
using UnityEngine;

namespace NORDERIA.UI
{
    /// <summary>
    /// Estilo de texto que ToastView aplica a cada toast. Sin font se mantiene la del texto.
    /// </summary>
    [Serializable]
    public sealed class ToastStyle
    {
        public TMP_FontAsset font;
        public float fontSize = 36f;
        public Color color = Color.black;
    }

    /// <summary>
    /// MsgMaster passes this asset along with every toast request.
    /// </summary>
    [CreateAssetMenu(fileName = "UITheme", menuName = "NORDERIA/Config/UI Theme")]
    public sealed class UITheme : ScriptableObject
    {
        [Header("Toast")]
        public ToastStyle toast = new ToastStyle();
    }
}
