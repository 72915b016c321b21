using System;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace FenmeLia.Shared.Views
{
    /// <summary>
    /// Global switch for visual feedbacks. With no provider set, feedbacks stay enabled.
    /// </summary>
    public static class FeedbackGate
    {
        private static Func<bool> _enabled;

        public static void SetProvider(Func<bool> enabled)
        {
            _enabled = enabled;
        }

        /// <summary>
        /// The provider is evaluated on every call, so toggling a setting takes effect at the next
        /// play.
        /// </summary>
        public static bool IsEnabled => _enabled == null || _enabled();

        public static void Play(MMF_Player p)
        {
            if (p == null) return;
            // Disable 時は何もしない
            if (!IsEnabled) return;
            p.PlayFeedbacks();
        }

        /// <summary>
        /// Stop ignores the gate so feedbacks that are already playing can always be stopped.
        /// </summary>
        public static void Stop(MMF_Player p)
        {
            if (p == null) return;
            p.StopFeedbacks();
        }

        /// <summary>
        /// ビジュアル feedback はそのまま再生しつつ、SE 系 slot (型名に Audio / Sound を含むもの) だけ
        /// Active を AudioGate.ShouldPlaySe に合わせて切り替えてから PlayFeedbacks する。
        ///
        /// <para>AudioGate.ShouldPlaySe が false の場合、SE slot は
        /// Active=false で skip される。
        /// </para>
        /// </summary>
        public static void PlayKeepingVisuals(MMF_Player p)
        {
            if (p == null) return;
            // This method ignores IsEnabled, so visual slots play even when the gate is off.
            bool seEnabled = Minigame.Shell.Audio.AudioGate.ShouldPlaySe;
            var fb = p.FeedbacksList;
            if (fb != null)
            {
                for (int i = 0; i < fb.Count; i++)
                {
                    var f = fb[i];
                    if (f == null) continue;
                    var type = f.GetType().Name;
                    // Audio slots are matched by type-name substring. Any feedback type whose name
                    // contains "Audio" or "Sound" is toggled, and every other slot keeps its
                    // current Active value.
                    if (type.Contains("Audio") || type.Contains("Sound"))
                    {
                        // The slot's Active flag is overwritten and stays that way after playback.
                        f.Active = seEnabled;
                    }
                }
            }
            p.PlayFeedbacks();
        }

        /// <summary>
        /// VFX prefab を指定の位置・回転 (parent 指定時はその子) に Instantiate する。
        /// prefab に MMF_Player が付いていれば再生を開始する。
        /// FeedbackGate が無効なら何も生成しない。
        /// </summary>
        public static GameObject PlayPrefab(
            GameObject prefab,
            Vector3 position,
            Quaternion rotation,
            Transform parent = null,
            bool autoPlayMMF = true)
        {
            if (prefab == null) return null;
            // Disable 時は prefab を Instantiate しない
            if (!IsEnabled) return null;
            var go = parent == null
                ? UnityEngine.Object.Instantiate(prefab, position, rotation)
                : UnityEngine.Object.Instantiate(prefab, position, rotation, parent);
            if (autoPlayMMF)
            {
                // Also searches inactive children, since the player may sit on a disabled child of
                // the prefab.
                var fb = go.GetComponent<MMF_Player>();
                if (fb == null) fb = go.GetComponentInChildren<MMF_Player>(true);
                if (fb != null) fb.PlayFeedbacks();
            }
            return go;
        }
    }
}
