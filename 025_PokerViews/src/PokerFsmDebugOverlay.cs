/*
 * Each OnGUI pass reads the bound FSM's outer name, inner name and phase, and draws them as one
 * text box at the anchor position. The box is sized to fit the text. Nothing is drawn until Bind
 * supplies a non-null FSM.
 */
using Poker.Adapters.Fsm;
using UnityEngine;

namespace Poker.Views
{
    /// <summary>
    /// 画面左上に現在の Outer / Inner / Phase を常設表示するデバッグオーバーレイ。
    ///
    /// 目的:
    ///  - FSM 動作確認: どの Outer/Inner に入って抜けたかをビジュアルで確認する
    ///  - 遷移整合性の目視チェック
    ///
    /// 設計判断:
    ///  - UGUI を使わず OnGUI ですべて描画する。Prefab 配線不要、inspector に何も置かずに動く
    ///  - 初期は visible = true。
    /// </summary>
    public sealed class PokerFsmDebugOverlay : MonoBehaviour
    {
        [Tooltip("常時表示するか。false の場合は F12 キー押下中のみ表示。")]
        [SerializeField] private bool visible = true;

        [Tooltip("画面上の表示位置 (左上原点、px)。")]
        [SerializeField] private Vector2 anchor = new Vector2(10f, 10f);

        [Tooltip("フォントサイズ。Retina / 4K でも読める適度な大きさ。")]
        [SerializeField] private int fontSize = 16;

        private PokerPresentationFsm fsm;
        private GUIStyle labelStyle;

        public void Bind(PokerPresentationFsm fsm)
        {
            this.fsm = fsm;
        }

        private void OnGUI()
        {
            if (fsm == null) return;
            // 常時は visible で制御、それ以外は現在のイベントが F12 のときのみ表示
            bool reveal = visible || (Event.current != null && Event.current.keyCode == KeyCode.F12);
            if (!reveal) return;

            // The style is built once on the first drawn pass, because GUI.skin is only usable
            // inside OnGUI. fontSize is read at that moment only.
            if (labelStyle == null)
            {
                labelStyle = new GUIStyle(GUI.skin.box)
                {
                    fontSize = fontSize,
                    alignment = TextAnchor.UpperLeft,
                    normal = { textColor = Color.white },
                    wordWrap = false,
                };
            }

            string text =
                $"FSM\n" +
                $"  Outer: {fsm.CurrentOuterName}\n" +
                $"  Inner: {fsm.CurrentInnerName}\n" +
                $"  Phase: {fsm.CurrentPhase}";

            Vector2 size = labelStyle.CalcSize(new GUIContent(text));
            // Padding adds 16 px horizontally and 8 px vertically; for example, text measuring
            // 200×80 at the default anchor gives a box of 216×88 at (10, 10).
            Rect rect = new Rect(anchor.x, anchor.y, size.x + 16f, size.y + 8f);
            GUI.Box(rect, text, labelStyle);
        }
    }
}
