// Stand-in for Devdog's LosPro (line-of-sight plug-in): a small working sight sensor. An Observer looks each
// frame for SightTargets within its range and field of view and sends the IObserverCallbacks of the
// components on its object, in order: came into range, trying to detect, detecting, detected after
// detectionTime in view; when a target leaves the view, stop detecting (or undetected once detected);
// went out of range; destroyed when a followed target is destroyed. Nothing blocks the sight.
using System.Collections.Generic;
using UnityEngine;

namespace Devdog.LosPro
{
    public interface IObserverCallbacks
    {
        void OnTargetCameIntoRange(SightTargetInfo info);
        void OnTargetWentOutOfRange(SightTargetInfo info);
        void OnTargetDestroyed(SightTargetInfo info);
        void OnTryingToDetectTarget(SightTargetInfo info);
        void OnDetectingTarget(SightTargetInfo info);
        void OnDetectedTarget(SightTargetInfo info);
        void OnStopDetectingTarget(SightTargetInfo info);
        void OnUnDetectedTarget(SightTargetInfo info);
    }

    public class SightTargetInfo
    {
        public SightTarget target;
        internal float seenSince = -1f;
        internal bool detected;
    }

    /// <summary>An object that observers can see.</summary>
    public class SightTarget : MonoBehaviour { }

    /// <summary>The sight sensor, on the observer's object.</summary>
    public class Observer : MonoBehaviour
    {
        public float range = 30f;
        public float fieldOfView = 120f;
        public float detectionTime = 0.2f;

        readonly List<SightTargetInfo> inRange = new List<SightTargetInfo>();

        void Update()
        {
            foreach (SightTargetInfo info in inRange.ToArray())
                if (info.target == null) { inRange.Remove(info); Send(info, (c, i) => c.OnTargetDestroyed(i)); }
            foreach (SightTarget target in FindObjectsOfType<SightTarget>())
            {
                if (target.gameObject == gameObject) continue;
                SightTargetInfo info = inRange.Find(i => i.target == target);
                Vector3 toTarget = target.transform.position - transform.position;
                if (toTarget.magnitude > range)
                {
                    if (info == null) continue;
                    LoseSight(info);
                    inRange.Remove(info);
                    Send(info, (c, i) => c.OnTargetWentOutOfRange(i));
                    continue;
                }
                if (info == null)
                {
                    inRange.Add(info = new SightTargetInfo { target = target });
                    Send(info, (c, i) => c.OnTargetCameIntoRange(i));
                }
                if (Vector3.Angle(transform.forward, toTarget) > fieldOfView / 2f) { LoseSight(info); continue; }
                if (info.detected) continue;
                if (info.seenSince < 0f)
                {
                    info.seenSince = Time.time;
                    Send(info, (c, i) => c.OnTryingToDetectTarget(i));
                }
                Send(info, (c, i) => c.OnDetectingTarget(i));
                if (Time.time - info.seenSince < detectionTime) continue;
                info.detected = true;
                Send(info, (c, i) => c.OnDetectedTarget(i));
            }
        }

        void LoseSight(SightTargetInfo info)
        {
            if (info.detected) Send(info, (c, i) => c.OnUnDetectedTarget(i));
            else if (info.seenSince >= 0f) Send(info, (c, i) => c.OnStopDetectingTarget(i));
            info.detected = false;
            info.seenSince = -1f;
        }

        void Send(SightTargetInfo info, System.Action<IObserverCallbacks, SightTargetInfo> callback)
        {
            foreach (IObserverCallbacks c in GetComponents<IObserverCallbacks>()) callback(c, info);
        }
    }
}
