using UnityEngine;

namespace Mirelix
{
    /// <summary>
    /// Fixed probe at one visible row of a reel. Symbol is the cell that the reel shows under it.
    /// </summary>
    public class RayCaster : MonoBehaviour
    {
        public SlotSymbol Symbol { get; internal set; }
    }
}
