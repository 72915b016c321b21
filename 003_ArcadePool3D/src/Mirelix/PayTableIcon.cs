namespace Mirelix {
    using UnityEngine;
    using UnityEngine.UI;

    public class PayTableIcon : MonoBehaviour
{
        public  Image     iconImage;
        public  Text      iconText_3, iconText_4, iconText_5;
        int     iconId;

        /// <summary>
        /// Call after instantiating the row; iconImage and the three cost texts must be assigned in
        /// the inspector, or setting them throws.
        /// </summary>
        internal void Init(Sprite iconSprite, int iconId, int iconCost_3, int iconCost_4, int iconCost_5)
        {
            iconImage.sprite     = iconSprite;
            this.iconId     = iconId;
            iconText_3.text = iconCost_3.ToString();
            iconText_4.text = iconCost_4.ToString();
            iconText_5.text = iconCost_5.ToString();
        }

    }
}
