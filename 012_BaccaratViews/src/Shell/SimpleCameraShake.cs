namespace Baccarat.Shell
{
    // Baccarat 用の中央カメラシェイカー。ロジックは FenmeLia.Shared.Views.SimpleCameraShakeBase に集約。
    public sealed class SimpleCameraShake : FenmeLia.Shared.Views.SimpleCameraShakeBase { }
}
