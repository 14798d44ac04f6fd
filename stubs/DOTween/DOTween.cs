// Stand-in for the DOTween tweening library: the DOTween entry point, its enums and delegates, and the
// manager that runs every top-level tween once a frame on the engine's tween step.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);
    public delegate void TweenCallback();

    public enum Ease { Linear, InOutSine, OutQuad, InCubic, OutCubic }
    public enum LoopType { Restart, Yoyo }
    public enum LogBehaviour { ErrorsOnly }

    public static class DOTween
    {
        public static bool useSafeMode = true;

        public static void Init(bool recycleAllByDefault = false, bool useSafeMode = true, LogBehaviour logBehaviour = LogBehaviour.ErrorsOnly)
        {
            DOTween.useSafeMode = useSafeMode;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return ShortcutExtensions.Float(null, getter, setter, endValue, duration);
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return ShortcutExtensions.Vector(null, getter, setter, endValue, duration);
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }
    }

    // Holds the top-level tweens (those not nested in a sequence) and advances them after Update.
    internal static class TweenManager
    {
        static readonly List<Tween> active = new List<Tween>();

        static TweenManager()
        {
            Engine.TweenUpdate += Update;
        }

        internal static void Add(Tween t) { active.Add(t); }

        internal static void Remove(Tween t) { active.Remove(t); }

        static void Update()
        {
            float dt = Time.deltaTime;
            // Tweens made during this step (in callbacks) start on the next frame.
            foreach (Tween t in active.ToArray())
            {
                if (!t.killed && !t.sequenced) t.Tick(dt);
            }
            active.RemoveAll(t => t.killed || t.sequenced);
        }

        internal static int KillTarget(object target, bool complete)
        {
            int n = 0;
            foreach (Tween t in active.ToArray())
            {
                if (t.killed || t.sequenced || !ReferenceEquals(t.target, target)) continue;
                t.Kill(complete);
                n++;
            }
            active.RemoveAll(t => t.killed);
            return n;
        }
    }
}
