using UnityEngine;

namespace NORDERIA.UI
{
    /// <summary>
    /// Marca un elemento de UI que recibe raycasts pero no debe bloquear la
    /// entrada del mundo: HotspotInputController lo ignora al decidir si el
    /// puntero está sobre UI.
    /// </summary>
    public sealed class ClickCatcher : MonoBehaviour
    {
    }
}
