/// <summary>
/// 起動完了シグナル。
///
/// 遷移後シーンの `Start()` 末尾で `BootGate.MarkBooted()` を呼び、
/// 起動完了を待つ側は `HasBooted` を参照する。
///
/// 副作用: Unity 再起動で false にリセット。
/// </summary>
public static class BootGate
{
    /// <summary>
    /// Static, so the flag survives scene loads and is only cleared by Reset.
    /// </summary>
    public static bool HasBooted { get; private set; }

    /// <summary>
    /// 各シーン Start() 末尾から呼ぶ。
    /// 多重呼び出しは no-op。
    /// </summary>
    public static void MarkBooted()
    {
        HasBooted = true;
    }

    /// <summary>E2E テストなどで flag を初期化したいとき用 (= 通常は呼ばない)。</summary>
    public static void Reset()
    {
        HasBooted = false;
    }
}
