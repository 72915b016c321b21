/*
 * In-match HUD, reached through the static Current set in Awake. Each frame, Update moves the
 * power bar back and forth while the player sets power. It also switches the player and AI hints
 * by mode and turn, and pulses the panel of the seat on turn, all read from GameControl.m_Current.
 * A single image, m_Turn, with its text Text_Turn serves both the timed turn notice and the
 * banners, so a later call replaces an earlier call's text. UpdateUI copies pocketed-ball sprites
 * into the two seats' slot rows once colours are assigned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Minigame.Shell;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ArcadePool3D.UI
{
    public class InGameUI : MonoBehaviour
    {
        public Image m_Turn;
        public Image m_Power;
        public Image m_PowerBar;

        [SerializeField] private TMP_Text Text_Turn;
        public Sprite[] m_Colors;
        [SerializeField] public Image[] m_1stPlayerBalls;
        [SerializeField] public Image[] m_2ndPlayerBalls;
        /// <summary>
        /// Holds the most recently awakened instance; ShotClock uses it to hide the power gauge.
        /// </summary>
        public static InGameUI Current;
        public Image m_PlayerHint;
        public Image m_AIHint;

        [Header("手番ハイライト (MyImage=自分 / YouImage=相手)")]
        [SerializeField] private Image m_MyImage;
        [SerializeField] private Image m_YouImage;
        [Tooltip("手番側パネルの光る色 (ゴールド)。")]
        [SerializeField] private Color m_TurnHighlight = new Color(1.0f, 0.84f, 0.3f, 1f);
        /// <summary>
        /// Fallback normal colours, used only if a panel is never found; Start overwrites them with
        /// each image's own colour.
        /// </summary>
        private Color m_MyImageNormal = new Color(0.42f, 0.082f, 0.14f, 1f);
        private Color m_YouImageNormal = new Color(0.42f, 0.082f, 0.14f, 1f);
        /// <summary>
        /// Set at the end of Start; UpdateTurnHighlight does nothing until the normal colours have
        /// been read.
        /// </summary>
        private bool m_TurnColorsInit;

        /// <summary>
        /// Direction of the power bar sweep: true fills and false drains.
        /// </summary>
        private bool m_Fill;

        void Awake()
        {
            Current = this;

            // m_Turn はターン表示専用 Image。
            // 表示要求が来るまで非表示にしておく + 内包 Graphic の Raycast Target を切る。
            // (子 Graphic の raycastTarget が残ると透明オーバーレイでも
            //  下の Button へ入力が届かなくなる。)
            if (m_Turn != null)
            {
                foreach (var g in m_Turn.GetComponentsInChildren<Graphic>(true))
                    g.raycastTarget = false;
                m_Turn.gameObject.SetActive(false);
            }
        }

        void Start()
        {
            m_Fill = true;

            if (m_1stPlayerBalls == null || m_2ndPlayerBalls == null)
                Debug.LogError("InGameUI: m_1stPlayerBalls or m_2ndPlayerBalls not assigned in Inspector!");

            // Panels not wired in the Inspector are looked up by path under this object. If still
            // missing, they are skipped by every later step.
            if (m_MyImage == null)
            {
                var t = transform.Find("Canvas/MyImage");
                if (t != null) m_MyImage = t.GetComponent<Image>();
            }
            if (m_YouImage == null)
            {
                var t = transform.Find("Canvas/YouImage");
                if (t != null) m_YouImage = t.GetComponent<Image>();
            }

            if (m_MyImage != null) m_MyImageNormal = m_MyImage.color;
            if (m_YouImage != null) m_YouImageNormal = m_YouImage.color;
            m_TurnColorsInit = true;
        }

        void Update()
        {
            if (Player.m_Current != null && Player.m_Current.isSettingPower && m_PowerBar != null)
            {
                if (m_Fill)
                {
                    // fillAmount changes by the elapsed seconds, so a sweep from 0 to 1 takes one
                    // second before reversing. The bar keeps its value when power setting stops.
                    m_PowerBar.fillAmount += Time.deltaTime;
                    if (m_PowerBar.fillAmount >= 1)
                    {
                        m_PowerBar.fillAmount = 1;
                        m_Fill = false;
                    }
                }
                else
                {
                    m_PowerBar.fillAmount -= Time.deltaTime;
                    if (m_PowerBar.fillAmount <= 0)
                    {
                        m_PowerBar.fillAmount = 0;
                        m_Fill = true;
                    }
                }
            }

            // SinglePlayer 下では手番に応じて人間/AI ヒントを切り替える。
            if (GameControl.m_Current != null && GameControl.m_Current.m_Data != null)
            {
                // In SinglePlayer seat 1 is the CPU, so seat 0's turn shows the player hint and
                // seat 1's turn shows the AI hint.
                if (GameControl.m_Current.m_Data.m_GameMode == "SinglePlayer")
                {
                    if (GameControl.m_Current.m_Turn == 0)
                    {
                        if (m_PlayerHint != null) m_PlayerHint.gameObject.SetActive(true);
                        if (m_AIHint != null) m_AIHint.gameObject.SetActive(false);
                    }
                    else
                    {
                        if (m_PlayerHint != null) m_PlayerHint.gameObject.SetActive(false);
                        if (m_AIHint != null) m_AIHint.gameObject.SetActive(true);
                    }
                }
                else
                {
                    // PvP: 常にプレイヤーヒントを表示
                    if (m_PlayerHint != null) m_PlayerHint.gameObject.SetActive(true);
                    if (m_AIHint != null) m_AIHint.gameObject.SetActive(false);
                }
            }

            UpdateTurnHighlight();
        }

        /// <summary>
        /// 現在の手番プレイヤーの MyImage / YouImage を緩やかに光らせ、相手側を元の色に戻す。
        /// Time.unscaledTime でポーズ中も呼吸し続ける。
        /// </summary>
        private void UpdateTurnHighlight()
        {
            if (!m_TurnColorsInit || GameControl.m_Current == null)
                return;

            bool myTurn = GameControl.m_Current.m_Turn == 0;
            // A sine wave mapped to the range 0 to 1, with a period of 2π/5, about 1.26 s.
            float wave = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 5f);
            // lit swings between the plain highlight colour at wave 0 and that colour moved 60% of
            // the way to white at wave 1.
            Color lit = Color.Lerp(m_TurnHighlight, Color.Lerp(m_TurnHighlight, Color.white, 0.6f), wave);

            // Seat 0 lights MyImage and seat 1 lights YouImage; the other panel returns to its
            // normal colour.
            if (m_MyImage != null)
                m_MyImage.color = myTurn ? lit : m_MyImageNormal;
            if (m_YouImage != null)
                m_YouImage.color = myTurn ? m_YouImageNormal : lit;
        }

        public void ShowTurn()
        {
            if (GameControl.m_Current == null)
            {
                Debug.LogError("InGameUI: GameControl.m_Current is null in ShowTurn!");
                return;
            }
            if (Text_Turn == null)
            {
                Debug.LogError("InGameUI: Text_Turn is not assigned!");
                return;
            }
            if (m_Turn == null)
            {
                Debug.LogError("InGameUI: m_Turn Image is not assigned!");
                return;
            }

            // Seat 0 is read as the local side.
            Text_Turn.text = GameControl.m_Current.m_Turn == 0 ? L10n.T("your_turn") : L10n.T("opponent_turn");
            // The notice stays for 2 s of scaled time, and each call starts its own timer.
            StartCoroutine(Co_ShowTurn());
        }

        IEnumerator Co_ShowTurn()
        {
            m_Turn.gameObject.SetActive(true);
            yield return new WaitForSeconds(2.0f);
            m_Turn.gameObject.SetActive(false);
        }

        /// <summary>持続バナー。明示的に隠すまで出し続ける。</summary>
        public void ShowBanner(string message)
        {
            // Uses the same text and image as ShowTurn, so it replaces any turn notice on screen.
            if (Text_Turn != null)
                Text_Turn.text = message;
            if (m_Turn != null)
                m_Turn.gameObject.SetActive(true);
        }

        /// <summary>バナーを明示的に隠す。</summary>
        public void HideBanner()
        {
            if (m_Turn != null)
                m_Turn.gameObject.SetActive(false);
        }

        /// <summary>
        /// 指定秒だけ表示してから自動で隠す。
        /// </summary>
        public void ShowBannerFor(string message, float seconds)
        {
            ShowBanner(message);
            StartCoroutine(Co_HideBannerAfter(seconds));
        }

        IEnumerator Co_HideBannerAfter(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            HideBanner();
        }

        public void ShowPower()
        {
            if (m_Power != null)
                m_Power.gameObject.SetActive(true);
        }

        public void HidePower()
        {
            if (m_Power != null)
                m_Power.gameObject.SetActive(false);
        }

        public void BtnExitGame()
        {
            SceneRouter.Load("Title");
        }

        public void UpdateUI()
        {
            // GameControl 未生成・色未割当・Inspector 未配線では何もしない。
            GameControl gc = GameControl.m_Current;
            if (gc == null || m_1stPlayerBalls == null || m_2ndPlayerBalls == null)
                return;

            // m_1stPlayer stays empty until SetPlayerColor assigns colours, so both rows stay as
            // they are until then.
            if (string.IsNullOrEmpty(gc.m_1stPlayer))
                return;

            // Row 1 shows seat 0's colour group. If seat 0 is Solid, row 1 gets m_Solids and row 2
            // gets m_Stripes; otherwise it is the reverse.
            List<Sprite> firstPocketed = (gc.m_1stPlayer == "Solid") ? gc.m_Solids : gc.m_Stripes;
            List<Sprite> secondPocketed = (gc.m_1stPlayer == "Solid") ? gc.m_Stripes : gc.m_Solids;

            FillBallSlots(m_1stPlayerBalls, firstPocketed);
            FillBallSlots(m_2ndPlayerBalls, secondPocketed);
        }

        private static void FillBallSlots(Image[] slots, List<Sprite> pocketed)
        {
            if (slots == null || pocketed == null)
                return;

            // Fills only as many slots as both lists allow. For example, 3 sprites and 7 slots set
            // slots 0 to 2 and leave slots 3 to 6 untouched; sprites beyond the slot count are not
            // shown.
            int n = Mathf.Min(pocketed.Count, slots.Length);
            for (int i = 0; i < n; i++)
            {
                if (slots[i] == null)
                    continue;

                // White removes any tint so the sprite shows its own colours.
                slots[i].color = Color.white;
                slots[i].sprite = pocketed[i];
            }
        }
    }
}
