/*
 * Tracks whether the slot menu's controls are enabled and applies that state to every child
 * button, including inactive ones.
 */
namespace Mirelix {
    using UnityEngine;
    using UnityEngine.UI;

    // Manages buttons and other interface elements
    public class SlotMenuController : MonoBehaviour
{
        [SerializeField]
        [Space(16, order = 0)]
        SlotController slot;

        public bool ControlActivity { get; private set; }

        Button[] buttons;

        void Start()
        {
            buttons = GetComponentsInChildren<Button>(true);
        }

        public void SetControlActivity(bool activity)
        {
            // The flag is stored even when the buttons are not cached yet, so ControlActivity
            // still reports the requested state.
            ControlActivity = activity;
            if (buttons == null) return;

            foreach (var but in buttons)
            {
                if (!but) continue;
                but.interactable = activity;               
            }
        }

        public void Quit() => Application.Quit();
    }
}
