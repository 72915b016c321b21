/*
 * Routes an MMF_Player's automatic playback through FeedbackGate, so it is skipped when feedback
 * is turned off. Awake switches off the player's own auto-play flags. OnEnable and Start then call
 * TriggerPlay according to the serialized switches, either right away or after a delay in a
 * coroutine. The -100 execution order makes this Awake run ahead of default-order scripts, so the
 * flags are already off when the player's own OnEnable and Start run. Separately, LateUpdate pins
 * the pooler children that particle feedbacks create to an identity local transform.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace FenmeLia.Shared.Views
{
    [RequireComponent(typeof(MMF_Player))]
    [DefaultExecutionOrder(-100)]
    public abstract class MMFGateBase : MonoBehaviour
    {
        [UnityEngine.Tooltip("OnEnable 時に FeedbackGate 経由で再生する (= MMF_Player.AutoPlayOnEnable の代替)")]
        [SerializeField] private bool playOnEnable = true;

        [UnityEngine.Tooltip("Start 時に FeedbackGate 経由で再生する (= MMF_Player.AutoPlayOnStart の代替)")]
        [SerializeField] private bool playOnStart;

        [UnityEngine.Tooltip("auto-play 発火までの遅延秒数 (0 = 即時)。OnEnable / Start どちらにも適用。\ndelay 中に GameObject が disable / destroy されると Coroutine が自動 cancel される。")]
        [UnityEngine.Min(0f)]
        [SerializeField] private float playDelaySeconds = 0f;

        [UnityEngine.Tooltip("delay の時間軸。\n・false (default): Time.deltaTime (Time.timeScale 影響あり、pause 中は停止)\n・true            : Time.unscaledDeltaTime (timeScale=0 でも進む、UI feedback に推奨)")]
        [SerializeField] private bool useUnscaledTime = false;

        [UnityEngine.Tooltip("MMF_ParticlesInstantiation が auto 生成する '*_ObjectPooler' GameObject の local transform を\n毎フレーム identity (pos=0, rot=identity, scale=1) に強制 reset する。\nFeel は SetParent(Owner.transform) で worldPositionStays=true 動作するため、\n親 (Badge) が rotation や scale を持っていると Pooler の local 値が compensation 値 (逆数) になる。\ntrue にすると Pooler が「親に 1 倍で素直に nest」状態になり、particles も親 transform を継承する。")]
        [SerializeField] private bool resetPoolerLocalTransform = true;

        private MMF_Player _mmf;

        private void Awake()
        {
            _mmf = GetComponent<MMF_Player>();
            if (_mmf != null)
            {
                // OnEnable / Start 側の自動再生を止め、明示呼び出しのみに制御権を渡す。
                // これがないと FeedbackGate を避けて Feedback が直接発射されてしまう。
                _mmf.AutoPlayOnEnable = false;
                _mmf.AutoPlayOnStart = false;
            }
        }

        private void OnEnable()
        {
            // Fires on every enable, so a re-activated object replays its feedback.
            if (playOnEnable && _mmf != null) TriggerPlay();
        }

        private void Start()
        {
            if (playOnStart && _mmf != null) TriggerPlay();
        }

        public void TriggerPlay()
        {
            if (_mmf == null) return;
            // A zero or negative delay plays synchronously in this call.
            if (playDelaySeconds <= 0f)
            {
                FeedbackGate.Play(_mmf);
                return;
            }
            // Each call starts its own coroutine. Several calls during one delay therefore produce
            // several plays.
            StartCoroutine(PlayAfterDelay());
        }

        private IEnumerator PlayAfterDelay()
        {
            if (useUnscaledTime)
                yield return new WaitForSecondsRealtime(playDelaySeconds);
            else
                yield return new WaitForSeconds(playDelaySeconds);
            // The gate is consulted when the delay ends, not when TriggerPlay was called.
            if (_mmf != null) FeedbackGate.Play(_mmf);
        }

        private void LateUpdate()
        {
            if (!resetPoolerLocalTransform) return;
            // 直下の child を線形スキャンして、名前が "_ObjectPooler" で終わる child を探す。
            var t = transform;
            int n = t.childCount;
            for (int i = 0; i < n; i++)
            {
                var c = t.GetChild(i);
                // Only direct children are checked, matched by the name suffix.
                if (!c.name.EndsWith("_ObjectPooler")) continue;
                // 値が変わっていなければ書き込まない
                if (c.localPosition != Vector3.zero)  c.localPosition = Vector3.zero;
                if (c.localRotation != Quaternion.identity) c.localRotation = Quaternion.identity;
                if (c.localScale != Vector3.one)      c.localScale = Vector3.one;
            }
        }
    }
}
