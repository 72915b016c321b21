using UnityEngine;

namespace Blackjack.Views
{
    /// <summary>
    /// 任意ボタンの表示状態を扱う View 部品。
    /// 実装は共有基底クラス側にある。
    /// </summary>
    public sealed class ButtonShowHide : FenmeLia.Shared.Views.ButtonShowHideBase
    {
    }
}
