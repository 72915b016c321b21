using UnityEngine;

namespace Mirelix
{
    /// <summary>
    /// A pop-up window prefab (mini game, chests) that GuiController.ShowPopUp opens.
    /// </summary>
    public class PopUpsController : MonoBehaviour
    {
    }
}
