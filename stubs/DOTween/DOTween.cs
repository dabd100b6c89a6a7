// Stand-in for DOTween (DG.Tweening): a small working replacement. Tweens run for real on the frame clock
// (scaled time, in a hidden runner's Update): each takes its start value on its first step, eases towards
// its end value, loops (Restart or Yoyo; -1 forever) and calls OnComplete when it ends.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only four eases exist here; the real DOTween offers many more.
    /// </summary>
    public enum Ease { OutQuad, InOutQuad, InOutBack, OutBounce }

    public enum LoopType { Yoyo }

    public class Tween
    {
        internal object target;
        internal float duration, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal int loops = 1, loopsDone;
        internal LoopType loopType;
        internal TweenCallback onComplete;
        internal Func<Action<float>> begin;
        internal bool killed;
        Action<float> apply;

        /// <summary>Advances the tween; true when it has ended.</summary>
        internal bool Step(float dt)
        {
            if (apply == null) apply = begin();
            elapsed += dt;
            if (duration <= 0f) { apply(1f); return true; }
            while (elapsed >= duration)
            {
                loopsDone++;
                if (loops >= 0 && loopsDone >= loops)
                {
                    apply(loopType == LoopType.Yoyo && loopsDone % 2 == 0 ? 0f : 1f);
                    return true;
                }
                elapsed -= duration;
            }
            float t = elapsed / duration;
            apply(Eased(loopType == LoopType.Yoyo && loopsDone % 2 == 1 ? 1f - t : t));
            return false;
        }

        float Eased(float t)
        {
            switch (ease)
            {
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                case Ease.InOutBack:
                    const float s = 1.70158f * 1.525f;
                    return t < 0.5f ? 2f * t * t * ((s + 1f) * 2f * t - s)
                        : 1f + 2f * (t - 1f) * (t - 1f) * ((s + 1f) * 2f * (t - 1f) + s);
                case Ease.OutBounce:
                    if (t < 1f / 2.75f) return 7.5625f * t * t;
                    if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
                default: return 1f - (1f - t) * (1f - t);
            }
        }
    }

    public class Tweener : Tween { }

    public static class DOTween
    {
        static readonly List<Tween> running = new List<Tween>();
        static Runner runner;

        class Runner : MonoBehaviour
        {
            void Update()
            {
                foreach (Tween t in running.ToArray())
                {
                    if (t.killed) continue;
                    if (t.target is Object && !(Object)t.target) { Remove(t); continue; }
                    if (!t.Step(Time.deltaTime)) continue;
                    Remove(t);
                    if (t.onComplete != null) t.onComplete();
                }
            }
        }

        static void Remove(Tween t) { t.killed = true; running.Remove(t); }

        [RuntimeInitializeOnLoadMethod]
        static void ResetState() { running.Clear(); runner = null; }

        internal static Tweener Start(object target, float duration, Func<Action<float>> begin)
        {
            if (runner == null)
            {
                GameObject go = new GameObject("[DOTween]");
                Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<Runner>();
            }
            Tweener t = new Tweener { target = target, duration = duration, begin = begin };
            running.Add(t);
            return t;
        }

        /// <summary>Kills the tweens of that target; returns how many.</summary>
        public static int Kill(object targetOrId)
        {
            int n = 0;
            foreach (Tween t in running.ToArray())
                if (ReferenceEquals(t.target, targetOrId)) { Remove(t); n++; }
            return n;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Start(target, duration, () =>
            {
                Vector3 from = target.position;
                return k => target.position = Vector3.LerpUnclamped(from, endValue, k);
            });
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            return DOTween.Start(target, duration, () =>
            {
                float from = target.position.y;
                return k => { Vector3 p = target.position; p.y = from + (endValue - from) * k; target.position = p; };
            });
        }

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return DOTween.Start(target, duration, () =>
            {
                Quaternion from = target.rotation;
                return k => target.rotation = Quaternion.Slerp(from, endValue, k);
            });
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Start(target, duration, () =>
            {
                Vector3 from = target.localScale;
                return k => target.localScale = Vector3.LerpUnclamped(from, endValue, k);
            });
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
        {
            return DOTween.Start(target, duration, () =>
            {
                Vector2 from = target.sizeDelta;
                return k => target.sizeDelta = from + (endValue - from) * k;
            });
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return Fade(target, duration, endValue, () => target.color, c => target.color = c);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return Fade(target, duration, endValue, () => target.color, c => target.color = c);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.Start(target, duration, () =>
            {
                float from = target.alpha;
                return k => target.alpha = from + (endValue - from) * k;
            });
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return DOTween.Start(target, duration, () =>
            {
                float from = target.fillAmount;
                return k => target.fillAmount = Mathf.Clamp01(from + (endValue - from) * k);
            });
        }

        static Tweener Fade(object target, float duration, float endValue, Func<Color> get, Action<Color> set)
        {
            return DOTween.Start(target, duration, () =>
            {
                float from = get().a;
                return k => { Color c = get(); c.a = from + (endValue - from) * k; set(c); };
            });
        }

        /// <summary>
        /// Has no complete argument, unlike the real DOKill, so a killed tween never jumps to its
        /// end value.
        /// </summary>
        public static int DOKill(this Component target) { return DOTween.Kill(target); }
    }
}
