using System;
using System.Collections.Generic;
using FenmeLia.Shared.Views;
using MoreMountains.Feedbacks;
using Poker.Adapters;
using Poker.Logic;
using Poker.Settings;
using UnityEngine;

namespace Poker.Views
{
    // ============================================================
    //  PokerBadgeSpawner
    //  - PokerCueBus / event bus で発火した cue を受け、対応 badge prefab を
    //    対象 seat の中央カード配下 (またはテーブル中央) に spawn する。
    //  - デフォルトは MM Feedbacks prefab (= 演出担当が編集) を別 GO として
    //    Instantiate する設計。Badge 内部で再生するだけで PokerBadgeSpawner
    //    側はフレームワーク配管のみの責務。
    //  - prefab は Inspector で Cue ごとに割り当てる。
    // ============================================================
    public sealed class PokerBadgeSpawner : MonoBehaviour
    {
        // ============================================================
        //  BadgeAnchor
        //  - どの seat に badge を出すかの種別 (演出側で選ぶ)。
        //  - PokerGame.Session の状態 (WinnerSeats / CurrentActor / MySeatIndex) を
        //    runtime に解決して badge spawn する。
        //  - PhysicalSeat → SeatView 変換は ResolveSeatView() で内部実施。
        // ============================================================
        public enum BadgeAnchor
        {
            WinnerSeats,        // Session.WinnerSeats の全員 (split pot では複数)
            /// <summary>
            /// Folded players are excluded, and a player not marked folded counts as a loser even
            /// if they are absent from the winner list for some other reason.
            /// </summary>
            LoserSeats,         // Session.WinnerSeats に含まれず、fold していない seat 全員
            AllShowdownSeats,   // 自分 + remote のうち !Folded の全員 (showdown 参加者)
            CurrentActorSeat,   // Session.CurrentActor (現在手番、showdown 以外の cue で使う)
            SelfSeat,           // 自分 (Session.MySeatIndex)
            TableCenter,        // テーブル中央固定 (tableCenter Transform の世界座標、seat 非依存)
            /// <summary>
            /// Spawns nothing when there is only one winner.
            /// </summary>
            SplitPotWinners,    // Session.WinnerSeats の要素数が 2 名以上 (= split pot 発生) のときのみ全員。1 名勝者なら spawn skip。
        }

        /// <summary>
        /// One Inspector row mapping a cue to a prefab and anchor; bindings with a null prefab are
        /// ignored when the map is built.
        /// </summary>
        [Serializable]
        public struct BadgeBinding
        {
            public PokerCueBus.Cue cue;
            public GameObject badgePrefab;       // MM Feedbacks prefab (auto play)
            public BadgeAnchor anchor;
            [Tooltip("badge を spawn する Y オフセット (anchor からの)")]
            public float yOffset;
            [Tooltip("自動破棄までの秒数 (0 = 自動破棄しない、Badge prefab 側で寿命管理)。\n一般値: Start=1.5, Win/Lose=2.5, Thinking=9.5 (= decision 10s−0.5s margin), Rank=3.0")]
            public float lifetimeSeconds;

            [Tooltip("true: 同 cue で前回 spawn した badge を destroy してから新規 spawn (例: Thinking は currentActor が変わるたびに 1 個だけ)。\nfalse: 重複 spawn を許可。デフォルト false。")]
            public bool singletonPerCue;
        }

        [Header("Wiring")]
        [SerializeField] private PokerCueBus cueBus;
        [SerializeField] private Transform tableCenter;
        [Tooltip("UI 上の seat panel 真上に badge を出すための参照。null の時は 3D seat anchor を fallback として使う。")]
        [SerializeField] private PokerTableView tableView;
        [SerializeField] private PokerHandView[] seats = new PokerHandView[6];
        [Tooltip("UI seat panel 上方向への screen pixel offset (badge を panel から離す距離)")]
        [SerializeField] private float uiBadgeScreenYOffset = 36f;
        [Tooltip("Camera からの depth (m)。badge の見た目サイズ調整用 (小さくすると大きく見える)")]
        [SerializeField] private float uiBadgeCameraDepth = 1f;

        [Tooltip("Badge の世界スケール倍率 (prefab 既定 → ×scaleMultiplier)。badge は元来 0.05 SpriteRenderer など微小 scale なので大きめにする。\n推奨値 2.0〜3.0。大きすぎると particle burst で画面が真っ白になる。")]
        [SerializeField] private float badgeScaleMultiplier = 2.5f;

