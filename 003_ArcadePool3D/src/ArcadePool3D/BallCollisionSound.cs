/*
 * Plays one shared collision sound when a ball hits something, and the volume grows with the
 * relative speed of the hit. If a contact between two Balls, one of them a MainBall, succeeds in
 * MainBall.TryConsumeFirstImpact, the FirstImpact event is raised on the game's state machine and
 * no sound plays. Any other hit must pass several filters before Play runs: precompute mode,
 * minimum speed, one sound per ball pair, a 0.04 s global cooldown, the audio gate and a missing
 * clip.
 */
using UnityEngine;
using Minigame.Shell.Audio;

namespace ArcadePool3D
{
	/// <summary>
	/// ボールが物に当たったときに Ball-To-Ball SE を鳴らす。
	/// 大きい音は相対速度が大きいので自然に強く鳴る。
	/// </summary>
	public class BallCollisionSound : MonoBehaviour
	{
		[SerializeField, Tooltip("これ未満の相対速度では鳴らさない (静置ラックの接触ノイズ除去)。")]
		private float minImpact = 0.8f;
		[SerializeField, Tooltip("この相対速度で音量 1.0。")]
		private float maxImpact = 12f;
		[SerializeField, Tooltip("クッション/レール接触時の音量倍率。")]
		private float railVolumeScale = 0.35f;
		[SerializeField] private AudioClip clip;

		/// <summary>
		/// Static, so all instances share one AudioSource and one cooldown clock.
		/// </summary>
		private static AudioSource sharedSource;

		private static float lastPlayTime;

		private void OnCollisionEnter(Collision c)
		{
			if (ShotPrecomputer.IsActive) return;

			float impact = c.relativeVelocity.magnitude;

			// 自分が Main ball か、相手が Main ball かを取る。
			Ball otherBall = c.collider.GetComponentInParent<Ball>();
			bool selfIsMain = GetComponent<MainBall>() != null;
			bool otherIsMain = otherBall is MainBall;
			if ((selfIsMain || otherIsMain) && otherBall != null && MainBall.TryConsumeFirstImpact())
			{
				// Setting lastPlayTime here means the cooldown also mutes any sound for 0.04 s
				// after the first impact.
				lastPlayTime = Time.unscaledTime;
				GameControl.m_Current?.Fsm?.Raise(Billiards.Adapters.BilliardsEventKey.FirstImpact);
				return;
			}

			if (impact < minImpact) return;
			// 2 球接触は片方だけ鳴らす。
			if (otherBall != null && GetInstanceID() > otherBall.GetInstanceID()) return;
			// 複数物体を同時に掠めても一回に畳む(多重再生による過大音の抑止)。
			if (Time.unscaledTime - lastPlayTime < 0.04f) return;
			if (!AudioGate.ShouldPlaySe) return;
			if (clip == null) return;
			// Example: an impact of 6 with maxImpact 12 gives a volume of 0.5, and a rail hit
			// lowers that to 0.175.
			float volume = Mathf.Clamp01(impact / maxImpact);
			if (otherBall == null) volume *= railVolumeScale; // クッション/レール接触は下げる
			Play(volume);
		}

		private void Play(float volume)
		{
			if (sharedSource == null)
			{
				// Looks for an existing BallCollisionSE object first, and creates one with a
				// non-spatial source only if none is found.
				GameObject go = GameObject.Find("BallCollisionSE");
				if (go != null) sharedSource = go.GetComponent<AudioSource>();
				if (sharedSource == null)
				{
					go = new GameObject("BallCollisionSE");
					sharedSource = go.AddComponent<AudioSource>();
					sharedSource.playOnAwake = false;
					sharedSource.spatialBlend = 0f;
					
				}
			}
			lastPlayTime = Time.unscaledTime;
			// Each play picks a pitch between 0.94 and 1.06, so repeated hits sound slightly
			// different.
			sharedSource.pitch = UnityEngine.Random.Range(0.94f, 1.06f);
			sharedSource.PlayOneShot(clip, volume);
		}
	}
}
