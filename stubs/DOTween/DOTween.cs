// Stand-in for DG.Tweening (DOTween): tweens and sequences that advance each frame on the player loop
// (PlayerLoopHost.Update, with Time.deltaTime or, after SetUpdate(true), unscaled time), ease out (DOTween's
// default OutQuad), reach their end value, call OnComplete and are killed then (or by Kill).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal float duration, delay, position;       // position: seconds played (delay excluded)
        internal float delayLeft;
        internal bool active = true, playing = true, complete, unscaled, autoKill = true, inSequence;
        internal object target, id;
        internal TweenCallback onComplete;

        protected Tween() { DOTween.Add(this); }

        // Puts the tween at time t (0..duration) and applies the values there.
        internal abstract void Goto(float t);

        internal void Advance(float dt)
        {
            if (delayLeft > 0f) { delayLeft -= dt; if (delayLeft > 0f) return; dt = -delayLeft; delayLeft = 0f; }
            position = Mathf.Min(position + dt, duration);
            Goto(position);
            if (position >= duration) Complete();
        }

        internal void Complete()
        {
            playing = false;
            complete = true;
            try { onComplete?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            if (autoKill && !inSequence) KillNow();
        }

        internal virtual void KillNow() { active = false; playing = false; DOTween.Remove(this); }

        // Back to the start values, then playing again.
        internal void Restart()
        {
            position = 0f; delayLeft = delay; complete = false;
            Goto(0f);
            playing = true;
        }
    }

    // Moves one value from where it is when the tween starts to its end value.
    public class Tweener : Tween
    {
        readonly Func<Action<float>> _startup;   // called once at the first step: captures the start value, returns the setter for progress 0..1
        Action<float> _apply;

        internal Tweener(float duration, Func<Action<float>> startup, object target)
        {
            this.duration = Mathf.Max(0f, duration);
            this.target = target;
            _startup = startup;
        }

        internal override void Goto(float t)
        {
            if (_apply == null) _apply = _startup();
            float k = duration <= 0f ? 1f : Mathf.Clamp01(t / duration);
            _apply(1f - (1f - k) * (1f - k));   // OutQuad
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> _items = new List<KeyValuePair<float, Tween>>();

        internal Sequence() { }

        internal void Add(float at, Tween t)
        {
            t.inSequence = true;
            t.playing = false;
            DOTween.Remove(t);
            _items.Add(new KeyValuePair<float, Tween>(at, t));
            duration = Mathf.Max(duration, at + t.duration);
        }

        // Children that have started are placed at their own time; one whose end was passed completes.
        internal override void Goto(float t)
        {
            foreach (var item in _items.ToArray())
            {
                var child = item.Value;
                if (!child.active || t < item.Key) continue;
                float local = Mathf.Min(t - item.Key, child.duration);
                child.position = local;
                child.Goto(local);
                if (local >= child.duration && !child.complete) child.Complete();
                else if (local < child.duration) child.complete = false;
            }
        }

        internal override void KillNow()
        {
            foreach (var item in _items) item.Value.KillNow();
            base.KillNow();
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> s_tweens = new List<Tween>();
        static bool s_hooked;

        public static Sequence Sequence() => new Sequence();

        internal static void Add(Tween t)
        {
            s_tweens.Add(t);
            if (!s_hooked) { s_hooked = true; PlayerLoopHost.Update += Step; }
        }

        internal static void Remove(Tween t) => s_tweens.Remove(t);

        internal static IEnumerable<Tween> Tweens => s_tweens.ToArray();

        // One frame for every playing tween; a tween whose target was destroyed is killed (DOTween's safe mode).
        static void Step()
        {
            foreach (var t in s_tweens.ToArray())
            {
                if (!t.active || !t.playing) continue;
                if (t.target is UnityEngine.Object o && o == null) { t.KillNow(); continue; }
                try { t.Advance(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime); }
                catch (Exception e) { Debug.LogException(e); t.KillNow(); }
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s.active && t != null && t.active) s.Add(s.duration, t);
            return s;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
    }

    public static class TweenExtensions
    {
        public static bool IsPlaying(this Tween t) => t.active && t.playing;
        public static void Kill(this Tween t, bool complete = false)
        {
            if (!t.active) return;
            if (complete && !t.complete) { t.Goto(t.duration); t.Complete(); }
            t.KillNow();
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            new Tweener(duration, () => { float from = target.alpha; return k => target.alpha = Mathf.LerpUnclamped(from, endValue, k); }, target);
    }
}