        [Tooltip("true: spawn 時に camera 方向に rotation を向ける (billboard 化)。3D badge の text/sprite を読めるようにするため。")]
        [SerializeField] private bool faceCameraOnSpawn = true;

        [Header("Hand rank dispatch (showdown 専用)")]
        [Tooltip("ShowdownReveal cue で各非 fold seat の HandRank に対応する badge を出すための配列。\nindex 順: 0=HighCard, 1=Pair, 2=TwoPair, 3=ThreeOfAKind, 4=Straight,\n5=Flush, 6=FullHouse, 7=FourOfAKind, 8=StraightFlush, 9=RoyalFlush。\n未設定 (null) の rank は spawn skip。")]
        [SerializeField] private GameObject[] rankBadges = new GameObject[10];
        [Tooltip("Rank badge の Y オフセット (seat 位置からの)")]
        [SerializeField] private float rankBadgeYOffset = 0.45f;
        [Tooltip("Rank badge の自動破棄秒数 (役発表は長めに見せる)")]
        [SerializeField] private float rankBadgeLifetime = 3f;

        [Header("Cue → Badge dispatch")]
        [Tooltip("演出担当が編集する領域。cue を keying して該当 prefab を選択 anchor に spawn する。")]
        [SerializeField] private BadgeBinding[] bindings;

        [Header("Phase Announcement Badges (State/ folder)")]
        [Tooltip("PokerTableCanvas 中央に出る phase アナウンス badge。\nPhaseEnter/RoundBegin 等の event で自動 spawn。前回 spawn 済 badge は新 spawn 時に sweep される (singleton)。")]
        [SerializeField] private PokerTableView tableViewForPhaseBadge;
        [Tooltip("ラウンド開始時 (StartIntroBegin event = Sequencer 駆動)。Badge_Start を割り当てる想定。")]
        [SerializeField] private GameObject phaseBadgeRoundStart;
        [Tooltip("Draw phase 突入時 (CardSelectIntroBegin event = Sequencer 駆動)。Badge_CardSelect を割り当てる想定。")]
        [SerializeField] private GameObject phaseBadgeDrawStart;
        [Tooltip("Bet phase 突入時 (BetTimeIntroBegin event = Sequencer 駆動)。Badge_BetTime を割り当てる想定。")]
        [SerializeField] private GameObject phaseBadgeBetStart;
        [Tooltip("Bet 完了 → Showdown 開始時 (DuelBadgeBegin event = Sequencer 駆動)。Badge_Duel を割り当てる想定。")]
        [SerializeField] private GameObject phaseBadgeDuel;
        [Tooltip("Showdown 結果確定後 (HandRankRevealBegin event = Sequencer 駆動)。Badge_Result 等を中央に出したい場合に割り当て。\n★ ユーザー仕様 (2026-05-22): 結果用 result プレファブはオミットするため null のままで OK。\n  seat ごとの役名 badge (= rank badge array) は別経路 (ShowdownReveal cue) で spawn される。")]
        [SerializeField] private GameObject phaseBadgeShowdown;
        [Tooltip("Phase アナウンス badge の自動破棄秒数 (共通)。0 以下なら destroy しない。")]
        [SerializeField] private float phaseBadgeLifetime = 1.8f;
        [Tooltip("Start / CardSelect / BetTime / Duel の phase badge spawn 時に振らせるカメラ。\n未割当時はシェイクなし。HandRankReveal は対象外。")]
        [SerializeField] private SimpleCameraShake phaseBadgeCameraShake;
        [Tooltip("Phase badge spawn からカメラシェイク発火までのディレイ秒数 (Start / CardSelect / BetTime / Duel 共通)。\n0 なら即時発火。badge 出現演出の頭にぶつからないよう少し遅らせたい時に使う (推奨 0.15-0.3)。")]
        [SerializeField] private float phaseBadgeCameraShakeDelaySec = 0.2f;

        [Tooltip("★ 2026-05-26 追加: cue 駆動 badge (Win/Lose/Push/Thinking 等 = Inspector の Bindings 配列)\nが spawn される時にもカメラを揺らすか。デフォルト true。\nphaseBadgeCameraShake / phaseBadgeCameraShakeDelaySec を流用する。")]
        [SerializeField] private bool shakeOnCueBadge = true;

        /// <summary>
        /// Tracks only the most recent phase badge so the next one can replace it.
        /// </summary>
        private GameObject _activePhaseBadge;

