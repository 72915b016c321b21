using Minigame.Shell.Boundary;

/// <summary>
/// Setup → Game の受け渡し 1 件分のキャッシュ。シーン跨ぎで起動コンテキストを参照できるよう
/// PendingSession に集約する。
/// </summary>
public static class PendingSession
{
    private static LauncherSession current;

    /// <summary>仕掛け中の起動コンテキストを保持しているか。</summary>
    public static bool Has
    {
        get { return current != null; }
    }

    /// <summary>Launcher が取り込んだ起動コンテキストを仕掛ける。</summary>
    public static void Set(LauncherSession s)
    {
        // Only one session is held, and a later Set replaces one not yet consumed.
        current = s;
    }

    /// <summary>仕掛け中の起動コンテキストを返し、空にする（遷移先が初期化に使う）。
    /// 仕掛けが無ければ LauncherBridge から直接読む。</summary>
    public static LauncherSession ConsumeOrDefault()
    {
        LauncherSession s = current;
        if (s == null) s = LauncherBridge.ReadSession();
        // This is cleared even when the value came from LauncherBridge, so each Set is handed out
        // at most once.
        current = null;
        return s;
    }
}
