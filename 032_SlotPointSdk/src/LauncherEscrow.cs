/*
 * Takes a stake out of the Launcher balance and reports success or failure through a callback.
 * Zero amounts succeed and negative ones fail before the SDK is looked up. A missing or
 * disconnected SDK also reports failure. The spend itself goes through a PointConsumer, which is
 * added to this object when the scene has none.
 */
using System;
using PointSDK;
using UnityEngine;

namespace Slot.PointSdk
{
    /// <summary>
    /// ミラー計上方式の「引き出し」側: Slot 開始（＝掛け金確定）時に **掛け金ぶん** だけ
    /// Launcher から消費（ポイントを Slot 側ウォレットに引き出す）。
    /// 終了時の払い戻しと勝敗記録は <see cref="ResultPointEarner.SettleEscrow"/> が行う。
    ///
    /// IsConnected でなければコールバックに false を渡すだけ（クラッシュしない / 種銭 100 モデルで続行）。
    /// </summary>
    public sealed class LauncherEscrow : MonoBehaviour
    {
        /// <summary>amount pt を Launcher から消費。成否を true/false で通知（amount==0 は成功扱い、負値は失敗扱い）。</summary>
        public void Withdraw(long amount, Action<bool> onComplete)
        {
            if (amount == 0)
            {
                onComplete?.Invoke(true);
                return;
            }
            if (amount < 0)
            {
                onComplete?.Invoke(false);
                return;
            }
            var sdk = FindFirstObjectByType<PointSDKBase>();
            if (sdk == null || !sdk.IsConnected)
            {
                onComplete?.Invoke(false);
                return;
            }
            var consumer = FindFirstObjectByType<PointConsumer>();
            if (consumer == null)
            {
                // Adding the component here lets the spend go ahead even in a scene without a
                // consumer.
                consumer = gameObject.AddComponent<PointConsumer>();
            }
            consumer.SpendPoints(amount, "Slot stake escrow", (success, newBalance) =>
            {
                if (success)
                    Debug.Log($"[Slot.PointSdk] 掛け金 {amount}pt をエスクロー引き出し。Launcher 残 {newBalance}。");
                else
                    Debug.LogWarning($"[Slot.PointSdk] エスクロー引き出し失敗 ({amount}pt)。種銭 100 モデルで続行。");
                // The success flag is passed on in both branches, so the caller decides how to
                // continue after a failed spend.
                onComplete?.Invoke(success);
            });
        }
    }
}
