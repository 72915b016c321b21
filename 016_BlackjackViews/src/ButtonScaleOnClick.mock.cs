using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Blackjack.Views
{
    /// <summary>
    /// ボタンの Click で Punch 演出を再生する View 部品。
    /// 実装は共有基底クラス側にある。
    /// </summary>
    public sealed class ButtonScaleOnClick : FenmeLia.Shared.Views.ButtonScaleOnClickBase
    {
    }
}