        private IGameSession session;
        private PokerRoundDirector director;
        private Dictionary<PokerCueBus.Cue, List<BadgeBinding>> map;
        /// <summary>
        /// Shared buffer returned by ResolveSpawnSeats; its contents are valid only until the next
        /// call.
        /// </summary>
        private readonly List<int> reusableSeats = new List<int>(8);
        // Bind(bus) で取得した subscription handle と bound した bus 参照を保持する。
        private PokerEventBus eventBus;
        private readonly List<IDisposable> busSubscriptions = new List<IDisposable>(16);

        // Cue 単位の singleton spawn 追跡。singletonPerCue=true な binding で spawn した
        // GameObject を記録し、同 cue で次に spawn する時に前回分を破棄対象として扱う。
        // 想定用途: Thinking badge を currentActor 切替ごとに 1 個のみに保つ。
        private readonly Dictionary<PokerCueBus.Cue, List<GameObject>> singletonInstances
            = new Dictionary<PokerCueBus.Cue, List<GameObject>>();

        private void OnCue(PokerCueBus.Cue cue)
        {
            // Rebuilt lazily in case a cue arrives before Awake has run; Awake normally builds the
            // map first.
            if (map == null) RebuildMap();

            // Rank badges are spawned before any bindings for the same cue, independent of whether
            // a ShowdownReveal binding exists.
            if (cue == PokerCueBus.Cue.ShowdownReveal)
            {
                SpawnRankBadgesForShowdown();
            }

            if (map != null && map.TryGetValue(cue, out var list))
            {
                foreach (var b in list) SpawnBadge(b);
            }
        }

        private void SpawnBadge(BadgeBinding b)
        {
            if (b.badgePrefab == null) return;

            // singleton 型 binding は同 cue の前回分を先に destroy する (Thinking 等を最新 1 個だけに保つ)。
            // scene 内の同名 clone を全て破棄し、singletonInstances の記録をリセットする。
            if (b.singletonPerCue)
            {
                string expectedName = b.badgePrefab.name + "(Clone)";
                // Scans every GameObject in the scene on each singleton spawn, so the cost grows
                // with scene size; the None sort mode skips ordering because order does not matter
                // for a destroy pass.
                var sceneObjects = FindObjectsByType<GameObject>(FindObjectsSortMode.None);
                for (int i = 0; i < sceneObjects.Length; i++)
                {
                    var go = sceneObjects[i];
                    if (go == null) continue;
                    // Matching is by name only: every scene object called "<prefab name>(Clone)"
                    // is destroyed, including clones spawned under other cues, by other spawners,
                    // or left over from earlier rounds. Renaming a spawned badge exempts it from
                    // this sweep.
                    if (go.name == expectedName) Destroy(go);
                }
                if (singletonInstances.TryGetValue(b.cue, out var prev))
                {
                    // The list is cleared but never read back for destruction; the name sweep
                    // above is what actually removes previous instances, so this record only grows
                    // between sweeps.
                    prev.Clear();
                }
            }

            bool spawnedAny = false;
            if (b.anchor == BadgeAnchor.TableCenter)
            {
                // Runtime で解決: tableCenter Transform の世界座標。seat-independent。
                spawnedAny = SpawnBadgeAtTableCenter(b);
            }
            else
            {
                // ResolveSpawnSeats returns the shared reusableSeats buffer, so nothing inside
                // this loop may call it again or the list being enumerated would be cleared and
                // modified mid-iteration.
                foreach (int physSeat in ResolveSpawnSeats(b.anchor))
                {
                    // seat の中央カード配下へ spawn する。
                    GameObject spawned = SpawnBadgeOnCenterCard(b.badgePrefab, physSeat);
                    if (spawned != null)
                    {
                        spawnedAny = true;
                        if (b.lifetimeSeconds > 0f) Destroy(spawned, b.lifetimeSeconds);
                        // spawn 後に singleton 管理用 list にも記録しておく
                        if (b.singletonPerCue)
                        {
                            if (!singletonInstances.TryGetValue(b.cue, out var lst))
                            {
                                lst = new List<GameObject>(2);
                                singletonInstances[b.cue] = lst;
                            }
                            lst.Add(spawned);
                        }
                    }
                }
            }

            // Cue 駆動 badge spawn (Win / Lose / Push / Thinking 等) の際にもカメラを振らせる。
            // - Spawned が 1 個以上成功したときのみ発火 (空 spawn 時は誤発火を避ける)。
            // - 既存の phaseBadgeCameraShakeDelaySec を共通利用。
            if (spawnedAny && shakeOnCueBadge)
            {
                TryShakeBadgeCamera();
            }
        }

