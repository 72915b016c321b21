using Minigame.Shell.Audio;
using UnityEngine;

namespace Mirelix
{
    /// <summary>
    /// Slot sound helpers over the shell's audio.
    /// </summary>
    public static class SlotAudio
    {
        /// <summary>
        /// Switches the scene's BgmController to the clip; the shell's AudioGate and settings still
        /// decide whether it plays. Without a BgmController nothing changes.
        /// </summary>
        public static void SetBgm(AudioClip clip)
        {
            BgmController bgm = Object.FindFirstObjectByType<BgmController>();
            if (bgm) bgm.SetClip(clip);
        }
    }
}
