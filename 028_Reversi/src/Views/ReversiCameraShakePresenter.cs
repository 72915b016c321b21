/*
 * Shakes the camera once each time a disc placement finishes, but only while the presentation FSM
 * reports the Playing phase. Bind stores the FSM, searches the scene for a SimpleCameraShake if
 * none was assigned, and subscribes to DiscPlaceEnd. OnDestroy disposes that subscription.
 */
using System;
using System.Collections.Generic;
using Reversi.Adapters;
using Reversi.Adapters.Fsm;
using Reversi.Shell;
using UnityEngine;

namespace Reversi.Views
{
    /// <summary>
    /// 碁石が確定状態になるタイミング（DiscPlaceEnd）に SimpleCameraShake.Shake() を呼ぶ。
    /// SimpleCameraShake.Shake() は引数無しで呼ぶ。
    /// このクラスは Shake() 呼び出し判定だけを担う。
    /// </summary>
    public sealed class ReversiCameraShakePresenter : MonoBehaviour
    {
        [Tooltip("メインカメラの SimpleCameraShake。未割当なら scene から自動検索。揺れの調整はこのコンポーネント側で行う。")]
        [SerializeField] private SimpleCameraShake cameraShake;

        private readonly List<IDisposable> subs = new List<IDisposable>(2);

        private ReversiPresentationFsm fsm;

        public void Bind(ReversiEventBus bus, ReversiPresentationFsm fsm)
        {
            this.fsm = fsm;
            // With no bus, nothing is subscribed and no shake is searched for, though the FSM is
            // still stored.
            if (bus == null) return;

            if (cameraShake == null) cameraShake = FindAnyObjectByType<SimpleCameraShake>();

            subs.Add(bus.Subscribe<DiscPlaceEnd>(OnDiscPlaceEnd));
        }

        private void OnDestroy()
        {
            for (int e = 0; e < subs.Count; e++) subs[e]?.Dispose();
            subs.Clear();
        }

        private void OnDiscPlaceEnd(DiscPlaceEnd ev)
        {
            // Playing フェーズ中の DiscPlace のみ振動。
            if (fsm == null || fsm.CurrentPhase != ReversiPhase.Playing) return;
            // Both the Inspector slot and the scene search can leave this empty; in that case
            // placement events are ignored.
            if (cameraShake == null) return;
            cameraShake.Shake();
        }
    }
}
