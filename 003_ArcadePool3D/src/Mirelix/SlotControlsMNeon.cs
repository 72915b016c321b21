/*
 * Fills the slot machine's text displays: balance, win amount, line bet, total bet, selected
 * lines, free spins and auto-spin counts. SlotController calls StartAdd in place of Awake; it
 * builds tweens for the balance and win texts and subscribes the auto-spin counter display.
 * SlotController also calls OnValidateAdd to keep the auto-spin limits in range. The base class
 * then calls the Refresh and Change overrides. Balance and win changes animate through the tweens,
 * while the other values are written straight into their texts after a check that the text field
 * is assigned.
 */
using UnityEngine;
using System;
using TalnoTec;
using TMPro;

namespace Mirelix{
	public class SlotControlsMNeon : SlotControls{

		/// <summary>
		/// This field is private and not marked SerializeField, so Unity does not serialize it and
		/// it stays true unless code changes it.
		/// </summary>
		[Tooltip("Check if you want to play auto all free spins")]
		bool autoPlayFreeSpins = true;
		
		/// <summary>
		/// Starts at int.MaxValue. OnValidateAdd raises it to at least 1 and caps it at
		/// maxAutoSpins.
		/// </summary>
		[Tooltip("Default auto spins count, min = 1")]
		int defAutoSpins = int.MaxValue;
		
		[Tooltip("Max value of auto spins, min = 1")]
		int maxAutoSpins = int.MaxValue;
		
		[Header("OUTPUT:")]
		[SerializeField] TMP_Text LineBetSumText;
		[SerializeField] TMP_Text TotalBetSumText;
		[SerializeField] TMP_Text LinesCountText;	
		[SerializeField] TMP_Text FreeSpinCountText;
		[SerializeField] TMP_Text AutoSpinsCountText;
		[SerializeField] TMP_Text balanceAmountText;
		[SerializeField] TMP_Text WinAmountText;
		[SerializeField] string totalBetFieldPrefix = "";
		[SerializeField] string freeSpinsCountPrefix = "";

		// This method called from SlotController. It is Unity Awake() replacement
		public override void StartAdd(){
			 if(balanceAmountText){
			 	// The tween starts from the player's current coins. Its callback checks that this
			 	// component and the text still exist, because it may run after they are destroyed.
			 	// It shows "0" for any value of zero or less.
			 	balanceTween = new TweenLongValue( balanceAmountText.gameObject, MPlayer.Coins, 1f, 2f, true, (b) => {if(this && balanceAmountText){balanceAmountText.text = b > 0? b.ToString(CoinsFormat):"0";}});
			}
	
			if(WinAmountText){
				winCoinsTween = new TweenLongValue( WinAmountText.gameObject, 0L, 0.5f, 2f, true, (w) => {if(this && WinAmountText){WinAmountText.text = w > 0? w.ToString(CoinsFormat):"0";}});
			}	
			
			// Shows the first argument over the second; for example, (3, 10) displays "3/10".
			ChangeAutoSpinsCounterEvent += (r, i) => {if(this && AutoSpinsCountText){ AutoSpinsCountText.text = r.ToString() + "/" + i.ToString();}};
		}
		
		public override bool AutoPlayFreeSpins {
			get {
				return autoPlayFreeSpins;
			}
		}
		
		public override int DefAutoSpins {
			get {
				return defAutoSpins;
			}
		}

		public override int MaxAutoSpins {
			get {
				return maxAutoSpins;
			}
		}

		// This method called from SlotController. It is Unity OnDestroy() replacement.
		public override void OnDestroyAdd(){
									
		}
		
		// This method called from SlotController OnValidate() replacement.
		public override void OnValidateAdd(){
			// Max is raised first, so the later Min can never push def below 1. Example: max 0
			// with def 5 becomes 1 and 1; max 10 with def 50 gives def 10.
			maxAutoSpins = Math.Max(1, maxAutoSpins);
			defAutoSpins = Math.Max(1, defAutoSpins);
			defAutoSpins = Math.Min(defAutoSpins, maxAutoSpins);
		}