        // ------------------------------------------------------------
        //  SpawnBadgeAtTableCenter
        //   - BadgeAnchor.TableCenter 専用の spawn 経路。
        //   - tableCenter Transform の世界座標に Y オフセットを加えて spawn する。
        //   - lifetime / singleton 追跡もここで行い、spawn 成否を返す。
        // ------------------------------------------------------------
        private bool SpawnBadgeAtTableCenter(BadgeBinding b)
        {
            if (tableCenter == null) return false;

            Vector3 spawnPos = tableCenter.position + new Vector3(0f, b.yOffset, 0f);
            Quaternion spawnRot = Quaternion.identity;

            // billboard 化: badge を読めるよう、camera 方向を向くように回転する。
            var cam = Camera.main;
            if (faceCameraOnSpawn && cam != null)
            {
                Vector3 toCam = spawnPos - cam.transform.position;
                // Guards LookRotation against a near-zero vector when the camera sits at the spawn
                // point (within 0.01 units); the badge then keeps identity rotation.
                if (toCam.sqrMagnitude > 1e-4f)
                {
                    spawnRot = Quaternion.LookRotation(toCam, Vector3.up);
                }
            }

            // FeedbackGate 経由で spawn。null が返った場合は spawn skip。
            GameObject spawned = FeedbackGate.PlayPrefab(b.badgePrefab, spawnPos, spawnRot, parent: null, autoPlayMMF: false);
            if (spawned == null) return false;

            // Skips scaling when the multiplier is non-positive or within 0.001 of 1, so a zero or
            // negative value never collapses or flips the badge. Example: a prefab scale of 0.05
            // times 2.5 gives 0.125.
            if (badgeScaleMultiplier > 0f && System.Math.Abs(badgeScaleMultiplier - 1f) > 0.001f)
            {
                spawned.transform.localScale *= badgeScaleMultiplier;
            }

            if (b.lifetimeSeconds > 0f) Destroy(spawned, b.lifetimeSeconds);
            if (b.singletonPerCue)
            {
                if (!singletonInstances.TryGetValue(b.cue, out var lst))
                {
                    lst = new List<GameObject>(2);
                    singletonInstances[b.cue] = lst;
                }
                lst.Add(spawned);
            }

            return true;
        }

        // ------------------------------------------------------------
        //  ResolveSpawnSeats
        //  - anchor 種別に応じて runtime に spawn 対象の physical seat リストを返す。
        //  - Session の状態 (WinnerSeats / CurrentActor / MySeatIndex / OtherPlayers) から引く。
        //  - 戻り値の List は内部バッファを使い回す (呼び出しごとに Clear される)。
        // ------------------------------------------------------------
        private List<int> ResolveSpawnSeats(BadgeAnchor anchor)
        {
            reusableSeats.Clear();
            if (session == null) return reusableSeats;

            switch (anchor)
            {
                case BadgeAnchor.SelfSeat:
                    // Added without a range check; a negative MySeatIndex is rejected later by
                    // ResolveSeatView.
                    reusableSeats.Add(session.MySeatIndex);
                    break;

                case BadgeAnchor.CurrentActorSeat:
                    // A negative CurrentActor means no one is acting, so no badge is spawned.
                    if (session.CurrentActor >= 0)
                        reusableSeats.Add(session.CurrentActor);
                    break;

                case BadgeAnchor.WinnerSeats:
                    if (session.WinnerSeats != null)
                        foreach (int w in session.WinnerSeats) reusableSeats.Add(w);
                    break;

                case BadgeAnchor.SplitPotWinners:
                    // 勝者 1 名のときは skip (= 0 名 spawn)、2 名以上のときのみ全員に出す。
                    if (session.WinnerSeats != null && session.WinnerSeats.Count >= 2)
                    {
                        foreach (int w in session.WinnerSeats) reusableSeats.Add(w);
                    }
                    break;

                case BadgeAnchor.LoserSeats:
                    if (session.WinnerSeats != null)
                    {
                        // A set is rebuilt per call so that duplicate winner entries and
                        // membership checks stay cheap; only seats that are neither winners nor
                        // folded count as losers, so an empty winner list makes every active seat
                        // a loser.
                        var winnerSet = new HashSet<int>();
                        foreach (int w in session.WinnerSeats) winnerSet.Add(w);

                        // 勝者でなく、Folded でもなければ loser 対象
                        if (!winnerSet.Contains(session.MySeatIndex) && !session.Folded)
                            reusableSeats.Add(session.MySeatIndex);

                        foreach (var rv in session.OtherPlayers)
                        {
                            if (!winnerSet.Contains(rv.SeatIndex) && !rv.Folded)
                                reusableSeats.Add(rv.SeatIndex);
                        }
                    }
                    break;

                case BadgeAnchor.AllShowdownSeats:
                    if (!session.Folded) reusableSeats.Add(session.MySeatIndex);
                    foreach (var rv in session.OtherPlayers)
                    {
                        if (!rv.Folded) reusableSeats.Add(rv.SeatIndex);
                    }
                    break;
            }

            return reusableSeats;
        }

