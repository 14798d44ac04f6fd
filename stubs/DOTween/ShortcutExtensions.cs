// Stand-in for DOTween's extension methods: the chainable settings (ease, loops, relative, completion
// callback) and the shortcuts that tween transforms, UI and sprite properties, plus DOKill.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        // loops -1 repeats forever.
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetRelative<T>(this T t) where T : Tween
        {
            t.relative = true;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        internal static Tweener Float(object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Tweener.Create(target, getter, setter, endValue, duration, (a, b, e) => a + (b - a) * e, (a, b) => a + b);
        }

        internal static Tweener Vector(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, bool snapping = false)
        {
            DOSetter<Vector3> set = snapping
                ? v => setter(new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)))
                : setter;
            return Tweener.Create(target, getter, set, endValue, duration, (a, b, e) => a + (b - a) * e, (a, b) => a + b);
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenManager.KillTarget(target, complete);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector(target, () => target.position, v => target.position = v, endValue, duration, snapping);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
        {
            return Float(target, () => target.position.x, x => target.position = new Vector3(x, target.position.y, target.position.z), endValue, duration);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            return Float(target, () => target.position.y, y => target.position = new Vector3(target.position.x, y, target.position.z), endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);
        }

        // Turns by the shortest way to the rotation of the given Euler angles.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return Tweener.Create(target, () => target.rotation, q => target.rotation = q, Quaternion.Euler(endValue), duration,
                (a, b, e) => Quaternion.Slerp(a, b, e), (a, b) => a * b);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(Vector3.one * endValue, duration);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return Float(target, () => target.localScale.y, y => target.localScale = new Vector3(target.localScale.x, y, target.localScale.z), endValue, duration);
        }

        // Swings the scale to start + punch and back, vibrato half-swings a second, decaying to the start scale.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            int n = Mathf.Max(2, Mathf.RoundToInt(vibrato * duration));
            return Tweener.Create(target, () => target.localScale, v => target.localScale = v, punch, duration,
                (from, p, e) =>
                {
                    float w = Mathf.Sin(e * n * Mathf.PI);
                    if (w < 0f) w *= Mathf.Clamp01(elasticity);
                    return from + p * (w * (1f - e));
                },
                (from, p) => p).SetEase(Ease.Linear);
        }

        // Shakes the local rotation through vibrato random offsets a second (decaying when fadeOut), ending at the start.
        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            int n = Mathf.Max(2, Mathf.RoundToInt(vibrato * duration));
            Vector3[] points = new Vector3[n + 1];
            // Randomness here only shrinks each offset, by up to randomness/180 of its size, and
            // every offset keeps the direction of strength with alternating sign. DOTween instead
            // uses randomness as an angle in degrees by which it turns each shake direction at
            // random.
            float spread = Mathf.Clamp01(randomness / 180f);
            for (int i = 1; i < n; i++)
            {
                float amp = fadeOut ? 1f - (float)i / n : 1f;
                float sign = i % 2 == 1 ? 1f : -1f;
                points[i] = strength * (sign * amp * (1f - spread * Random.value));
            }
            return Tweener.Create(target, () => target.localRotation, q => target.localRotation = q, Quaternion.identity, duration,
                (from, unused, e) =>
                {
                    float s = Mathf.Clamp01(e) * n;
                    int i = Mathf.Min((int)s, n - 1);
                    return from * Quaternion.Euler(Vector3.Lerp(points[i], points[i + 1], s - i));
                },
                (from, unused) => from).SetEase(Ease.Linear);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return Float(target, () => target.alpha, a => target.alpha = a, endValue, duration);
        }

        public static Tweener DOFade(this Text target, float endValue, float duration)
        {
            return Float(target, () => target.color.a, a =>
            {
                Color c = target.color;
                target.color = new Color(c.r, c.g, c.b, a);
            }, endValue, duration);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return Float(target, () => target.color.a, a =>
            {
                Color c = target.color;
                target.color = new Color(c.r, c.g, c.b, a);
            }, endValue, duration);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return Float(target, () => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration);
        }
    }
}
