using Baccarat.Logic;
using UnityEngine;

namespace Baccarat.Adapters.Fsm
{
    /// <summary>
    /// Dealing Outer state。dealQueue batch submit が LobbyReceiver 経由で DealingFx に流れる演出を
    /// 進める間の局面。inner sub-state 進行を直列実行し、各之 sub event 単位の VFX Bridge / Presenter が
    /// independent に seat anchor / card surface sub-state に作用する structure 認識。
    ///
    /// Inner 進行:
    ///   Cleanup → ShoeIntro → DealInitial → B2Reveal → NaturalCheck → PlayerThirdCheck
    ///           → [PlayerThirdDeal] → BankerThirdCheck → [BankerThirdDeal] → Settle → Complete
    ///
    /// OPTIONAL stage (PlayerThirdDeal / BankerThirdDeal) は WillDraw 判定後 server 提供、
    /// 非 draw 時は deal を skip しその場で即 End を発火させる。
    /// </summary>
    public sealed class DealingOuter : BaccaratOuterStateBase
    {
        internal enum Inner
        {
            Cleanup,
            ShoeIntro,
            DealInitial,
            B2Reveal,
            NaturalCheck,
            PlayerThirdCheck,
            PlayerThirdDeal,
            BankerThirdCheck,
            BankerThirdDeal,
            Settle,
            Complete,
        }
        Inner inner;
        bool playerNatural;
        bool bankerNatural;
        bool playerWillDraw;
        bool bankerWillDraw;

        public override string Name => "Dealing";
        public override RoundPhase Phase => RoundPhase.Dealing;
        public override string CurrentInnerName => inner.ToString();

        public override void Enter(BaccaratPresentationFsm fsm)
        {
            fsm.Publish(new PhaseEnter(RoundPhase.Dealing));
            // Cleanup is passed through immediately, so it is never observed from outside.
            inner = Inner.Cleanup;
            // 表・持続 VFX は round boundary で reset しない (live-service view 原則準拠)。
            inner = Inner.ShoeIntro;
            fsm.Publish(new ShoeIntroBegin());
        }

        public override void OnShoeIntroEnd(BaccaratPresentationFsm fsm)
        {
            if (inner != Inner.ShoeIntro) return;
            inner = Inner.DealInitial;
            fsm.Publish(new DealBegin());
        }

        public override void OnDealCardEnd(BaccaratPresentationFsm fsm, bool isBanker, int cardIdx)
        {
            // Only Banker's second card (index 1) advances the state; other DealCardEnd events are
            // ignored.
            if (inner == Inner.DealInitial && isBanker && cardIdx == 1)
            {
                // Banker 2 枚目 dealt → B2 reveal へ。
                inner = Inner.B2Reveal;
            }
        }

        public override void OnCardFlipEnd(BaccaratPresentationFsm fsm, bool isBanker, int cardIdx)
        {
            // The flip of Banker's second card ends B2Reveal; other flips are ignored.
            if (inner == Inner.B2Reveal && isBanker && cardIdx == 1)
            {
                inner = Inner.NaturalCheck;
                fsm.Publish(new NaturalCheckBegin());
            }
        }

        /// <summary>
        /// Unguarded: this accepts the event in any inner state and jumps to PlayerThirdCheck.
        /// </summary>
        public override void OnNaturalCheckEnd(BaccaratPresentationFsm fsm, bool pNat, bool bNat)
        {
            playerNatural = pNat;
            bankerNatural = bNat;
            inner = Inner.PlayerThirdCheck;
            fsm.Publish(new PlayerThirdCheckBegin());
        }

        public override void OnPlayerThirdCheckEnd(BaccaratPresentationFsm fsm, bool willDraw)
        {
            // A natural on either side forces no draw, whatever the server sent. Example: willDraw
            // true with bNat true gives playerWillDraw false.
            playerWillDraw = willDraw && !playerNatural && !bankerNatural;
            inner = Inner.PlayerThirdDeal;
            fsm.Publish(new PlayerThirdDealBegin(skipDeal: !playerWillDraw));
            if (!playerWillDraw)
            {
                // skip 時は CurrentOuter が deal Sequence を生成しないため End も直接発火。
                fsm.Publish(new PlayerThirdDealEnd());
            }
        }

        public override void OnPlayerThirdDealEnd(BaccaratPresentationFsm fsm)
        {
            if (inner != Inner.PlayerThirdDeal) return;
            inner = Inner.BankerThirdCheck;
            fsm.Publish(new BankerThirdCheckBegin());
        }

        public override void OnBankerThirdCheckEnd(BaccaratPresentationFsm fsm, bool willDraw)
        {
            // The same natural override applies to the banker draw.
            bankerWillDraw = willDraw && !playerNatural && !bankerNatural;
            inner = Inner.BankerThirdDeal;
            fsm.Publish(new BankerThirdDealBegin(skipDeal: !bankerWillDraw));
            if (!bankerWillDraw)
            {
                // Self-published End, mirroring the player skip path.
                fsm.Publish(new BankerThirdDealEnd());
            }
        }

        public override void OnBankerThirdDealEnd(BaccaratPresentationFsm fsm)
        {
            if (inner != Inner.BankerThirdDeal) return;
            inner = Inner.Settle;
            fsm.Publish(new SettleBegin());
        }

        public override void OnSettleEnd(BaccaratPresentationFsm fsm, int pTotal, int bTotal, WinningSide side)
        {
            if (inner != Inner.Settle) return;
            inner = Inner.Complete;
            fsm.Publish(new DealEnd());
        }

        public override void Exit(BaccaratPresentationFsm fsm)
        {
            fsm.Publish(new PhaseExit(RoundPhase.Dealing));
        }

        public override void ForceComplete(BaccaratPresentationFsm fsm)
        {
            switch (inner)
            {
                case Inner.ShoeIntro:         fsm.Publish(new ShoeIntroEnd());                goto case Inner.DealInitial;
                // For DealInitial, the flip begin is synthesized because no DealCardEnd follows.
                case Inner.DealInitial:       fsm.Publish(new CardFlipBegin(true, 1));        goto case Inner.B2Reveal;
                case Inner.B2Reveal:          fsm.Publish(new CardFlipEnd(true, 1));          goto case Inner.NaturalCheck;
                case Inner.NaturalCheck:      fsm.Publish(new NaturalCheckEnd(false, false)); goto case Inner.PlayerThirdCheck;
                case Inner.PlayerThirdCheck:  fsm.Publish(new PlayerThirdCheckEnd(false));    goto case Inner.PlayerThirdDeal;
                case Inner.PlayerThirdDeal:   fsm.Publish(new PlayerThirdDealEnd());          goto case Inner.BankerThirdCheck;
                case Inner.BankerThirdCheck:  fsm.Publish(new BankerThirdCheckEnd(false));    goto case Inner.BankerThirdDeal;
                case Inner.BankerThirdDeal:   fsm.Publish(new BankerThirdDealEnd());          goto case Inner.Settle;
                // Settle is forced with placeholder totals 0/0 and Player as the winner. DealEnd is
                // published here only when the SettleEnd handler has not already reached Complete and published it.
                case Inner.Settle:            fsm.Publish(new SettleEnd(0, 0, WinningSide.Player)); if (inner != Inner.Complete) fsm.Publish(new DealEnd()); break;
                default: break;
            }
            inner = Inner.Complete;
        }
    }
}
