namespace ArcadePool3D.Telemetry
{
    /// <summary>
    /// 回転ワープ計測テストの実行中フラグ。高速シミュ中は true にし、Hole は落球を台帳に乗せない。
    /// </summary>
    public static class RotationWarpTest
    {
        public static bool IsActive { get; set; }
    }
}
