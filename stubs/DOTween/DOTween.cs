// Stand-in for DOTween (DG.Tweening): a small replacement written from this project's callers (the Popup* scripts).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease { Linear, OutExpo }

    public class Tween
    {
        internal Component target;
        internal float duration, elapsed;
        /// <summary>
        /// An unset ease stays Linear, the first enum value, while real DOTween tweens default to
        /// OutQuad; only Linear and OutExpo exist in this stub.
        /// </summary>
        internal Ease ease;
        internal bool started, killed;
        internal Action onStart, onComplete;
        internal Action<float> apply;

        public Tween SetEase(Ease ease) { this.ease = ease; return this; }
        public Tween OnComplete(Action action) { onComplete = action; return this; }

        // Advances by dt (the start value is read on the first tick); true once finished.
        internal virtual bool Tick(float dt)
        {
            if (!started) { started = true; onStart(); }
            elapsed += dt;
            float t = duration > 0 ? Math.Min(elapsed / duration, 1) : 1;
            apply(ease == Ease.OutExpo && t < 1 ? 1 - MathF.Pow(2, -10 * t) : t);
            if (t < 1) return false;
            onComplete?.Invoke();
            return true;
        }
    }

    public class Sequence : Tween
    {
        readonly List<(float at, Action callback)> steps = new();
        int next;

        public Sequence AppendInterval(float interval) { duration += interval; return this; }
        public Sequence AppendCallback(Action callback) { steps.Add((duration, callback)); return this; }

        internal override bool Tick(float dt)
        {
            elapsed += dt;
            while (next < steps.Count && steps[next].at <= elapsed) steps[next++].callback();
            if (elapsed < duration) return false;
            onComplete?.Invoke();
            return true;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new();
        static DOTweenTicker ticker;

        public static Sequence Sequence() => Add(new Sequence());

        internal static T Add<T>(T tween) where T : Tween
        {
            if (ticker == null)
            {
                tweens.Clear();
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                ticker = go.AddComponent<DOTweenTicker>();
            }
            tweens.Add(tween);
            return tween;
        }
    }

    // Hidden driver: the engine loop runs its Update every frame.
    class DOTweenTicker : MonoBehaviour
    {
        void Update()
        {
            foreach (var t in DOTween.tweens.ToArray())
            {
                if (t.killed) continue;
                if (t.Tick(Time.deltaTime))
                {
                    t.killed = true;
                    DOTween.tweens.Remove(t);
                }
            }
        }

        void OnDestroy() => DOTween.tweens.Clear();
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// Removes the tweens without completing them, as real DOTween's DOKill does by default,
        /// but the real method's complete argument is missing here.
        /// </summary>
        public static int DOKill(this Component target) =>
            DOTween.tweens.RemoveAll(t => ReferenceEquals(t.target, target) && (t.killed = true));

        static Tween To(Component target, float duration, Action start, Action<float> apply) =>
            DOTween.Add(new Tween { target = target, duration = duration, onStart = start, apply = apply });

        public static Tween DOColor(this Image target, Color endValue, float duration)
        {
            Color from = default;
            return To(target, duration, () => from = target.color, t => target.color = Color.Lerp(from, endValue, t));
        }

        public static Tween DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float from = 0;
            return To(target, duration, () => from = target.alpha, t => target.alpha = Mathf.Lerp(from, endValue, t));
        }

        public static Tween DOScale(this Transform target, float endValue, float duration)
        {
            Vector3 from = default, to = new Vector3(endValue, endValue, endValue);
            return To(target, duration, () => from = target.localScale, t => target.localScale = Vector3.Lerp(from, to, t));
        }

        public static Tween DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            Vector2 from = default;
            return To(target, duration, () => from = target.anchoredPosition, t => target.anchoredPosition = from + t * (endValue - from));
        }
    }
}
