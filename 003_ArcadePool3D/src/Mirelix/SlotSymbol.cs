using UnityEngine;

namespace Mirelix
{
    /// <summary>
    /// A symbol cell of a reel. It shows the sprite of the icon that the reel put in it.
    /// </summary>
    public class SlotSymbol : MonoBehaviour
    {
        public int IconID { get; private set; }

        internal void SetIcon(int iconID, Sprite sprite)
        {
            IconID = iconID;
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            if (sr) sr.sprite = sprite;
        }
    }
}
