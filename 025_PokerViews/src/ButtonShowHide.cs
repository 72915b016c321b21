using FenmeLia.Shared.Views;

namespace Poker.Views
{
    /// <summary>
    /// 共有 <see cref="ButtonShowHideBase"/> の Poker 用具象 component。
    /// </summary>
    public sealed class ButtonShowHide : ButtonShowHideBase
    {
    }
}