		/// <summary>
		/// Refreshes the balance.
		/// </summary>
		protected override void RefreshBalance () {
			if(MPlayer && balanceAmountText){balanceAmountText.text = MPlayer.Coins.ToString(CoinsFormat);}
		}

		/// <summary>
		/// Refreshes the line bet.
		/// </summary>
		protected override void RefreshBetLines () {
			if(MPlayer){
				if(LineBetSumText){LineBetSumText.text = LineBet.ToString();}
				if(TotalBetSumText){TotalBetSumText.text = totalBetFieldPrefix + TotalBet.ToString();}
				if(LinesCountText){LinesCountText.text = SelectedLinesCount.ToString();}
			}
		}
		
		/// <summary>
		/// Refreshes the spins.
		/// </summary>
		protected override void RefreshSpins () {
			// Shows counter/total, such as "2/10". The free-spin text uses the prefix and falls
			// back to "0" when the count is zero or negative.
			if(AutoSpinsCountText){AutoSpinsCountText.text = AutoSpinsCounter.ToString() + "/" + AutoSpinCount.ToString();}
			if(FreeSpinCountText){FreeSpinCountText.text = FreeSpins > 0 ? freeSpinsCountPrefix + FreeSpins.ToString() : freeSpinsCountPrefix + "0";}
		}

		/// <summary>
		/// Refreshes the win coins.
		/// </summary>
		protected override void RefreshWinCoins () {
			// Always writes "0", whatever the current win is.
			if(WinAmountText){WinAmountText.text = (0).ToString();}
		}
		
		/// <summary>
		/// Change free spins
		/// </summary>
		protected override void ChangeFreeSpinsHandler (int newFreeSpinsCount){
			if(this && FreeSpinCountText){	FreeSpinCountText.text = newFreeSpinsCount > 0 ? freeSpinsCountPrefix + newFreeSpinsCount.ToString() : freeSpinsCountPrefix + "0";	}//free_spins_label
		}
		
		/// <summary>
		/// Change auto spins
		/// </summary>
		protected override void ChangeAutoSpinsHandler(int newAutoSpinsCount){
			// Writes only the new count, not the counter/total form used by RefreshSpins and the
			// counter event.
			if (this && AutoSpinsCountText) { AutoSpinsCountText.text = newAutoSpinsCount.ToString();}
		}

		/// <summary>
		/// Change total bet
		/// </summary>		
		protected override void ChangeTotalBetHandler (long newTotalBet) {
			// Shows the TotalBet property, not the newTotalBet argument.
			if(this && TotalBetSumText){TotalBetSumText.text = totalBetFieldPrefix + TotalBet.ToString();	}
		}

		/// <summary>
		/// Change line bet
		/// </summary>
		protected override void ChangeLineBetHandler (long newLineBet) {
			if(this && LineBetSumText){LineBetSumText.text = newLineBet.ToString();	}
		}
		
		/// <summary>
		/// Change selected lines count
		/// </summary>
		protected override void ChangeSelectedLinesHandler(int newCount, bool burn){
			if(this && LinesCountText){LinesCountText.text = newCount.ToString();}
		}
		
		/// <summary>
		/// Change balance
		/// </summary>
		protected override void ChangeBalanceHandler (long newBalance) {
			// balance.var
			if(balanceTween != null){
				// The tween's callback does the formatting. The else branch writes directly only
				// when no balance text existed at StartAdd.
				balanceTween.Tween(newBalance, 100L);
			}
			else{
				if(balanceAmountText){balanceAmountText.text = newBalance > 0? newBalance.ToString(CoinsFormat):"0";}
			}			
		}
		
		/// <summary>
		/// Load balance
		/// </summary>		
		protected override void LoadBalanceHandler (long newBalance) {
			// balance.var
			if(balanceAmountText){balanceAmountText.text = newBalance > 0? newBalance.ToString(CoinsFormat):"0";}			
		}

		/// <summary>
		/// Change win coins
		/// </summary>
		protected override void ChangeWinCoinsHandler(long newCount){
			if(winCoinsTween != null){
				// If the win text was missing at StartAdd there is no tween, and the change does
				// not reach the display.
				winCoinsTween.Tween(newCount, 100L);
			}
		}
	}
}
