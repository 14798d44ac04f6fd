// Stand-in for DOTween's tween types: Tween (timing, loops, easing, completion), Tweener (one value
// from its start, captured when it first runs, to an end value) and Sequence (a timeline of tweens).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public class Tween
    {
        const float Eps = 0.0001f;

        internal object target;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        internal bool relative;
        internal TweenCallback onComplete;
        internal bool killed, sequenced, started, completedInSequence;
        float elapsed;

        internal Tween()
        {
            TweenManager.Add(this);
        }

        // Length of one loop, or of all loops when includeLoops (infinite when looping forever).
        public float Duration(bool includeLoops = true)
        {
            if (!includeLoops) return duration;
            return loops < 0 ? float.PositiveInfinity : duration * Math.Max(loops, 1);
        }

        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete && loops >= 0) Complete();
            killed = true;
        }

        internal void Tick(float dt)
        {
            if (DOTween.useSafeMode && TargetGone())
            {
                killed = true;
                return;
            }
            elapsed += dt;
            if (loops >= 0 && elapsed >= Duration() - Eps) Complete();
            else Goto(elapsed);
        }

        void Complete()
        {
            Goto(Duration());
            if (killed) return;
            killed = true;
            onComplete?.Invoke();
        }

        // Applies the state at a time position counted from the start of the first loop.
        internal void Goto(float total)
        {
            if (!started)
            {
                started = true;
                Startup();
            }
            int loop;
            float local;
            if (duration <= 0f)
            {
                loop = 0;
                local = 0f;
            }
            else if (loops >= 0 && total >= Duration() - Eps)
            {
                loop = Math.Max(loops, 1) - 1;
                local = duration;
            }
            else
            {
                loop = (int)(total / duration);
                local = total - loop * duration;
            }
            bool back = loopType == LoopType.Yoyo && loop % 2 == 1;
            Apply(loop, back ? duration - local : local);
        }

        // Runs this tween as a part of a sequence at the given time into it.
        internal void GotoNested(float local)
        {
            float full = Duration();
            Goto(Mathf.Clamp(local, 0f, full));
            if (local < full - Eps) completedInSequence = false;
            else if (!completedInSequence)
            {
                completedInSequence = true;
                onComplete?.Invoke();
            }
        }

        internal virtual void Startup() { }
        internal virtual void Apply(int loop, float position) { }
        internal virtual void Rewind() { }

        internal virtual bool TargetGone()
        {
            return target is UnityEngine.Object o && o == null;
        }

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
                case Ease.OutQuad: return t * (2f - t);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
                default: return t;
            }
        }
    }

    public class Tweener : Tween
    {
        internal Action startup;
        internal Action<float> apply;

        internal static Tweener Create<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> add)
        {
            Tweener t = new Tweener { target = target, duration = duration };
            T from = default(T), to = endValue;
            t.startup = () =>
            {
                from = getter();
                to = t.relative ? add(from, endValue) : endValue;
            };
            t.apply = e => setter(lerp(from, to, e));
            return t;
        }

        internal override void Startup() { startup(); }

        internal override void Apply(int loop, float position)
        {
            apply(duration > 0f ? Evaluate(ease, position / duration) : 1f);
        }

        internal override void Rewind()
        {
            if (started) Goto(0f);
            completedInSequence = false;
        }
    }

    public class Sequence : Tween
    {
        class Item
        {
            public float time;
            public Tween tween;
            public TweenCallback callback;
        }

        readonly List<Item> items = new List<Item>();
        float lastStart;
        float position = -1f;   // -1: before the start, so callbacks at time 0 fire
        int loop;

        internal Sequence()
        {
            duration = 0f;
        }

        public Sequence Append(Tween t)
        {
            lastStart = duration;
            return Insert(duration, t);
        }

        public Sequence Join(Tween t)
        {
            return Insert(lastStart, t);
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            t.sequenced = true;
            TweenManager.Remove(t);
            if (t.loops < 0) t.loops = 1;
            Add(new Item { time = atPosition, tween = t });
            duration = Mathf.Max(duration, atPosition + t.Duration());
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            Add(new Item { time = duration, callback = callback });
            return this;
        }

        void Add(Item item)
        {
            int i = items.Count;
            while (i > 0 && items[i - 1].time > item.time) i--;
            items.Insert(i, item);
        }

        internal override bool TargetGone()
        {
            foreach (Item it in items)
            {
                if (it.tween != null && it.tween.TargetGone()) return true;
            }
            return false;
        }

        /// <summary>
        /// The sequence's own ease is never applied here, because the timeline position is passed
        /// through unchanged, so SetEase on a Sequence has no effect. DOTween eases a whole
        /// Sequence's timeline by it.
        /// </summary>
        internal override void Apply(int targetLoop, float pos)
        {
            while (loop < targetLoop && !killed)
            {
                // Finish the current pass, then turn around (yoyo) or rewind (restart).
                bool back = loopType == LoopType.Yoyo && loop % 2 == 1;
                MoveTo(back ? 0f : duration);
                loop++;
                if (loopType == LoopType.Restart) RewindChildren();
            }
            if (!killed) MoveTo(pos);
        }

        internal override void Rewind()
        {
            RewindChildren();
            loop = 0;
        }

        void RewindChildren()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                items[i].tween?.Rewind();
            }
            position = -1f;
        }

        // Moves the timeline from the current position to b, updating the tweens it spans and
        // calling the callbacks it passes.
        void MoveTo(float b)
        {
            float a = position;
            position = b;
            if (b >= a)
            {
                for (int i = 0; i < items.Count && !killed; i++)
                {
                    Item it = items[i];
                    if (it.callback != null)
                    {
                        if (it.time > a && it.time <= b) it.callback();
                    }
                    else if (b >= it.time && a < it.time + it.tween.Duration()) it.tween.GotoNested(b - it.time);
                }
            }
            else
            {
                for (int i = items.Count - 1; i >= 0 && !killed; i--)
                {
                    Item it = items[i];
                    if (it.callback != null)
                    {
                        if (it.time >= b && it.time < a) it.callback();
                    }
                    else if (a > it.time && b < it.time + it.tween.Duration()) it.tween.GotoNested(b - it.time);
                }
            }
        }
    }
}
