/*
 * Runs the bonus features of a three-reel slot by rolling triggers at the start of each spin and
 * steering the result through the slot's outcome override. At Start, Build reads the reel strips,
 * paylines and icon ids from the SlotController and searches for fixed reel positions that show a
 * Seven line, each guaranteed win pay, and three jackpot icons. OnStartSpin decides what to force
 * and stores it in pendingForce, and GetForcedPositions hands it to the engine when the reels
 * stop. OnEndWinCalc then uses the win result to open, announce or close a round. Flags set in
 * OnStartSpin are consumed in OnEndWinCalc, so each spin needs that order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirelix
{
    // Slot bonus wrapper:
    // - Big Bonus: rolled once per bigBonusOneInN normal spins; the reels are forced to a clean Seven x3 line.
    // - Spin Bonus: rolled once per spinBonusOneInN normal spins; grants spinBonusGames bonus games.
    // - Bonus games: each game is forced to one guaranteed win role picked from rolePays / roleWeights.
    // - Jackpot chance: lottery runs on the last N games of a Big Bonus; 1/X hits and is forced onto the reels.
    //
    // Forcing precomputes a clean (non-wrapping) outcome per role, then hands the engine the
    // reel positions through its ReelOutcomeOverride hook.
    [DisallowMultipleComponent]
    public class SlotBonusController : MonoBehaviour
    {
        // ------------------------------------------------------------------ Public API

        /// <summary>True when the most recent spin rolled a bonus trigger or was played as a bonus game.</summary>
        public bool BigHitThisSpin { get; private set; }

        /// <summary>
        /// Raised from OnEndWinCalc when a round actually opens, which is after the trigger spin
        /// reports a win or after a trigger line lands, not at the moment of the roll.
        /// </summary>
        public event Action<bool> BonusRoundStarted;       // true = Big Bonus, false = Spin Bonus
        /// <summary>
        /// Raised once per Big Bonus, on the first bonus game whose free spin count read at spin
        /// start is below jackpotLastGames; jpChanceAnnounced blocks repeats.
        /// </summary>
        public event Action JackpotChanceStarted;
        /// <summary>
        /// Raised after win calculation, either for a forced jackpot spin that reported a win or,
        /// when announceEngineJackpot is set, when enough jackpot icons are visible.
        /// </summary>
        public event Action JackpotWon;
        /// <summary>
        /// Raised at the start of every spin played while a bonus round is active, before the
        /// jackpot lottery and the role pick.
        /// </summary>
        public event Action BonusGameStarted;

        /// <summary>True when the first two reels show Seven on the same payline.</summary>
        public bool IsBonusReach(int[] positions)
        {
            // Sym reads strips, which are only filled by Build, so this guard returns false before
            // setup and for layouts other than three reels.
            if (!ready || positions == null || positions.Length < 2 || reels != 3 || idSeven < 0) return false;
            foreach (var lineRow in lineRows)
            {
                // Only reels 0 and 1 are checked, using each payline's own row indices; reel 2 is
                // ignored, so two Sevens on any line count.
                if (Sym(0, positions[0], lineRow[0]) == idSeven && Sym(1, positions[1], lineRow[1]) == idSeven) return true;
            }
            return false;
        }

        // ------------------------------------------------------------------ Inspector

        [Header("References")]
        [Tooltip("Owning SlotController. Auto-found on the same GameObject if left empty.")]
        [SerializeField] private SlotController slot;

        /// <summary>
        /// Roll draws Random.Range(0, N) == 0, so 200 gives a 1 in 200 chance on each eligible
        /// normal spin.
        /// </summary>
        [Header("Big Bonus")]
        [Tooltip("Average: Big Bonus triggers once per this many normal spins.")]
        [Min(1)] public int bigBonusOneInN = 200;
        [Tooltip("(未使用) Big Bonus の free spins 数は PAYTABLE の Seven×3 行 (FreeSpins 列) が供給します。二重付与を避けるため本値は付与に使われません。ゲーム数を変えたい場合は paytable の Seven 行 FreeSpins を編集してください。")]
        [Min(1)] public int bonusGames = 10;

        /// <summary>
        /// This is rolled only after the Big Bonus roll misses. With the defaults, the chance per
        /// spin is 0.995 / 250, about 0.4%. Zero or negative values skip the roll.
        /// </summary>
        [Header("Spin Bonus")]
        [Tooltip("Average: Spin Bonus triggers once per this many normal spins. 0 = off.")]
        public int spinBonusOneInN = 250;
        /// <summary>
        /// Added to Controls through AddFreeSpins whenever a Spin Bonus opens, whether it was
        /// rolled or landed.
        /// </summary>
        [Tooltip("Number of guaranteed bonus games granted by a Spin Bonus.")]
        [Min(1)] public int spinBonusGames = 5;

        /// <summary>
        /// The window test is gamesLeft &lt; jackpotLastGames on the free spin count read at spin
        /// start. With 3, the lottery runs when 2, 1 or 0 games remain. With 0, no non-negative
        /// count qualifies.
        /// </summary>
        [Header("Jackpot chance (end of Big Bonus)")]
        [Tooltip("Jackpot lottery runs on each of the last N bonus games.")]
        [Min(0)] public int jackpotLastGames = 3;
        /// <summary>
        /// There is at most one hit per Big Bonus (jpHitThisBB). With 75 and three lottery games,
        /// the chance of a hit in a round is 1 - (74/75)^3, about 3.9%.
        /// </summary>
        [Tooltip("Average: jackpot hits once per this many lottery games. 0 = off.")]
        public int jackpotOneInN = 75;
        /// <summary>
        /// Checked in GetForcedPositions only when nothing is pending. Rolled positions showing at
        /// least jackpotThreshold jackpot icons go to BreakJackpots.
        /// </summary>
        [Tooltip("If ON, the jackpot can ONLY be won during the jackpot chance: natural 3-jackpot landings on normal/free spins are suppressed (one reel nudged off the jackpot).")]
        public bool jackpotOnlyDuringChance = true;
        /// <summary>
        /// Only consulted when the spin was not a forced jackpot and reported a win.
        /// </summary>
        [Tooltip("ON = エンジンが画面上にジャックポット記号×symbolsCount を検出して当選した場合、強制チャンス当選でなくても JackpotWon 演出を発火する。Win Tester の JACKPOT ボタンや自然当選でもバナー演出が出る (テスト確認用)。")]
        public bool announceEngineJackpot = true;

        /// <summary>
        /// Checked in OnEndWinCalc only when no rolled trigger was pending, no round is active and
        /// the spin was not a free spin. It reads the symbols the ray casters show, not the strip
        /// model.
        /// </summary>
        [Header("Result-driven triggers (editor Win Tester / natural landings)")]
        [Tooltip("Also start the bonus when the reels LAND the trigger symbol x3 on a payline, even if it was not rolled (e.g. forced via the editor Win Tester).")]
        public bool resultDrivenTriggers = true;
        /// <summary>
        /// Matched against icon sprite names in Id. A name with no match gives -1, and
        /// LandedSymbolLine then never fires for it.
        /// </summary>
        [Tooltip("Symbol whose 3-of-a-kind landing starts a Big Bonus (default Seven).")]
        public string bigBonusTriggerSymbol = "Seven";
        [Tooltip("Symbol whose 3-of-a-kind landing starts a Spin Bonus (default Bonus). Use a symbol not on the reel strips so it only happens when forced.")]
        public string spinBonusTriggerSymbol = "Bonus";

        /// <summary>
        /// Build maps each pay to precomputed positions. A pay of 6 uses the Cherry pair search,
        /// and 8, 10, 20 and 30 use Cherry, J, Q and K lines through PaySymbol. Other values, or
        /// pays with no clean position, drop out, and duplicates are searched once.
        /// </summary>
        [Header("Guaranteed win roles (must exist in the paytable)")]
        [Tooltip("Possible guaranteed win pays. Valid values: 6, 8, 10, 20, 30.")]
        public int[] rolePays = { 6, 8, 10, 20, 30 };
        /// <summary>
        /// Read in parallel with rolePays. A missing entry weighs 1 and a negative entry counts as
        /// 0. With the defaults and every role found, the total is 100, so pay 6 is picked 28% of
        /// the time.
        /// </summary>
        [Tooltip("Selection weight for each entry in rolePays (same length).")]
        public int[] roleWeights = { 28, 24, 20, 16, 12 };

        /// <summary>
        /// Gates the informational logs only; the warning when Build fails is always written.
        /// </summary>
        [Header("Debug")]
        public bool logEvents = true;

        // ------------------------------------------------------------------ State

        private int idSeven, idK, idQ, idJ, idCherry, idFree, idReplay, idJackpot, idBigTrig, idSpinTrig;
        /// <summary>
        /// Each entry is the reel group's own symbol order list. len comes from reel 0 and is used
        /// as the strip length for every reel.
        /// </summary>
        private List<int>[] strips;
        private int reels, rows, len;
        /// <summary>
        /// One entry per payline, giving for each reel the row index of that line's ray caster.
        /// </summary>
        private List<int[]> lineRows;
        /// <summary>
        /// The same arrays are returned to the engine on every forced spin; they are not copied per
        /// use.
        /// </summary>
        private int[] forcedSeven;
        private int[] forcedJackpot;
        private readonly Dictionary<int, int[]> forcedByPay = new Dictionary<int, int[]>();
        /// <summary>
        /// Stays 3 unless Build finds a JackPot component, in which case its symbolsCount is used,
        /// never below 1.
        /// </summary>
        private int jackpotThreshold = 3;

        /// <summary>
        /// Set only by Build. While false, OnStartSpin rolls nothing and GetForcedPositions returns
        /// null, so the engine keeps its own outcome.
        /// </summary>
        private bool ready;
        /// <summary>
        /// Stays true across bonus games until OnEndWinCalc sees Controls.FreeSpins at or below
        /// zero.
        /// </summary>
        private bool bonusActive;
        private bool bonusIsBig;
        /// <summary>
        /// Mark a trigger rolled on this spin. OnEndWinCalc clears them and opens the round only if
        /// the spin reported a win.
        /// </summary>
        private bool bbStarting, spinStarting;
        /// <summary>
        /// Limits the lottery to one jackpot per Big Bonus; it is reset when a Big Bonus opens.
        /// </summary>
        private bool jpHitThisBB;
        /// <summary>
        /// Links the forced jackpot at spin start to the JackpotWon event after win calculation.
        /// </summary>
        private bool jpForcedThisSpin;
        private bool jpChanceAnnounced;
        /// <summary>
        /// Cleared at every spin start, so a force never carries over to the next spin.
        /// </summary>
        private int[] pendingForce;

        /// <summary>
        /// Returns null while there is no SlotController, and the spin hooks treat that as "do
        /// nothing".
        /// </summary>
        private SlotControls Controls
        {
            get
            {
                if (!slot) return null;
                return slot.controls;
            }
        }

        // ------------------------------------------------------------------ Lifecycle

        private void Awake()
        {
            // Without a SlotController on this object, OnEnable subscribes nothing and the
            // component stays inert.
            if (!slot) slot = GetComponent<SlotController>();
        }

        private void OnEnable()
        {
            if (!slot) slot = GetComponent<SlotController>();
            if (!slot) return;
            slot.StartSpinEvent += OnStartSpin;
            slot.EndWinCalcEvent += OnEndWinCalc;
            // Assigning replaces any override already set on the slot, so only one forcing source
            // is active.
            slot.ReelOutcomeOverride = GetForcedPositions;
        }

        private void OnDisable()
        {
            if (!slot) return;
            slot.StartSpinEvent -= OnStartSpin;
            slot.EndWinCalcEvent -= OnEndWinCalc;
            // The override is cleared only if it still points at this instance's method (delegate
            // equality compares target and method), so an override assigned later by other code is
            // kept.
            if (slot.ReelOutcomeOverride == (Func<int[], int[]>)GetForcedPositions)
                slot.ReelOutcomeOverride = null;
        }

        private void Start()
        {
            // Build runs after every Awake and OnEnable. Spins hooked before then see ready as
            // false.
            Build();
        }

        // ------------------------------------------------------------------ Spin hooks

        private void OnStartSpin()
        {
            // Per-spin state is reset first. AvoidShowPreWin is set true again only when a round
            // opens, so it stays true from then until the next spin start.
            pendingForce = null;
            jpForcedThisSpin = false;
            if (slot != null) slot.AvoidShowPreWin = false;
            if (!ready || Controls == null)
            {
                BigHitThisSpin = false;
                return;
            }

            // Every spin played during a round is a bonus game. It either becomes a jackpot spin
            // or gets one guaranteed role.
            if (bonusActive)
            {
                BigHitThisSpin = true;
                BonusGameStarted?.Invoke();
                int gamesLeft = Controls.FreeSpins;
                if (bonusIsBig)
                {
                    bool chance = gamesLeft < jackpotLastGames;
                    if (chance && !jpChanceAnnounced)
                    {
                        jpChanceAnnounced = true;
                        if (logEvents) UnityEngine.Debug.Log("[Bonus] Jackpot chance phase");
                        JackpotChanceStarted?.Invoke();
                    }
                    // The lottery needs all of these: a Big Bonus, the last-games window, no
                    // jackpot yet this round, a positive rate and precomputed jackpot positions.
                    if (chance && !jpHitThisBB && jackpotOneInN > 0 && forcedJackpot != null && Roll(jackpotOneInN))
                    {
                        jpHitThisBB = true;
                        jpForcedThisSpin = true;
                        pendingForce = forcedJackpot;
                        if (logEvents) UnityEngine.Debug.Log(string.Format("[Bonus] JACKPOT chance HIT (games left={0})", gamesLeft));
                        // Returning here lets the jackpot positions replace the role win for this
                        // game.
                        return;
                    }
                }
                // ready requires at least one found role, so this pick has something to return.
                pendingForce = PickRoleForce();
                return;
            }

            // Free spins outside a bonus round never roll new triggers.
            if (slot.IsFreeSpin || Controls.HasFreeSpin)
            {
                BigHitThisSpin = false;
                return;
            }

            // The Big Bonus is rolled first, so it wins when both rolls would hit.
            if (Roll(bigBonusOneInN))
            {
                bbStarting = true;
                BigHitThisSpin = true;
                // OnEndWinCalc adds no games for a Big Bonus. The round lasts as long as
                // Controls.FreeSpins stays above zero after the Seven line pays.
                pendingForce = forcedSeven;
                if (logEvents) UnityEngine.Debug.Log("[Bonus] BIG BONUS triggered (Seven x3 = 88)");
                return;
            }
            if (spinBonusOneInN > 0 && Roll(spinBonusOneInN))
            {
                spinStarting = true;
                BigHitThisSpin = true;
                // The Spin Bonus trigger spin is itself forced to a role win, so the win check in
                // OnEndWinCalc can pass.
                pendingForce = PickRoleForce();
                if (logEvents) UnityEngine.Debug.Log("[Bonus] SPIN BONUS triggered");
                return;
            }
            BigHitThisSpin = false;
        }

        private void OnEndWinCalc(bool win)
        {
            // The flag is cleared only on a win. Otherwise it stays set until the next OnStartSpin
            // resets it.
            if (jpForcedThisSpin && win)
            {
                jpForcedThisSpin = false;
                if (logEvents) UnityEngine.Debug.Log("[Bonus] JACKPOT won");
                JackpotWon?.Invoke();
            }
            else if (win && announceEngineJackpot && EngineJackpotLanded())
            {
                if (logEvents) UnityEngine.Debug.Log("[Bonus] JACKPOT won (engine-detected on screen)");
                JackpotWon?.Invoke();
            }

            // A rolled trigger returns early, so the result-driven check and the end-of-round
            // check below are skipped on that spin.
            if (bbStarting)
            {
                bbStarting = false;
                // If the trigger spin reports no win, the roll is dropped without opening a round.
                if (win && Controls != null)
                {
                    bonusActive = true;
                    bonusIsBig = true;
                    // Jackpot state is reset so that each new Big Bonus gets its own lottery and
                    // announcement.
                    jpHitThisBB = false;
                    jpChanceAnnounced = false;
                    if (slot != null) slot.AvoidShowPreWin = true;
                    if (logEvents) UnityEngine.Debug.Log("[Bonus] Big Bonus -> free games from paytable (Seven x3 row)");
                    BonusRoundStarted?.Invoke(true);
                }
                return;
            }
            if (spinStarting)
            {
                spinStarting = false;
                if (win && Controls != null)
                {
                    bonusActive = true;
                    bonusIsBig = false;
                    Controls.AddFreeSpins(spinBonusGames);
                    if (slot != null) slot.AvoidShowPreWin = true;
                    if (logEvents) UnityEngine.Debug.Log(string.Format("[Bonus] Spin Bonus -> +{0} bonus games", spinBonusGames));
                    BonusRoundStarted?.Invoke(false);
                }
                return;
            }

            if (resultDrivenTriggers && !bonusActive && Controls != null && slot != null && !slot.IsFreeSpin)
            {
                // The Big trigger is tested first, so a screen with both trigger lines opens a Big
                // Bonus.
                if (LandedSymbolLine(idBigTrig))
                {
                    bonusActive = true;
                    bonusIsBig = true;
                    jpHitThisBB = false;
                    jpChanceAnnounced = false;
                    if (slot != null) slot.AvoidShowPreWin = true;
                    if (logEvents) UnityEngine.Debug.Log("[Bonus] Big Bonus (result-driven: landed " + bigBonusTriggerSymbol + " x3)");
                    BonusRoundStarted?.Invoke(true);
                    return;
                }
                if (LandedSymbolLine(idSpinTrig))
                {
                    bonusActive = true;
                    bonusIsBig = false;
                    // As with the rolled Spin Bonus, the games come from spinBonusGames; the Big
                    // path adds none.
                    Controls.AddFreeSpins(spinBonusGames);
                    if (slot != null) slot.AvoidShowPreWin = true;
                    if (logEvents) UnityEngine.Debug.Log("[Bonus] Spin Bonus (result-driven: landed " + spinBonusTriggerSymbol + " x3)");
                    BonusRoundStarted?.Invoke(false);
                    return;
                }
            }

            // Once no free spins remain after a win calculation, the round closes and the next
            // normal spin can roll triggers again.
            if (bonusActive && Controls != null && Controls.FreeSpins <= 0)
            {
                bonusActive = false;
                if (logEvents) UnityEngine.Debug.Log("[Bonus] bonus round ended");
            }
        }

        // ------------------------------------------------------------------ Forcing

        /// <summary>ReelOutcomeOverride bridge: returns the forced positions for this spin, or null to keep the rolled ones.</summary>
        private int[] GetForcedPositions(int[] rolled)
        {
            // A pending force is returned whatever the engine rolled.
            if (pendingForce != null) return pendingForce;
            if (jackpotOnlyDuringChance && ready && idJackpot >= 0 && rolled != null && rolled.Length == reels)
            {
                // Evaluate counts jackpot icons over every visible cell, not per payline.
                Evaluate(rolled, out _, out _, out int cells);
                if (cells >= jackpotThreshold)
                {
                    if (logEvents) UnityEngine.Debug.Log("[Bonus] natural jackpot suppressed (not during chance)");
                    return BreakJackpots(rolled);
                }
            }
            return null;
        }

        /// <summary>
        /// Works on a copy of the positions. It walks the reels left to right, moving each reel
        /// that shows a jackpot, and stops once the count drops below the threshold. For example,
        /// with a threshold of 3 and one jackpot per reel, only reel 0 moves, the count falls to 2,
        /// and reels 1 and 2 are left alone.
        /// </summary>
        private int[] BreakJackpots(int[] pos)
        {
            var result = (int[])pos.Clone();
            Evaluate(result, out _, out _, out int cells);
            for (int r = 0; r < reels && cells >= jackpotThreshold; r++)
            {
                if (ReelShowsJackpot(r, result[r]))
                {
                    // The reel steps forward one position at a time, wrapping around the strip,
                    // until its window shows no jackpot. If every offset shows one, the reel is
                    // left unchanged.
                    for (int s = 1; s < len; s++)
                    {
                        int next = ((result[r] + s) % len + len) % len;
                        if (!ReelShowsJackpot(r, next)) { result[r] = next; break; }
                    }
                    Evaluate(result, out _, out _, out cells);
                }
            }
            return result;
        }

        private bool ReelShowsJackpot(int reel, int pos)
        {
            // Checks every visible row of the reel at this position.
            for (int r = 0; r < rows; r++) if (Sym(reel, pos, r) == idJackpot) return true;
            return false;
        }

        /// <summary>Picks one forced role, honouring roleWeights.</summary>
        private int[] PickRoleForce()
        {
            // Only roles that Build found contribute weight, so a missing role never wins the
            // draw.
            int total = 0;
            if (rolePays != null)
            {
                for (int i = 0; i < rolePays.Length; i++)
                    if (forcedByPay.ContainsKey(rolePays[i])) total += Weight(i);
            }
            if (total <= 0)
            {
                // When all weights are zero, this falls back to whichever entry the dictionary
                // yields first.
                foreach (var kv in forcedByPay) return kv.Value;
                return null;
            }
            // This is a cumulative subtraction. With the defaults and pick 55: 55 - 28 = 27, 27 -
            // 24 = 3, 3 - 20 = -17, so the pay 10 role is returned.
            int pick = UnityEngine.Random.Range(0, total);
            for (int i = 0; i < rolePays.Length; i++)
            {
                if (forcedByPay.ContainsKey(rolePays[i]))
                {
                    pick -= Weight(i);
                    if (pick < 0) return forcedByPay[rolePays[i]];
                }
            }
            return null;
        }

        private int Weight(int i)
        {
            // A missing weight counts as 1 and a negative one as 0.
            if (roleWeights == null || i >= roleWeights.Length) return 1;
            return Mathf.Max(0, roleWeights[i]);
        }

        private static bool Roll(int oneInN)
        {
            // Random.Range with ints excludes the upper bound, so this is a 1 in N chance. N = 1
            // always hits, and N ≤ 0 never does.
            return oneInN > 0 && UnityEngine.Random.Range(0, oneInN) == 0;
        }

        // ------------------------------------------------------------------ Classification

        private int Sym(int r, int pos, int rc)
        {
            // The last row shows strip[pos], and earlier rows read further ahead, wrapping around.
            // For example, with len 20, rows 3, pos 19 and rc 0, idx = (19 + 2) % 20 = 1.
            int idx = ((pos + (rows - 1 - rc)) % len + len) % len;
            return strips[r][idx];
        }

        /// <summary>Paytable pay / free spins for one line.</summary>
        private int LinePay(int s0, int s1, int s2, out int fs)
        {
            // The pay values are fixed here to match the paytable. Free-Spins and RePlay lines
            // give free spins, not pay.
            fs = 0;
            if (s0 == s1 && s1 == s2)
            {
                if (s0 == idSeven)  return 88;
                if (s0 == idK)      return 30;
                if (s0 == idQ)      return 20;
                if (s0 == idJ)      return 10;
                if (s0 == idCherry) return 8;
                if (s0 == idFree)   { fs = 8; return 0; }
                if (s0 == idReplay) { fs = 1; return 0; }
                return 0;
            }
            // A Cherry pair counts only on reels 0 and 1 with reel 2 not Cherry. A Cherry triple
            // pays 8 instead.
            if (s0 == idCherry && s1 == idCherry && s2 != idCherry) return 6;
            return 0;
        }

        /// <summary>Total pay, free spins and jackpot symbols visible for the given reel positions.</summary>
        private void Evaluate(int[] pos, out int totalPay, out int totalFs, out int jackpotCells)
        {
            totalPay = 0;
            totalFs = 0;
            foreach (var lineRow in lineRows)
            {
                // Only reels 0 to 2 are read for lines, so at least three reels are needed.
                int s0 = Sym(0, pos[0], lineRow[0]), s1 = Sym(1, pos[1], lineRow[1]), s2 = Sym(2, pos[2], lineRow[2]);
                totalPay += LinePay(s0, s1, s2, out int fs); totalFs += fs;
            }
            jackpotCells = 0;
            for (int r = 0; r < reels; r++)
                for (int ri = 0; ri < rows; ri++)
                    if (Sym(r, pos[r], ri) == idJackpot) jackpotCells++;
        }

        private bool LandedSymbolLine(int symId)
        {
            // Reads the symbols the ray casters show after the spin, not the strip model, so
            // landings forced by other tools count too.
            if (symId < 0 || !ready || slot == null || slot.slotGroupsBeh == null) return false;
            foreach (var lineRow in lineRows)
            {
                bool ok = true;
                for (int r = 0; r < reels; r++)
                {
                    var rc = slot.slotGroupsBeh[r].RayCasters;
                    // Any missing caster or symbol disqualifies the whole line.
                    if (rc == null || lineRow[r] >= rc.Length || rc[lineRow[r]] == null) { ok = false; break; }
                    var sym = rc[lineRow[r]].Symbol;
                    if (sym == null || sym.IconID != symId) { ok = false; break; }
                }
                if (ok) return true;
            }
            return false;
        }

        private bool EngineJackpotLanded()
        {
            // Counts matching icons over all casters on screen, skipping null groups, and compares
            // the total with the threshold.
            if (idJackpot < 0 || slot == null || slot.slotGroupsBeh == null) return false;
            int count = 0;
            foreach (var g in slot.slotGroupsBeh)
            {
                var rc = g != null ? g.RayCasters : null;
                if (rc == null) continue;
                foreach (var r in rc)
                    if (r != null && r.Symbol != null && r.Symbol.IconID == idJackpot) count++;
            }
            return count >= jackpotThreshold;
        }

        // ------------------------------------------------------------------ Search

        /// <summary>Finds positions with symbol s x3 on a line and exactly targetPay in total, no free spins, fewer than 3 jackpots.</summary>
        private int[] SearchCleanThree(int s, int targetPay)
        {
            // Brute force over len^3 positions for each payline, so 30-symbol strips mean 27,000
            // checks per line. It returns the first match in line order.
            if (s < 0 || reels != 3) return null;
            int[] p = new int[3];
            foreach (var lineRow in lineRows)
            {
                for (p[0] = 0; p[0] < len; p[0]++)
                    for (p[1] = 0; p[1] < len; p[1]++)
                        for (p[2] = 0; p[2] < len; p[2]++)
                        {
                            if (Sym(0, p[0], lineRow[0]) == s && Sym(1, p[1], lineRow[1]) == s && Sym(2, p[2], lineRow[2]) == s)
                            {
                                Evaluate(p, out int pay, out int fs, out int jp);
                                // Requiring the total to equal targetPay means no other line pays.
                                // The limit is a fixed fewer-than-3 jackpots, because Build reads
                                // jackpotThreshold only after the searches.
                                if (fs == 0 && jp < 3 && pay == targetPay) return new[] { p[0], p[1], p[2] };
                            }
                        }
            }
            return null;
        }

        /// <summary>Finds positions with a Cherry pair (third reel not Cherry) paying exactly 6 in total.</summary>
        private int[] SearchCleanCherrySix()
        {
            // Same search as SearchCleanThree, but for the Cherry pair role. A total of exactly 6
            // rules out any other paying line.
            if (idCherry < 0 || reels != 3) return null;
            int[] p = new int[3];
            foreach (var lineRow in lineRows)
            {
                for (p[0] = 0; p[0] < len; p[0]++)
                    for (p[1] = 0; p[1] < len; p[1]++)
                        for (p[2] = 0; p[2] < len; p[2]++)
                        {
                            if (Sym(0, p[0], lineRow[0]) == idCherry && Sym(1, p[1], lineRow[1]) == idCherry && Sym(2, p[2], lineRow[2]) != idCherry)
                            {
                                Evaluate(p, out int pay, out int fs, out int jp);
                                if (fs == 0 && jp < 3 && pay == 6) return new[] { p[0], p[1], p[2] };
                            }
                        }
            }
            return null;
        }

        /// <summary>Finds positions showing exactly 3 jackpot symbols, preferring ones with no other pay or free spins.</summary>
        private int[] SearchJackpot()
        {
            // Jackpot cells are counted over the whole screen. It prefers a result with no pay and
            // no free spins, and otherwise falls back to the first three-jackpot screen found.
            if (idJackpot < 0 || reels != 3) return null;
            int[] p = new int[3];
            int[] fallback = null;
            for (p[0] = 0; p[0] < len; p[0]++)
                for (p[1] = 0; p[1] < len; p[1]++)
                    for (p[2] = 0; p[2] < len; p[2]++)
                    {
                        Evaluate(p, out int pay, out int fs, out int jp);
                        if (jp == 3)
                        {
                            if (pay == 0 && fs == 0) return new[] { p[0], p[1], p[2] };
                            if (fallback == null) fallback = new[] { p[0], p[1], p[2] };
                        }
                    }
            return fallback;
        }

        // ------------------------------------------------------------------ Build

        private void Build()
        {
            // Returning early leaves ready false, which disables all forcing.
            if (slot == null || slot.slotGroupsBeh == null || slot.slotGroupsBeh.Length == 0) return;
            reels = slot.slotGroupsBeh.Length;
            // rows comes from reel 0's ray casters and is used for every reel.
            rows = slot.slotGroupsBeh[0].RayCasters.Length;

            strips = new List<int>[reels];
            for (int r = 0; r < reels; r++) strips[r] = slot.slotGroupsBeh[r].symbOrder;
            len = strips[0].Count;

            ResolveIcons();
            BuildLineRows();
            // 88 is the Seven line pay in LinePay, so a match has no other win.
            forcedSeven = SearchCleanThree(idSeven, 88);
            forcedByPay.Clear();
            if (rolePays != null)
            {
                foreach (int p in rolePays)
                {
                    if (forcedByPay.ContainsKey(p)) continue;
                    // The search result is only stored when found, so a role with no clean
                    // position is left out of PickRoleForce.
                    int[] sp = p == 6 ? SearchCleanCherrySix() : SearchCleanThree(PaySymbol(p), p);
                    if (sp != null) forcedByPay[p] = sp;
                }
            }
            forcedJackpot = SearchJackpot();

            // Takes the first JackPot component found in the scene, if any, as the source of the
            // symbol count.
            JackPot jp = UnityEngine.Object.FindObjectOfType<JackPot>();
            if (jp != null) jackpotThreshold = Mathf.Max(1, jp.symbolsCount);

            // The Seven force and at least one role are required. A missing jackpot force only
            // disables the lottery.
            ready = forcedSeven != null && forcedByPay.Count > 0;
            if (logEvents)
                UnityEngine.Debug.Log(string.Format("[Bonus] ready={0}  seven={1}  roles={2}  jackpot={3}",
                    ready, forcedSeven != null, forcedByPay.Count, forcedJackpot != null));
            if (!ready) UnityEngine.Debug.LogWarning("[Bonus] could not precompute forced outcomes - check paytable/reel strips.");
        }

        private void ResolveIcons()
        {
            // Each id is an index into slotIcons, which LandedSymbolLine compares with
            // Symbol.IconID. Names with no match become -1.
            idSeven = Id("Seven");
            idK = Id("K");
            idQ = Id("Q");
            idJ = Id("J");
            idCherry = Id("Cherry");
            idFree = Id("Free-Spins");
            idReplay = Id("RePlay");
            idJackpot = Id("Jackpot");
            idBigTrig = Id(bigBonusTriggerSymbol);
            idSpinTrig = Id(spinBonusTriggerSymbol);
        }

        private int Id(string spriteName)
        {
            SlotIcon[] icons = slot.slotIcons;
            if (icons == null) return -1;
            for (int i = 0; i < icons.Length; i++)
            {
                // Null icons or sprites are skipped; the first sprite with a matching name wins.
                if (icons[i] != null && icons[i].iconSprite != null && icons[i].iconSprite.name == spriteName) return i;
            }
            return -1;
        }

        /// <summary>
        /// Links each role pay to the symbol whose triple pays it in LinePay. Pay 6 is handled
        /// separately by the Cherry pair search.
        /// </summary>
        private int PaySymbol(int pay)
        {
            switch (pay)
            {
                case 30: return idK;
                case 20: return idQ;
                case 10: return idJ;
                case 8: return idCherry;
                default: return -1;
            }
        }

        private void BuildLineRows()
        {
            lineRows = new List<int[]>();
            // Includes inactive children. Each line's ray casters are matched by reference against
            // each reel's casters, and a line with too few casters or any unmatched one is
            // skipped.
            foreach (LineBehavior line in slot.GetComponentsInChildren<LineBehavior>(true))
            {
                if (line == null || line.rayCasters == null || line.rayCasters.Length < reels) continue;
                int[] rowIdx = new int[reels];
                bool ok = true;
                for (int r = 0; r < reels; r++)
                {
                    int found = -1;
                    RayCaster[] rc = slot.slotGroupsBeh[r].RayCasters;
                    for (int k = 0; k < rc.Length; k++)
                    {
                        if (rc[k] == line.rayCasters[r]) { found = k; break; }
                    }
                    if (found < 0) { ok = false; break; }
                    rowIdx[r] = found;
                }
                if (ok) lineRows.Add(rowIdx);
            }
        }
    }
}
