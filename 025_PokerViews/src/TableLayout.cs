using UnityEngine;

namespace Poker.Views
{
    /// <summary>
    /// 6人席の座標変換ユーティリティ。
    /// サーバーの seat (物理座標) と、ローカルプレイヤーが常に下中央に来るための
    /// 表示座標 (display seat) を相互変換する静的クラス。
    ///
    /// 物理 seat は 0..5 の絶対座標。
    /// 表示 seat はクライアント側の Position 計算で使うローカル座標 (自分=0, 順に反時計回り)。
    /// </summary>
    public static class TableLayout
    {
        public const int SeatCount = 6;
        public const int NpcPhysicalSeat = 3;

        // 物理 seat → 表示 seat (自分の physicalSeat を 0 に正規化する)
        public static int DisplaySeatOf(int physicalSeat, int myPhysicalSeat)
        {
            int p = NormalizeSeat(physicalSeat);
            int m = NormalizeSeat(myPhysicalSeat);
            // Adding SeatCount before the second modulo keeps the result non-negative; e.g. seat 1
            // seen from seat 4 gives (1-4)%6 = -3, then (-3+6)%6 = 3, the top centre.
            return ((p - m) % SeatCount + SeatCount) % SeatCount;
        }

        // 表示 seat → 物理 seat
        public static int PhysicalSeatOf(int displaySeat, int myPhysicalSeat)
        {
            int d = NormalizeSeat(displaySeat);
            int m = NormalizeSeat(myPhysicalSeat);
            // Inverse of DisplaySeatOf: display 3 from seat 4 gives (3+4)%6 = 1.
            return (d + m) % SeatCount;
        }

        private static int NormalizeSeat(int seat)
        {
            // C# % keeps the sign of the dividend, so this maps -1 to 5 and 7 to 1.
            return ((seat % SeatCount) + SeatCount) % SeatCount;
        }

        // 表示 seat ごとの UI アンカー座標
        // 表示 0 = 画面下中央、反時計回り (1=右下、2=右上、3=上中央、4=左上、5=左下)
        public static Vector2 GetDisplayAnchorPosition(int displaySeat)
        {
            switch (NormalizeSeat(displaySeat))
            {
                case 0: return new Vector2(0f, -260f);
                case 1: return new Vector2(480f, -120f);
                case 2: return new Vector2(520f, 120f);
                case 3: return new Vector2(0f, 240f);
                case 4: return new Vector2(-520f, 120f);
                case 5: return new Vector2(-480f, -120f);
                // NormalizeSeat always yields 0..5, so this branch is never taken.
                default: return Vector2.zero;
            }
        }

        // 表示 seat ごとの UI スケール
        // - 自分 (表示 0) → 1.0 (フル)
        // - NPC → 0.9 (自分より少し小さめ)
        // - その他 → 0.7 (相手席デフォルト)
        public static float GetDisplayScale(int displaySeat, bool isNpcOnThisDisplay)
        {
            // The local player's own seat takes priority over the NPC flag.
            if (NormalizeSeat(displaySeat) == 0) return 1f;
            if (isNpcOnThisDisplay) return 0.9f;
            return 0.7f;
        }

        // ディーラーボタンを次の席へ進める
        public static int AdvanceDealerButton(int currentDealer)
        {
            return (NormalizeSeat(currentDealer) + 1) % SeatCount;
        }

        // first actor: dealerButton の次の位置に座る席
        public static int FirstActorSeatPosition(int dealerButton)
        {
            // Same arithmetic as AdvanceDealerButton; e.g. button 5 gives first actor 0.
            return (NormalizeSeat(dealerButton) + 1) % SeatCount;
        }
    }
}
