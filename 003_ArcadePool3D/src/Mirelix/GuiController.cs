using UnityEngine;

namespace Mirelix
{
    /// <summary>
    /// Shows message windows and pop-ups over the slot, under guiParent (or this object).
    /// </summary>
    public class GuiController : MonoBehaviour
    {
        public static GuiController Instance { get; private set; }

        [SerializeField] private Transform guiParent;
        [Tooltip("Message window used by ShowMessage without a prefab")]
        [SerializeField] private WarningMessController warningMessPrefab;

        private Transform Parent => guiParent ? guiParent : transform;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        /// <summary>
        /// Opens a copy of the prefab with the texts and closes it after showTime seconds.
        /// </summary>
        public void ShowMessage(WarningMessController prefab, string caption, string message, float showTime)
        {
            if (!prefab) return;
            WarningMessController mess = Instantiate(prefab, Parent);
            mess.SetTexts(caption, message);
            Destroy(mess.gameObject, showTime);
        }

        public void ShowMessage(string caption, string message, float showTime)
        {
            ShowMessage(warningMessPrefab, caption, message, showTime);
        }

        public void ShowPopUp(PopUpsController prefab)
        {
            if (!prefab) return;
            Instantiate(prefab, Parent);
        }
    }
}
