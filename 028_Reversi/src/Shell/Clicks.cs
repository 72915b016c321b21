using FenmeLia.Shared.Views;

namespace Reversi.Shell
{
    /// 見た目は Shared の ButtonScaleOnClickBase / ButtonShowHideBase をそのまま使う。
    /// ここは共有クラスの名前解決用の薄いラッパー。
    public sealed class ButtonShowHide : ButtonShowHideBase { }
    /// <summary>
    /// Empty subclasses only give the shared behaviours a component name in this assembly.
    /// </summary>
    public sealed class ButtonScaleOnClick : ButtonScaleOnClickBase { }
}
