/*
 * Per-shot countdown tied to the FSM's Hitting phase. Any other phase, or a missing GameControl or
 * FSM, stops and hides it, and the next frame in Hitting restarts it from durationSec. While
 * running it redraws the bar and label every frame. At zero it turns the cue toward a random
 * candidate ball and fires through MainBall.AutoFire. When barRoot is unset nothing is shown or
 * hidden, but the countdown still runs.
 */
using Billiards.Adapters;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ArcadePool3D.UI
{
    /// <summary>
    /// 各ショット 30 秒の上限。0 になると MainBall.AutoFire で残り球の 1 つへ向けて power 15-25 の範囲で 1 発発射する。
    /// HUD: TMP_Text の残り秒数 + Image の進捗 (fillAmount) + 色 lerp (50% 以上 黄→緑 / 50% 未満 赤→黄)。
    /// PlayerTurn 以外のフェーズでは停止して非表示。
    /// </summary>
    public sealed class ShotClock : MonoBehaviour
    {
        [SerializeField] private float durationSec = 30f;
        [SerializeField] private GameObject barRoot;
        [SerializeField] private Image fill;
        [SerializeField] private TMP_Text label;

        private float remaining;
        /// <summary>
        /// Whether the current Hitting stretch has started; false forces a reset to the full
        /// duration.
        /// </summary>
        private bool running;
        private CanvasGroup barGroup;

        private void Awake()
        {
            // 表示切替は CanvasGroup の alpha で行い、入力は受け付けない。
            if (barRoot != null)
            {
                barGroup = barRoot.GetComponent<CanvasGroup>();
                if (barGroup == null)
                    barGroup = barRoot.AddComponent<CanvasGroup>();
                barGroup.blocksRaycasts = false;
                barGroup.interactable = false;
            }
            // The bar starts hidden until the first frame in Hitting.
            SetVisible(false);
        }

        private void Update()
        {
            GameControl gc = GameControl.m_Current;
            // PlayerTurn 以外では停止・非表示にし、次の手番で残り時間をリセットする。
            if (gc == null || gc.Fsm == null || gc.Fsm.CurrentPhase != BilliardPhase.Hitting)
            {
                running = false;
                SetVisible(false);
                return;
            }

            if (!running)
            {
                running = true;
                remaining = durationSec;
            }

            remaining -= Time.deltaTime;
            // ratio is 1 at the start and 0 at expiry; for example, 12 s left of 30 gives 0.4.
            float ratio = Mathf.Clamp01(remaining / durationSec);
            if (fill != null)
            {
                fill.fillAmount = ratio;
                fill.color = ComputeColor(ratio);
            }
            if (label != null)
                label.text = string.Format("{0:F1}s", Mathf.Max(0f, remaining));

            SetVisible(true);

            if (remaining <= 0f)
            {
                // running is cleared, so if the phase is still Hitting on the next frame the clock
                // restarts at the full duration.
                running = false;
                AutoFire(gc);
            }
        }

        private void AutoFire(GameControl gc)
        {
            // ショットのパワーゲージ lerp 中であれば止める（残り 0 = timeout で打つ）
            if (Player.m_Current != null)
                Player.m_Current.isSettingPower = false;

            if (InGameUI.Current != null)
                InGameUI.Current.HidePower();

            // 1st プレイヤーの色が割当済みならその色の球 (7 球落とし済みなら黒球も)、未割当なら黒球以外の全球が候補。
            var targets = new System.Collections.Generic.List<Transform>();
            foreach (var ball in gc.m_Balls)
            {
                if (gc.m_1stPlayer == "Solid")
                {
                    if (ball.m_Type == Ball.BallType.Solid)
                        targets.Add(ball.transform);
                    else if (gc.m_SolidsInHole == 7 && ball.m_Type == Ball.BallType.Black)
                        targets.Add(ball.transform);
                }
                else if (gc.m_1stPlayer == "Stripe")
                {
                    if (ball.m_Type == Ball.BallType.Stripe)
                        targets.Add(ball.transform);
                    else if (gc.m_StripeInHole == 7 && ball.m_Type == Ball.BallType.Black)
                        targets.Add(ball.transform);
                }
                else
                {
                    if (ball.m_Type != Ball.BallType.Black)
                        targets.Add(ball.transform);
                }
            }

            // 候補からランダムに 1 つ選び、キューをその方向へ向ける。
            if (targets.Count > 0 && MainBall.m_Current != null && Stick.m_Current != null)
            {
                // The int overload picks an index from 0 to Count-1.
                var pick = targets[UnityEngine.Random.Range(0, targets.Count)];
                var toB = pick.position - MainBall.m_Current.transform.position;
                // The offset is flattened to the table plane. An offset shorter than 0.01 units
                // leaves the cue's direction unchanged.
                toB.y = 0f;
                if (toB.sqrMagnitude > 0.0001f)
                    Stick.m_Current.transform.forward = toB;
            }

            // This runs even when no candidate was found or the cue was not turned. The power is a
            // float drawn between 15 and 25.
            MainBall.m_Current?.AutoFire(UnityEngine.Random.Range(15f, 25f));
        }

        private void SetVisible(bool visible)
        {
            if (barGroup != null)
                barGroup.alpha = visible ? 1f : 0f;
        }

        /// <summary>
        /// Two linear blends that meet at yellow at a ratio of 0.5. A ratio of 0.75 gives t 0.5,
        /// halfway from yellow to green; 0.25 gives t 0.5, halfway from red to yellow.
        /// </summary>
        private static Color ComputeColor(float ratio)
        {
            if (ratio > 0.5f)
            {
                float t = (ratio - 0.5f) / 0.5f;
                return Color.Lerp(new Color(0.95f, 0.85f, 0.2f, 0.95f), new Color(0.4f, 0.85f, 0.3f, 0.95f), t);
            }
            else
            {
                float t = ratio / 0.5f;
                return Color.Lerp(new Color(0.95f, 0.3f, 0.2f, 0.95f), new Color(0.95f, 0.85f, 0.2f, 0.95f), t);
            }
        }
    }
}
