using System;

namespace Minigame.Shell.Audio
{
    /// <summary>
    /// Shell audio dispatcher の master BGM/SE 切替 gate。
    /// 同じ namespace の AudioSettings (= 種別別 BGM/SE 音量) と組み合わせて使う。
    ///
    /// 判定列:
    ///   1. Master 切替 (= AudioGate): SetProviders で predicate を流し込み、なければ ON。
    ///   2. 種別音量 (= AudioSettings.EffectiveBgm/EffectiveSe)。
    /// </summary>
    public static class AudioGate
    {
        /// <summary>
        /// Providers are invoked on every read, so a change in the game's store takes effect
        /// without calling SetProviders again.
        /// </summary>
        private static Func<bool>? _bgmEnabled;
        private static Func<bool>? _seEnabled;

        /// <summary>
        /// Master BGM/SE の切替状態を返す provider を流し込む。
        /// </summary>
        public static void SetProviders(Func<bool> bgmEnabled, Func<bool> seEnabled)
        {
            // Each call replaces both providers together.
            _bgmEnabled = bgmEnabled;
            _seEnabled = seEnabled;
        }

        /// <summary>Master BGM 切替状態。null predicate なら ON (= ゲーム固有 store が未 hook の間)。</summary>
        public static bool BgmEnabled => _bgmEnabled?.Invoke() ?? true;

        /// <summary>Master SE 切替状態。null predicate なら ON。</summary>
        public static bool SeEnabled => _seEnabled?.Invoke() ?? true;

        /// <summary>
        /// Shell 側 dispatcher が BGM を鳴らしてよいか。
        /// Master 切替 OFF または種別音量 0 (= AudioSettings EffectiveBgm) なら false。
        /// </summary>
        public static bool ShouldPlayBgm => BgmEnabled && AudioSettings.EffectiveBgm > 0f;

        /// <summary>同 SE 版。</summary>
        public static bool ShouldPlaySe => SeEnabled && AudioSettings.EffectiveSe > 0f;
    }
}
