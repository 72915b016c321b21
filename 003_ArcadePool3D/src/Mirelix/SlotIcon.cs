using System;
using UnityEngine;

namespace Mirelix
{
    /// <summary>
    /// One icon of the slot. Its index in SlotController.slotIcons is the icon id used by reel strips and
    /// the pay table.
    /// </summary>
    [Serializable]
    public class SlotIcon
    {
        public Sprite iconSprite;
    }
}
