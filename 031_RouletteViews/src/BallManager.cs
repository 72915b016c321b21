using System;
using System.Collections;
using UnityEngine;

namespace Roulette.Views
{
    /// <summary>
    /// The ball: circles the rim, slows, then drops into a pocket of the wheel and rides it.
    /// Server-driven, it drops into the server's pocket and reports approach, drop and settle
    /// through the handlers; a free spin falls into the pocket nearest the ball.
    /// </summary>
    public sealed class BallManager : MonoBehaviour
    {
        public bool serverDriven;
        public Action<int> ServerSettleHandler;
        public Action BallApproachingHandler;
        public Action BallDropCompleteHandler;

        [SerializeField] private float rimRadius = 0.33f;
        [SerializeField] private float rimHeight = 0.24f;
        [SerializeField] private float orbitSeconds = 3f;
        [SerializeField] private float orbitDegreesPerSecond = 720f;
        [SerializeField] private float dropSeconds = 0.8f;
        [SerializeField] private float settleSeconds = 0.6f;

        private Wheel wheel;
        private Coroutine spin;

        public void StartSpin()
        {
            // While server-driven the landing belongs to the presenter, so no free spin starts.
            if (serverDriven) return;
            Begin(-1);
        }

        public void SpinToServerNumber(int number) => Begin(number);

        private void Begin(int number)
        {
            if (wheel == null) wheel = FindFirstObjectByType<Wheel>();
            if (spin != null) StopCoroutine(spin);
            spin = StartCoroutine(SpinRoutine(number));
        }

        private IEnumerator SpinRoutine(int number)
        {
            Vector3 center = wheel.transform.position;
            float angle = 0f;
            for (float t = 0f; t < orbitSeconds; t += Time.deltaTime)
            {
                // Slows to a quarter of its start speed over the orbit.
                angle += Mathf.Lerp(orbitDegreesPerSecond, orbitDegreesPerSecond * 0.25f, t / orbitSeconds) * Time.deltaTime;
                transform.position = center + Quaternion.AngleAxis(angle, Vector3.up) * (Vector3.forward * rimRadius) + Vector3.up * rimHeight;
                yield return null;
            }
            BallApproachingHandler?.Invoke();

            // Pockets are indexed by number (EuropeanWheel) and turn with the wheel, so the
            // target is read again every frame.
            Transform pocket = number >= 0 ? wheel.resultCheckerObject[number].transform : NearestPocket();
            Vector3 from = transform.position;
            for (float t = 0f; t < dropSeconds; t += Time.deltaTime)
            {
                transform.position = Vector3.Lerp(from, pocket.position, t / dropSeconds);
                yield return null;
            }
            BallDropCompleteHandler?.Invoke();

            for (float t = 0f; t < settleSeconds; t += Time.deltaTime)
            {
                transform.position = pocket.position;
                yield return null;
            }
            transform.position = pocket.position;
            spin = null;

            // The result is the pocket the ball actually lies in.
            int landed = int.Parse(NearestPocket().name);
            Debug.Log($"[BallManager] Ball landed on {landed}.");
            ServerSettleHandler?.Invoke(landed);
        }

        private Transform NearestPocket()
        {
            Transform best = null;
            float bestDistance = float.MaxValue;
            foreach (GameObject pocket in wheel.resultCheckerObject)
            {
                if (pocket == null) continue;
                float d = (pocket.transform.position - transform.position).sqrMagnitude;
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = pocket.transform;
                }
            }
            return best;
        }
    }
}
