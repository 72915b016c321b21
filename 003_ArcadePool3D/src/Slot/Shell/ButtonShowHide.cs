using FenmeLia.Shared.Views;
using UnityEngine;

namespace Slot.Shell
{
    /// <summary>
    /// スロットゲーム側の薄ラッパー。
    /// Button の onClick から ShowHideSelf / ToggleSelf をインスペクタで呼ぶ用。
    /// </summary>
    public sealed class ButtonShowHide : ButtonShowHideBase
    {
    }
}