        // ------------------------------------------------------------
        //  SpawnPhaseBadge — Phase アナウンス badge の spawn + 前回 sweep
        //  - prefab を Canvas 中央に Instantiate する。
        //  - tableViewForPhaseBadge (= PokerTableView) の HostCanvas を親にする。
        //  - 前回 spawn 済 badge があれば先に Destroy (singleton 制約)。
        //  - lifetime 後に自動 destroy。
        // ------------------------------------------------------------
        private void SpawnPhaseBadge(GameObject prefab)
        {
            SpawnPhaseBadge(prefab, lifetimeSec: -1f, shouldShakeCamera: false);
        }

        private void SpawnPhaseBadge(GameObject prefab, float lifetimeSec)
        {
            SpawnPhaseBadge(prefab, lifetimeSec, shouldShakeCamera: false);
        }

        private void SpawnPhaseBadge(GameObject prefab, float lifetimeSec, bool shouldShakeCamera)
        {
            if (prefab == null) return;
            // With the gate disabled no phase badge is created at all, whereas center-card badges
            // are still instantiated and merely not played.
            if (!FeedbackGate.IsEnabled) return;

            // tableViewForPhaseBadge → tableView の順に参照し、どちらも無ければ scene から検索してキャッシュする。
            PokerTableView target = tableViewForPhaseBadge != null ? tableViewForPhaseBadge : tableView;
            if (target == null)
            {
                target = FindAnyObjectByType<PokerTableView>();
                if (target != null) tableViewForPhaseBadge = target;
            }
            if (target == null || target.HostCanvas == null)
            {
                return;
            }

            // 次の phase badge spawn 前に前 instance を destroy し、画面上に 1 件だけ存在させる。
            if (_activePhaseBadge != null)
            {
                Debug.Log($"[BadgeSpawner] phase badge SWEEP DESTROY (singleton): {_activePhaseBadge.name}");
                Destroy(_activePhaseBadge);
            }

            // HostCanvas 直下に spawn する。
            Transform spawnParent = target.HostCanvas.transform;

            // worldPositionStays false keeps the prefab's local values so the canvas-centre reset
            // below is relative to HostCanvas.
            GameObject spawned = UnityEngine.Object.Instantiate(prefab, spawnParent, worldPositionStays: false);
            if (spawned == null) return;
            _activePhaseBadge = spawned;
            Debug.Log($"[BadgeSpawner] phase badge INSTANTIATE: prefab='{prefab.name}' parent='{spawnParent.name}' lifetime={lifetimeSec:F2}s");

            // 中央配置 (Canvas 中央 0,0 を center-pivot の RectTransform で固定)
            var rect = spawned.transform as RectTransform;
            if (rect != null)
            {
                rect.anchorMin = new Vector2(0.5f, 0.5f);
                rect.anchorMax = new Vector2(0.5f, 0.5f);
                rect.pivot = new Vector2(0.5f, 0.5f);
                rect.anchoredPosition = Vector2.zero;
                rect.localRotation = Quaternion.identity;
                rect.localScale = Vector3.one;
            }
            else
            {
                spawned.transform.localPosition = Vector3.zero;
                spawned.transform.localRotation = Quaternion.identity;
                spawned.transform.localScale = Vector3.one;
            }

            // MMF feedback 再生
            var mmf = spawned.GetComponent<MMF_Player>();
            // Phase badges play through FeedbackGate, while center-card badges call PlayFeedbacks
            // directly when the gate is enabled.
            if (mmf != null) FenmeLia.Shared.Views.FeedbackGate.PlayKeepingVisuals(mmf);

            // phase card 開始演出: カメラシェイク (Start / CardSelect / BetTime / Duel のときのみ)
            if (shouldShakeCamera) TryShakeBadgeCamera();

            // 自動破棄
            float lifetime = lifetimeSec > 0f ? lifetimeSec : phaseBadgeLifetime;
            if (lifetime > 0f)
            {
                UnityEngine.Object.Destroy(spawned, lifetime);
                Debug.Log($"[BadgeSpawner] phase badge AUTO-DESTROY scheduled in {lifetime:F2}s: {spawned.name}");
            }
            else
            {
                // lifetime<=0 の場合は prefab 側の寿命管理に任せる。
                Debug.Log($"[BadgeSpawner] phase badge NO auto-destroy (lifetime=0): {spawned.name} — relies on prefab MMF lifetime");
            }
        }

