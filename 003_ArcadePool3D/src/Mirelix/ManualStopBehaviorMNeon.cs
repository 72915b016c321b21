/*
 * Swaps a spin button label between spin and stop text while the slot spins with manual stop on.
 * After each click of the spin button it also blocks the slot controls for one second. Start
 * subscribes to the controller's start and end spin events and to the button click, but only when
 * both the controller and its controls are assigned. OnDestroy removes those subscriptions.
 */
using TalnoTec;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mirelix {
	public class ManualStopBehaviorMNeon : MonoBehaviour {
		
		public SlotController slotController;
		SlotControls slotControls;
		public TMP_Text spinButtonText;
		[Header("Text for spin button")]
		public string spinText = "SPIN";
		public string stopText= "STOP";
		
		// Use this for initialization
		void Start() {
			if (!slotController) return;
			if (!slotController.controls) return;
			
			slotControls = slotController.controls;
			
			slotController.StartSpinEvent += StartSpinHandler;
			slotController.EndSpinEvent += EndSpinHandler;
			
			slotControls.SpinButton.ClickEvent += SpinClickHandler;
			
			if(spinButtonText && slotControls.UseManualStop)
				spinButtonText.gameObject.SetActive(true);
		}

		// On destroy
		void OnDestroy() {
			if (slotController) {
				slotController.StartSpinEvent -= StartSpinHandler;
				slotController.EndSpinEvent -= EndSpinHandler;
			}

			if (slotControls) {
				slotControls.SpinButton.ClickEvent -= SpinClickHandler;
			}
		}


		/// <summary>
		/// Start spin handler
		/// </summary>
		void StartSpinHandler() {
			// During free spins and auto play this returns before the stop text is set, so the
			// label keeps its spin text.
			if (slotController.IsFreeSpin) return;
			if (slotControls.Auto) return;
			if (!slotControls.UseManualStop) return;
			
			if (spinButtonText) {
				spinButtonText.text = stopText;
			}
		}

		/// <summary>
		/// End spin handler
		/// </summary>
		void EndSpinHandler() {
			if (!slotControls.UseManualStop) return;
			
			if (spinButtonText) {
				spinButtonText.text = spinText;
			}
		}

		// Spin click handler
		public void SpinClickHandler() {
			if (!slotControls.UseManualStop) return;
			
			slotControls.AddExternalBlocker(gameObject);
			// The blocker is keyed by this object, and a delayed action on this object removes it
			// after one second.
			gameObject.DelayAction(1f, () => { slotControls.RemoveExternalBlocker(gameObject); });
		}
	}
}
