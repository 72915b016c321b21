using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TalnoTec;
using TMPro;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Mirelix{
	/// <summary>
	/// Reacts to SlotController events. It shows win and free-game messages, switches between the
	/// spin label and the free-spin labels, and opens the fortune wheel.
	/// </summary>
	public class SlotEventsMNeon : MonoBehaviour{
		
		public SlotController slotController;

		[Tooltip("Check if you want to show big win congratulation")]
		[SerializeField] bool useBigWinCongratulation = true;
		[Tooltip("Min win to show big win congratulation")]
		[SerializeField] long minWin = 200L;
		
		[Space(8)]
		public WarningMessController winCoinsMessage;
		public WarningMessController winSpinsMessage;
		public WarningMessController startFreeGameMessage;
		[Space(8)]
		public TMP_Text spinButtonText;
		public TMP_Text freeText;
		public TMP_Text freeSpinsCountText;
		
		[Header("Sounds")]
		[SerializeField] AudioClip spinSound;
		[SerializeField] AudioClip winCoinsSound;
		[SerializeField] AudioClip anyWinSound;
		[SerializeField] AudioClip bonusSound;
		[SerializeField] AudioClip winFreeSpinsSound;
		[SerializeField] AudioClip looseSound;
		
		[Header("Big win congratulation")]
		public WarningMessController bigWinMessagePrefab;

		[HideInInspector]public PopUpsController chestsPrefab;

		/// <summary>
		/// Slot player drived from Singleton class. Use SlotPlayer.instance if you use SlotSDK.prefab or create SlotPlayer instance attached to any object and move this object under SlotController
		/// </summary>
		SlotPlayer MPlayer => SlotPlayer.Instance;
		/// <summary>
		/// Gui controller drived from Singleton class. Use GuiController.instance if you use SlotSDK.prefab or create GuiController instance attached to any object and move this object under SlotController
		/// </summary>
		GuiController MGUI => GuiController.Instance;
		WinController winController;
		SlotControls slotControls;
		bool startFreeGame = false;
		
		/// <summary>
		/// Polls once per frame until a SlotController exists. If none ever appears, the coroutine
		/// keeps waiting and subscribes to nothing.
		/// </summary>
		IEnumerator Start(){
			while(!slotController){
				slotController = FindAnyObjectByType<SlotController>();
				
				yield return null;
			}

			if(slotController){
				winController = slotController.GetComponentInChildren<WinController>();
				slotControls = slotController.GetComponentInChildren<SlotControls>();
				slotController.WinCoinsEvent += WinCoinsHandler;
				slotController.FreeSpinWinEvent += WinSpinsHandler;
				slotController.AnyWinEvent += AnyWinEventhandler;
				slotController.CoinsWinShowEvent += WinCoinsShowHandler;
				slotController.FreeSpinsWinShowEvent += WinSpinsShowHandler;
				slotController.LooseEvent += LooseEventhandler;
				slotController.StartSpinEvent += StartSpinEventHandler;
				slotController.EndSpinEvent += EndSpinEventHandler;
				slotController.StartFreeGamesEvent.AddListener(StartFreeGamesHandler);
			}

			// Needs a SlotControls under the SlotController, because slotControls is used here
			// without a check. Free-spin labels show while free spins remain; the spin label shows
			// otherwise.
			int freeSpins = slotControls.FreeSpins;
			if (freeSpinsCountText) {
				freeSpinsCountText.gameObject.SetActive(freeSpins > 0);
			}

			if (freeText) {
				freeText.gameObject.SetActive(freeSpins > 0);
			}

			if (spinButtonText) {
				spinButtonText.gameObject.SetActive(freeSpins <= 0);
			}
		}

		void OnDestroy(){
			
			// unsubscribe from events
			if(slotController && slotController){
				slotController.FreeSpinWinEvent -= WinSpinsHandler;
				slotController.WinCoinsEvent -= WinCoinsHandler;
				slotController.AnyWinEvent -= AnyWinEventhandler;
				slotController.CoinsWinShowEvent -= WinCoinsShowHandler;
				slotController.FreeSpinsWinShowEvent -= WinSpinsShowHandler;
				slotController.LooseEvent -= LooseEventhandler;
				slotController.StartSpinEvent -= StartSpinEventHandler;
				slotController.EndSpinEvent -= EndSpinEventHandler;
				slotController.StartFreeGamesEvent.RemoveListener(StartFreeGamesHandler);
			}
		}
		
		/// <summary>
		/// This element helps to handle AnyWinEvent
		/// </summary>
		void AnyWinEventhandler(){
			// slot any win
			if(slotControls.FreeSpins > 0){
				if(freeSpinsCountText){freeSpinsCountText.gameObject.SetActive(true);}
				if(freeText){freeText.gameObject.SetActive(true);}
				if(spinButtonText){spinButtonText.gameObject.SetActive(false);}
			}
		}
		
		/// <summary>
		/// This element helps to handle WinCoinsEvent
		/// </summary>
		void WinCoinsHandler(double coins){
			// slot win coins
		}
		
		/// <summary>
		/// Handles WinCaoinsShowEvent from SlotController.
		/// </summary>
		void WinCoinsShowHandler(double coins){
			if (slotController != null && slotController.AvoidShowPreWin) return;

			// The cast drops the fraction, e.g. 250.7 coins become 250.
			int iCoins = (int)coins; 
			bool showBigWin = useBigWinCongratulation;
			// With the default minWin of 200, a win of 200 shows the big-win message and 150 shows
			// the normal one. Zero wins show nothing.
			if(iCoins >= minWin & showBigWin && bigWinMessagePrefab){
				MGUI.ShowMessage(bigWinMessagePrefab, null, iCoins.ToString(), 3f);
			}
			else{
				if(iCoins > 0 && winCoinsMessage){
					MGUI.ShowMessage(winCoinsMessage, "YOUR WIN", iCoins.ToString() + " COINS", 3f);
				}
			}
		}

		/// <summary>
		/// Only free spin
		/// </summary>		
		void WinSpinsHandler(int spins){
			// True only when spins are won while none are left, i.e. a new free game begins. Spins
			// won during free games leave it false.
			startFreeGame = slotControls.FreeSpins == 0 && spins > 0;
		}

		/// <summary>
		/// Handles WinSpinShowEvent from SlotController.
		/// </summary>
		void WinSpinsShowHandler(int spins){
			// Labels switch before the AvoidShowPreWin check, so they change even when the message
			// is suppressed.
			if(spinButtonText){spinButtonText.gameObject.SetActive(false);}
			if(freeSpinsCountText){freeSpinsCountText.gameObject.SetActive(true);}
			if(freeText){freeText.gameObject.SetActive(true);}
			if(freeSpinsCountText){freeSpinsCountText.gameObject.SetActive(true);}
			if (slotController != null && slotController.AvoidShowPreWin) return;
			
			// When a free game is starting and a start message exists, StartFreeGamesHandler shows
			// that message in place of this one.
			if(!startFreeGame || !startFreeGameMessage){
				if(winSpinsMessage){
					MGUI.ShowMessage(winSpinsMessage, null, spins.ToString(), 3f);
				}
			}
		}
		
		/// <summary>
		/// Handles StartFreeGamesEvent from SlotController
		/// </summary>
		void StartFreeGamesHandler(){
			int spins = slotControls.FreeSpins;
			
			// Start free spins
			if(startFreeGameMessage){
				// Stays up for 60 seconds, against 3 for the other messages.
				MGUI.ShowMessage(startFreeGameMessage, null, spins.ToString(), 60);
			}
		}
		
		/// <summary>
		/// Loose event handler
		/// </summary>
		void LooseEventhandler(){
			
		}
		
		/// <summary>
		/// Start spin event handler
		/// </summary>
		void StartSpinEventHandler(){
		}
		
		/// <summary>
		/// End spin event handler
		/// </summary>
		void EndSpinEventHandler(){
			// if not free spin
			if(slotControls.FreeSpins <= 0){
				// Goes back to the spin label only once free spins are used up.
				if(spinButtonText){spinButtonText.gameObject.SetActive(true);}
				if(freeSpinsCountText){freeSpinsCountText.gameObject.SetActive(false);}
				if(freeText){freeText.gameObject.SetActive(false);}
			}
		}

		/// <summary>
		/// Shows the chest mini game.
		/// </summary>
		public void ShowChestMiniGame() {
			MGUI.ShowPopUp(chestsPrefab);
		}
		
		public TalnoTec.FortuneWheelInstantiator Instantiator;
		public bool autoStartMiniGame = true;
		/// Show drived from FortuneWheel.cs mini game by calling ShowFortuneWheel in SlotEvents.cs on free spins event or bonus event(implement yourself as fit. You can see bonus event examples in this file)
		public void ShowFortuneWheel() {
			// MiniGame can be null after Create. Removing the handler before adding it keeps one
			// subscription across repeated calls.
			Instantiator.Create(autoStartMiniGame);
			if (Instantiator.MiniGame) {
				Instantiator.MiniGame.SetBlocked(autoStartMiniGame, autoStartMiniGame);
				
				Instantiator.SpinResultEvent -= FortuneWheelWinHandler;
				Instantiator.SpinResultEvent += FortuneWheelWinHandler;

				// Only this overload makes the wheel the controller's ActivityObject.
				slotController.ActivityObject = Instantiator.MiniGame.gameObject;
			}
		}
		/// <summary>
		/// Shows the fortune wheel.
		/// </summary>
		public void ShowFortuneWheel(bool autoStart) {
			// Unlike ShowFortuneWheel(), this does not set ActivityObject.
			Instantiator.Create(autoStart);
			if (Instantiator.MiniGame) {
				Instantiator.MiniGame.SetBlocked(autoStart, autoStart);
				
				Instantiator.SpinResultEvent -= FortuneWheelWinHandler;
				Instantiator.SpinResultEvent += FortuneWheelWinHandler;
			}
		}
		private void FortuneWheelWinHandler(int coins,bool isBigWin) {
			MPlayer.AddCoins(coins);
		}

		
		public void Scatter_5() {
			Debug.Log("-------------- Scatter 5 win --------------------");

			// The 100 points added here match the number in the message text.
			MPlayer.AddLevelProgress(100);
			MGUI.ShowMessage("Congratulation!!!", "You have won 100 level experience points!", 3f);
		}

		public void Scatter_4() {
			Debug.Log("-------------- Scatter 4 win --------------------");
		}
		
		public void Bonus_5() {
			Debug.Log("-------------- Bonus 5 win --------------------");
		
			// for example show fortune wheel
			Instantiator.Create(autoStartMiniGame);
			Instantiator.MiniGame.SetBlocked(autoStartMiniGame, autoStartMiniGame);

			Instantiator.SpinResultEvent -= FortuneWheelWinHandler;
			Instantiator.SpinResultEvent += FortuneWheelWinHandler;
		}
		
		public void LineEvent_AAA() {
			Debug.Log("-------------- AAA win --------------------");
		}
	}
} 