        // ------------------------------------------------------------
        //  SpawnRankBadgesForShowdown
        //  - ShowdownReveal cue 到達時に呼ばれる。
        //  - 自分 + remote を iterate し、!Folded かつ HandRank != None の seat に
        //    rankBadges[(int)rank - 1] を spawn する (array は 10 要素、index 0..9)。
        //  - 対応する prefab が null の rank は spawn skip。
        // ------------------------------------------------------------
        private void SpawnRankBadgesForShowdown()
        {
            if (session == null) return;
            if (rankBadges == null) return;

            // 自分
            if (!session.Folded && session.HandRank != HandRanking.None)
            {
                SpawnRankBadge(session.MySeatIndex, (int)session.HandRank);
            }

            // remote
            foreach (var rv in session.OtherPlayers)
            {
                if (rv.Folded) continue;
                if (rv.HandRank == HandRanking.None) continue;
                SpawnRankBadge(rv.SeatIndex, (int)rv.HandRank);
            }
        }

        // ------------------------------------------------------------
        //  SpawnRankBadge
        //  - HandRanking 値 (1..10) を受け、rankBadges[rank-1] を seat の中央カード配下に spawn。
        //  - seat view の解決は ResolveSeatView (physical seat 基準) に委ねる。
        // ------------------------------------------------------------
        private void SpawnRankBadge(int seatIndex, int rankValue)
        {
            // HandRanking is numbered from HighCard = 1, so a rank of 10 maps to index 9; None and
            // any value outside 1..rankBadges.Length fall outside the array and are skipped rather
            // than thrown on.
            int idx = rankValue - 1;  // HandRanking.HighCard=1 → idx 0
            if (idx < 0 || idx >= rankBadges.Length) return;
            var prefab = rankBadges[idx];
            if (prefab == null) return;

            // 中央カード wrapper 配下へ spawn する。
            var spawned = SpawnBadgeOnCenterCard(prefab, seatIndex);
            if (spawned == null) return;

            if (rankBadgeLifetime > 0f) Destroy(spawned, rankBadgeLifetime);
        }

        // ------------------------------------------------------------
        //  ResolveSeatView
        //  - physical seat index から PokerHandView を解決する。
        //  - PokerRoundDirector が分かれば GetSeatViewByPhysical で physical→display 変換をする。
        // ------------------------------------------------------------
        private PokerHandView ResolveSeatView(int physicalSeat)
        {
            if (physicalSeat < 0) return null;

            // director lookup (physical → display 変換)
            if (director == null) director = FindAnyObjectByType<PokerRoundDirector>();
            if (director != null)
            {
                // When a director exists its answer is final, even null; the seats[] fallback
                // below is used only when no director can be found at all.
                return director.GetSeatViewByPhysical(physicalSeat);
            }

            // fallback: director が居ない場合は seats[] が physical order で並んでいる前提で直接引く。
            if (physicalSeat >= seats.Length) return null;
            return seats[physicalSeat];
        }

        // ------------------------------------------------------------
        //  SpawnBadgeOnCenterCard
        //  - 対象 seat の center card wrapper 直下に badge prefab を Instantiate し、
        //    MM Feedbacks を再生する。
        //  - Local transform は原点 / rot identity / scale one にリセットする。
        // ------------------------------------------------------------
        private GameObject SpawnBadgeOnCenterCard(GameObject prefab, int seatIndex)
        {
            if (prefab == null) return null;

            var seatView = ResolveSeatView(seatIndex);
            if (seatView == null) return null;

            var wrapper = seatView.CenterCardWrapper;
            if (wrapper == null) return null;

            var spawned = UnityEngine.Object.Instantiate(prefab, wrapper, false);
            if (spawned == null) return null;
            Debug.Log($"[BadgeSpawner] center-card badge INSTANTIATE: prefab='{prefab.name}' seat={seatIndex} parent='{wrapper.name}'");

            // Local transform: 原点 0 / rot identity / scale one。
            var t = spawned.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;

            // MM Feedbacks 再生
            var mmf = spawned.GetComponent<MMF_Player>();
            // When FeedbackGate is disabled the badge is still created and left unplayed, yet it
            // is still counted as spawned by the caller and can trigger a shake.
            if (mmf != null && FeedbackGate.IsEnabled) mmf.PlayFeedbacks();

            return spawned;
        }

