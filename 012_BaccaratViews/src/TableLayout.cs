using UnityEngine;

namespace Baccarat.Views
{
    /// <summary>
    /// 6 席テーブル配置の純関数（副作用なし）。
    /// 物理席 → 表示席 変換は caller の自席に対する回転として表現する。
    /// 自席は displaySeat=0 として固定、他席は反時計回りに +1。
    /// </summary>
    public static class TableLayout
    {
        public const int SeatCount = 6;

        /// <summary>中央 Player 手札の前景アンカー（hand 中央）。</summary>
        public static readonly Vector2 PlayerHandAnchor = new Vector2(-160f, 40f);
        /// <summary>中央 Banker 手札の前景アンカー（hand 中央）。</summary>
        public static readonly Vector2 BankerHandAnchor = new Vector2(160f, 40f);

        /// <summary>カード横間隔（px）。</summary>
        public const float CardSpacing = 70f;

        /// <summary>
        /// 物理席 → 表示席。自席（myPhysicalSeat）から見た相対位置を返す。
        /// 自席を displaySeat=0 に固定する。負数を含む入力は (s % SeatCount + SeatCount) % SeatCount で正規化する。
        /// </summary>
        /// <param name="physicalSeat">対象の席番号。</param>
        /// <param name="myPhysicalSeat">自席の席番号。</param>
        /// <returns>表示席 0..5（0 が自席）。</returns>
        public static int DisplaySeatOf(int physicalSeat, int myPhysicalSeat)
        {
            int ps = NormalizeSeat(physicalSeat);
            int my = NormalizeSeat(myPhysicalSeat);
            // Both seats are normalised first, so the difference lies in -5..5. Adding SeatCount
            // before the second modulo keeps the result in 0..5. For example, seat 1 seen from
            // seat 4 is (1-4+6)%6 = 3.
            return ((ps - my) % SeatCount + SeatCount) % SeatCount;
        }

        /// <summary>
        /// 表示席 → 物理席（逆変換）。
        /// DisplaySeatOf の逆関数。
        /// </summary>
        public static int PhysicalSeatOf(int displaySeat, int myPhysicalSeat)
        {
            int ds = NormalizeSeat(displaySeat);
            int my = NormalizeSeat(myPhysicalSeat);
            // ds and my are each in 0..5, so their sum is at most 10 and a single modulo is
            // enough. For example, display 3 from seat 4 gives 7%6 = 1, which undoes
            // DisplaySeatOf.
            return (ds + my) % SeatCount;
        }

        /// <summary>席番号を 0..5 に正規化する。</summary>
        private static int NormalizeSeat(int seat)
        {
            // C# % keeps the sign of the dividend, so -1 % 6 is -1. Adding 6 and taking the modulo
            // again gives 5.
            return ((seat % SeatCount) + SeatCount) % SeatCount;
        }

        /// <summary>
        /// 表示席ごとのレイダーアンカー（凡例: 0 下 / 1 右下 / 2 右 / 3 上 / 4 左 / 5 左下）。
        /// 自席=0 はパネル下縁に密着させるため Y=-260 に置いてパネルの「バー」を画面下端に露出させる。
        /// </summary>
        public static Vector2 GetDisplayAnchorPosition(int displaySeat)
        {
            switch (displaySeat)
            {
                case 0:  return new Vector2(0f,     -260f);  ///< 下 
                case 1:  return new Vector2(480f,   -120f);  ///< 右下（odd = 下寄り）。
                case 2:  return new Vector2(520f,    120f);  ///< 右（even = 中）。
                case 3:  return new Vector2(0f,      240f);  ///< 上。
                case 4:  return new Vector2(-520f,   120f);  ///< 左（even = 中）。
                case 5:  return new Vector2(-480f,  -120f);  ///< 左下（odd = 下寄り）。
                // Out-of-range display seats fall back to the origin and are not wrapped. Callers
                // are expected to pass a value from DisplaySeatOf.
                default: return Vector2.zero;
            }
        }

        /// <summary>
        /// 表示席ごとのスケール（自席 1.0、他席 0.7）。
        /// </summary>
        public static float GetDisplayScale(int displaySeat)
        {
            return displaySeat == 0 ? 1f : 0.7f;
        }
    }
}
