/*
 * Forwards Play and Stop for an MMF_Player to the shared FenmeLia gate, so unqualified
 * FeedbackGate calls inside Roulette.Views, such as in RouletteEventMmfBinder.Fire, reach it.
 */
using FenmeLia.Shared.Views;

namespace Roulette.Views
{
    public static class FeedbackGate
    {
        // Roulette 既存コードの呼び出し箇所 (`Roulette.Views.FeedbackGate.Play(...)` 等) 網羅のため薄ラッパを保持
        // FenmeLia.Shared.Views.FeedbackGate に転送
        public static void Play(MoreMountains.Feedbacks.MMF_Player p) => FenmeLia.Shared.Views.FeedbackGate.Play(p);
        public static void Stop(MoreMountains.Feedbacks.MMF_Player p) => FenmeLia.Shared.Views.FeedbackGate.Stop(p);
    }
}