        // ------------------------------------------------------------
        //  TryShakeBadgeCamera
        //  - badge の spawn 時に camera を振らせる共通ロジック。
        //  - 未割当時は Camera.main から取得を試み、見つからなければ silent skip。
        //  - phaseBadgeCameraShakeDelaySec > 0 のときは DOVirtual で遅延発火する (Inspector 調整)。
        // ------------------------------------------------------------
        private void TryShakeBadgeCamera()
        {
            if (phaseBadgeCameraShake == null)
            {
                // Inspector 未割当の救済: Camera.main から自動取得 (best-effort)
                var cam = Camera.main;
                if (cam != null)
                {
                    // The component found is cached into the field, so later calls keep using it
                    // even if the main camera changes.
                    phaseBadgeCameraShake = cam.GetComponent<SimpleCameraShake>();
                }
            }
            if (phaseBadgeCameraShake == null) return;

            if (phaseBadgeCameraShakeDelaySec > 0f)
            {
                // The captured reference is checked inside the delay because the camera may be
                // destroyed before the call fires; the tween runs on scaled time, so a zero time
                // scale postpones the shake.
                var shakeRef = phaseBadgeCameraShake;
                DG.Tweening.DOVirtual.DelayedCall(phaseBadgeCameraShakeDelaySec, () =>
                {
                    if (shakeRef != null) shakeRef.Shake();
                }, ignoreTimeScale: false);
                return;
            }
            phaseBadgeCameraShake.Shake();
        }

        // ------------------------------------------------------------
        //  Bind(PokerEventBus)
        //  - 各 event struct を bus 経由で購読し、対応する OnCue(enum) / SpawnPhaseBadge を呼ぶ。
        //  - cueBus 経路 (cueBus.OnCue 経由 OnCue(enum)) への Subscribe/Unsubscribe は
        //    OnEnable / OnDisable で行う。
        // ------------------------------------------------------------
        public void Bind(PokerEventBus bus)
        {
            if (bus == null) return;
            // Rebinding the same bus is a no-op; binding a different bus disposes every earlier
            // subscription first so handlers never fire twice.
            if (eventBus == bus) return;  // 同 bus への再 Bind は no-op
            UnsubscribeBus();
            eventBus = bus;

            // RoundBegin → RoundStart cue
            Sub<RoundBegin>(_ => OnCue(PokerCueBus.Cue.RoundStart));

            // RoundEnd → RoundEnd cue
            Sub<RoundEnd>(_ => OnCue(PokerCueBus.Cue.RoundEnd));

            // Deal phase cues
            Sub<DealBegin>(_ => OnCue(PokerCueBus.Cue.DealStart));
            Sub<DealCardEnd>(_ => OnCue(PokerCueBus.Cue.DealSingleCard));
            Sub<DealEnd>(_ => OnCue(PokerCueBus.Cue.DealEnd));

            // Draw phase cues (discard / replace, plus DrawStart/DrawEnd)
            Sub<DrawSelectBegin>(_ => OnCue(PokerCueBus.Cue.DrawStart));
            Sub<DrawDiscardCard>(_ => OnCue(PokerCueBus.Cue.CardDiscardSingle));
            Sub<DrawReplaceCard>(_ => OnCue(PokerCueBus.Cue.CardReplaceSingle));
            Sub<DrawReplaceEnd>(_ => OnCue(PokerCueBus.Cue.DrawEnd));

            // Showdown cues
            Sub<ShowdownBegin>(_ => OnCue(PokerCueBus.Cue.ShowdownStart));
            Sub<RevealEnd>(_ => OnCue(PokerCueBus.Cue.CardFlipSingle));
            Sub<ShowdownEnd>(_ => OnCue(PokerCueBus.Cue.ShowdownEnd));

            // PotDistribution cues — WinnerAnnounce は PotDistributeBegin で発火させる
            Sub<PotDistributeBegin>(_ => OnCue(PokerCueBus.Cue.WinnerAnnounce));
            Sub<PotAwarded>(_ => OnCue(PokerCueBus.Cue.PotPayout));

            // Turn / decision cues
            Sub<TurnBegin>(_ => OnCue(PokerCueBus.Cue.TurnHighlight));
            // Bust-out reuses the FoldSingle cue, so any FoldSingle binding also fires for
            // bust-outs.
            Sub<BustOutBegin>(_ => OnCue(PokerCueBus.Cue.FoldSingle));   // bust は Fold と同等の消える演出

            // Phase アナウンス badge (PokerTableCanvas 中央、表示秒数は event の DurationSec)
            Sub<StartIntroBegin>(ev => SpawnPhaseBadge(phaseBadgeRoundStart, lifetimeSec: ev.DurationSec, shouldShakeCamera: true));
            Sub<CardSelectIntroBegin>(ev => SpawnPhaseBadge(phaseBadgeDrawStart, lifetimeSec: ev.DurationSec, shouldShakeCamera: true));
            Sub<BetTimeIntroBegin>(ev => SpawnPhaseBadge(phaseBadgeBetStart, lifetimeSec: ev.DurationSec, shouldShakeCamera: true));
            Sub<DuelBadgeBegin>(ev => SpawnPhaseBadge(phaseBadgeDuel, lifetimeSec: ev.DurationSec, shouldShakeCamera: true));

            // HandRankReveal 時: seat ごとの HandRank badge (SpawnRankBadgesForShowdown) に加え、
            // 中央 phase badge (phaseBadgeShowdown) も表示する。
            Sub<HandRankRevealBegin>(ev =>
            {
                // The cue is raised before the centre badge so seat rank badges appear even when
                // phaseBadgeShowdown is null and SpawnPhaseBadge returns early.
                OnCue(PokerCueBus.Cue.ShowdownReveal);  // seat ごとの HandRank badge (= rankBadges array 経由)
                SpawnPhaseBadge(phaseBadgeShowdown, lifetimeSec: ev.DurationSec, shouldShakeCamera: false);
            });
        }

