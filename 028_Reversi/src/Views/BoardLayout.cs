using Reversi.Logic;
using UnityEngine;

namespace Reversi.Views
{
    /// <summary>cell ⇔ World 座標変換の単一真実源。インデックスは Reversi.Logic.BoardIndex に統一
    /// (座標 = (X * CellPitch, SurfaceY, -Y * CellPitch))。
    /// </summary>
    public static class BoardLayout
    {
        /// <summary>cell 中心間隔 (ChessHolder ローカル)。</summary>
        public const float CellPitch = 0.05f;

        /// <summary>盤上の碁石基準面の高さ (ChessHolder ローカル)。</summary>
        public const float SurfaceY = 0.025f;

        /// <summary>ChessHolder ローカル座標 (cell 0 を原点とする)。</summary>
        public static Vector3 LocalPosOf(int cell)
        {
            // Example: cell at X=2, Y=3 maps to (0.10, 0.025, -0.15); Y grows toward local -Z.
            float x = BoardIndex.X(cell) * CellPitch;
            float z = -BoardIndex.Y(cell) * CellPitch;
            return new Vector3(x, SurfaceY, z);
        }

        /// <summary>ワールド位置。</summary>
        public static Vector3 WorldPosOf(Transform holder, int cell)
        {
            return holder.TransformPoint(LocalPosOf(cell));
        }

        /// <summary>
        /// スクリーン座標 → cell。盤面 (ホルダ基準の平面) への Plane.Raycast 方式。
        /// 盤面外れは false を返す (座標補正して黙殺しない)。
        /// camera は盤レイヤを描画するカメラ (呼び出し側が解決する)。
        /// </summary>
        public static bool TryCellFromScreen(Camera camera, Transform holder, Vector2 screenPos, out int cell)
        {
            cell = -1;
            if (camera == null || holder == null) return false;

            Ray ray = camera.ScreenPointToRay(screenPos);
            // The plane sits at the disc surface height, not the holder origin, so hits line up
            // with disc centers.
            var plane = new Plane(holder.up, holder.TransformPoint(new Vector3(0f, SurfaceY, 0f)));
            // Rays parallel to or pointing away from the plane give no cell.
            if (!plane.Raycast(ray, out float enter)) return false;

            Vector3 world = ray.GetPoint(enter);
            Vector3 local = holder.InverseTransformPoint(world);
            // Rounding snaps to the nearest cell center, so each cell accepts about half a pitch
            // (0.025) either side.
            int x = Mathf.RoundToInt(local.x / CellPitch);
            int y = Mathf.RoundToInt(-local.z / CellPitch);
            // Out-of-board hits return false instead of clamping to an edge cell.
            if (!BoardIndex.InBounds(x, y)) return false;

            cell = BoardIndex.ToCell(x, y);
            return true;
        }
    }
}
