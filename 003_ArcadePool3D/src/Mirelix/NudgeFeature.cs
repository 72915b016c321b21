/*
 * Hides or shows a set of nudge buttons as a SlotController spins, and passes nudge requests to
 * that controller. The buttons start hidden and hide again at each spin start. After a loss they
 * reappear only when no free spin is pending and the lost spin was not a nudge spin. A nudge spin
 * also adds this object as an external blocker on the controls until the spin ends.
 */
using UnityEngine;

namespace Mirelix
{
    public class NudgeFeature : MonoBehaviour
    {
        [SerializeField] private SceneButton[] nudgeButtons;
        [SerializeField] private SlotController slotController;     
        private bool isNudgeSpin = false;
        public bool IsVisible { get; private set; }

        private void Start()
        {
            if (nudgeButtons == null || nudgeButtons.Length == 0)
            {
                Debug.LogError($"Nudge buttons failed");
                return;
            }

            // This is set to true first so that the guard in ShowButtons does not skip the next
            // call, and every button is turned off at start.
            IsVisible = true;
            ShowButtons(false);

            if (!slotController)
            {
                Debug.LogError($"Slot controller failed");
                return;
            }

            slotController.LooseEvent += () =>
            {
                if (!isNudgeSpin)
                {
                    ShowButtons(!(slotController.controls.HasFreeSpin));
                }                
            };

            slotController.StartSpinEvent += () =>
            {
                isNudgeSpin = slotController.IsNudge;
                ShowButtons(false);

                if(isNudgeSpin)
                {
                    slotController.controls.AddExternalBlocker(this.gameObject);
                }
            };

            slotController.EndSpinEvent += () =>
            {
                // This runs after every spin, including spins where no blocker was added.
                slotController.controls.RemoveExternalBlocker(this.gameObject);
            };
        }

        private void ShowButtons(bool show)
        {
            if (IsVisible == show) return;
            
            IsVisible = show;

            foreach (var item in nudgeButtons)
            {
                item.gameObject.SetActive(show);
            }
        }

        public void ReelNudgeDown(int nudge)
        {
            if (slotController)
            {
                slotController.ReelNudgeDown(nudge);
            }
        }

        public void ReelNudgeUp(int nudge)
        {
            if (slotController)
            {
                slotController.ReelNudgeUp(nudge);
            }
        }
    }
}