        // 共通購読ヘルパ
        private void Sub<T>(Action<T> handler) where T : struct
        {
            // Handlers added before eventBus is set would be silently dropped, so Bind assigns the
            // bus before any Sub call.
            if (eventBus == null) return;
            busSubscriptions.Add(eventBus.Subscribe<T>(handler));
        }

        private void UnsubscribeBus()
        {
            for (int i = 0; i < busSubscriptions.Count; i++)
            {
                // Entries may be null when Subscribe returns no handle.
                busSubscriptions[i]?.Dispose();
            }
            busSubscriptions.Clear();
            // Clearing eventBus lets a later Bind to the same bus resubscribe after OnDisable,
            // since the same-bus check would otherwise block it.
            eventBus = null;
        }

        private void TryBindSession()
        {
            var game = FindAnyObjectByType<PokerGame>();
            // Keeps session null when no PokerGame exists, so Update retries every frame until one
            // appears.
            session = game?.Session;
            if (director == null) director = FindAnyObjectByType<PokerRoundDirector>();
        }

        private void Awake()
        {
            RebuildMap();
        }

        private void OnEnable()
        {
            // event bus は Bind(bus) で供給される。cueBus への subscribe は OnEnable で行う。
            if (cueBus != null)
            {
                cueBus.OnCue += OnCue;
            }
        }

        private void OnDisable()
        {
            if (cueBus != null)
            {
                cueBus.OnCue -= OnCue;
            }
            // Bus subscriptions are not restored in OnEnable; after a disable, Bind must be called
            // again.
            UnsubscribeBus();
        }

        private void Update()
        {
            // session が未解決の間だけ毎フレーム解決を試みる。
            if (session == null) TryBindSession();
        }

        private void RebuildMap()
        {
            // Bindings without a prefab are dropped here; several bindings may share a cue and all
            // spawn, in array order.
            map = new Dictionary<PokerCueBus.Cue, List<BadgeBinding>>(bindings?.Length ?? 0);
            if (bindings == null) return;
            foreach (var b in bindings)
            {
                if (b.badgePrefab == null) continue;
                if (!map.TryGetValue(b.cue, out var list))
                {
                    list = new List<BadgeBinding>(2);
                    map[b.cue] = list;
                }
                list.Add(b);
            }
        }
    }
}
