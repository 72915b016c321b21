/*
 * Turns pointer input into a move in server mode. Bind supplies the BoardView and the callback.
 * Arm starts accepting input with the selector tinted to the given colour, and Disarm stops it and
 * hides the selector. While armed, Update reads the primary touch, or else the mouse, each frame.
 * It asks BoardLayout to map that screen point onto a cell through the board camera, moves the
 * selector there, and sends the cell only on the frame the press began. Bind must run before Arm,
 * because Arm reads board.Selector directly.
 */
using System;
using Reversi.Logic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Reversi.Views
{
    /// <summary>
    /// server モードの自分の着手入力。Arm で受付開始、Disarm で終了。
    /// 盤面 Collider は持たないので、盤面平面への Raycast で cell 座標に直す。
    /// 入力は New InputSystem の Pointer (Touchscreen / Mouse) のみ。
    /// 確定は placeSender delegate を 1 回呼ぶだけ。
    /// </summary>
    public sealed class BoardInputView : MonoBehaviour
    {
        [Tooltip("盤面レイ用の 3D カメラ。未割当なら盤レイヤを描画している有効なカメラを自動解決。")]
        [SerializeField] private Camera boardCamera;

        private BoardView board;
        private Action<int> placeSender;
        private bool armed;

        public void Bind(BoardView board, Action<int> placeSender)
        {
            this.board = board;
            this.placeSender = placeSender;
        }

        public void Arm(DiscColor color)
        {
            armed = true;
            SelectorView sel = board.Selector;
            sel.SetColor(color);
            // The selector stays hidden until Update finds a cell under the pointer.
            sel.SetVisible(false);
        }

        public void Disarm()
        {
            armed = false;
            if (board != null) board.Selector.SetVisible(false);
        }

        /// <summary>毎フレーム Pointer 位置から Raycast して選択カーソルを更新し、
        /// 押下したフレームに着手を送る。</summary>
        private void Update()
        {
            // ChessHolder is the transform used for both the ray plane and the camera layer test,
            // so without it no cell can be mapped.
            if (!armed || board == null || board.ChessHolder == null) return;

            Vector2 screen;
            bool pressed;
            Touchscreen ts = Touchscreen.current;
            Mouse mouse = Mouse.current;
            // Touch takes priority while a finger is down or has just landed; otherwise the mouse
            // is read, so plain mouse hover still moves the selector.
            if (ts != null && (ts.primaryTouch.press.isPressed || ts.primaryTouch.press.wasPressedThisFrame))
            {
                screen = ts.primaryTouch.position.ReadValue();
                // Only the first frame of a touch or click counts, so holding down sends one move,
                // not one per frame.
                pressed = ts.primaryTouch.press.wasPressedThisFrame;
            }
            else if (mouse != null)
            {
                screen = mouse.position.ReadValue();
                pressed = mouse.leftButton.wasPressedThisFrame;
            }
            else
            {
                board.Selector.SetVisible(false);
                return;
            }

            // This may be null; TryCellFromScreen then returns false and the selector is hidden.
            Camera cam = ResolveBoardCamera();
            if (BoardLayout.TryCellFromScreen(cam, board.ChessHolder, screen, out int cell))
            {
                board.Selector.SetCell(cell, false);
                board.Selector.SetVisible(true);
                // The view stays armed after sending, so disarming after a move is left to the
                // caller.
                if (pressed) placeSender?.Invoke(cell);
            }
            else
            {
                board.Selector.SetVisible(false);
            }
        }

        /// <summary>
        /// boardCamera が未解決なら、盤レイヤを描画している有効なカメラを探す (キャッシュ)。
        /// </summary>
        private Camera ResolveBoardCamera()
        {
            if (boardCamera != null && boardCamera.isActiveAndEnabled) return boardCamera;

            // This is the layer bit of the holder; for example, layer 8 gives mask 256, and a
            // camera qualifies only if its cullingMask includes that bit.
            int boardMask = 1 << (board.ChessHolder != null ? board.ChessHolder.gameObject.layer : 0);

            Camera main = Camera.main;
            // Camera.main is tried first. The first qualifying camera is stored in boardCamera, so
            // later frames return at the top check while it stays active and enabled.
            if (main != null && main.isActiveAndEnabled && (main.cullingMask & boardMask) != 0)
            {
                boardCamera = main;
                return boardCamera;
            }

            foreach (Camera cam in Camera.allCameras)
            {
                if (cam == null || !cam.isActiveAndEnabled) continue;
                if ((cam.cullingMask & boardMask) == 0) continue;
                boardCamera = cam;
                return boardCamera;
            }

            return null; // すべての有効カメラが盤レイヤを描画していない
        }
    }
}
