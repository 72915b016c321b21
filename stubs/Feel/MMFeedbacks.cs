// Stand-in for Feel (MoreMountains.Feedbacks): a player plays its active feedbacks for their duration on the
// frame loop, then raises OnComplete; the effects themselves (shakes, sounds, flashes) are not rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace MoreMountains.Feedbacks
{
    [Serializable]
    public class MMFeedbacksEvents
    {
        public bool TriggerMMFeedbacksEvents;
        public bool TriggerUnityEvents = true;
        public UnityEvent OnPlay = new UnityEvent();
        public UnityEvent OnComplete = new UnityEvent();
    }

    [Serializable]
    public class MMF_Feedback
    {
        public bool Active = true;
        public string Label = "";
        /// <summary>How long this feedback runs, in seconds.</summary>
        public float FeedbackDuration;
        public float InitialDelay;
        public virtual float TotalDuration => InitialDelay + FeedbackDuration;
    }

    public class MMFeedbacks : MonoBehaviour
    {
        public bool AutoPlayOnStart;
        public bool AutoPlayOnEnable;
        public MMFeedbacksEvents Events = new MMFeedbacksEvents();
        public bool IsPlaying { get; protected set; }
        /// <summary>How many times it was played (stand-in only, for tests to read).</summary>
        public int PlayCount { get; protected set; }
        float endsAt;

        public virtual float TotalDuration => 0f;

        protected virtual void Start() { if (AutoPlayOnStart) PlayFeedbacks(); }
        protected virtual void OnEnable() { if (AutoPlayOnEnable) PlayFeedbacks(); }

        public virtual void PlayFeedbacks()
        {
            PlayCount++;
            IsPlaying = true;
            endsAt = Time.time + TotalDuration;
            if (Events.TriggerUnityEvents) Events.OnPlay?.Invoke();
            if (TotalDuration <= 0f) Finish();
        }
        /// <summary>
        /// Position and intensity are dropped here; Feel passes them on to the feedbacks it plays.
        /// </summary>
        public virtual void PlayFeedbacks(Vector3 position, float intensity = 1f) => PlayFeedbacks();
        public virtual void StopFeedbacks() => IsPlaying = false;
        public virtual void StopFeedbacks(bool stopAllFeedbacks) => StopFeedbacks();

        protected virtual void Update() { if (IsPlaying && Time.time >= endsAt) Finish(); }

        void Finish()
        {
            IsPlaying = false;
            if (Events.TriggerUnityEvents) Events.OnComplete?.Invoke();
        }
    }

    public class MMF_Player : MMFeedbacks
    {
        public List<MMF_Feedback> FeedbacksList = new List<MMF_Feedback>();
        public override float TotalDuration => FeedbacksList.Where(f => f != null && f.Active).Select(f => f.TotalDuration).DefaultIfEmpty(0f).Max();
        public T GetFeedbackOfType<T>() where T : MMF_Feedback => FeedbacksList.OfType<T>().FirstOrDefault();
    }
}
