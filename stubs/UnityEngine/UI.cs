// Stand-in for Unity's UI (Text, Image, Button, CanvasGroup, HorizontalLayoutGroup), events, and
// the outside services the engine fronts: Analytics and Social (not here: they print what they
// are given) and the purchasing enums.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
    }

    public class RectOffset
    {
        public int left, right;
    }

    public static class Social
    {
        /// <summary>No user is signed in, so the report is unsuccessful.</summary>
        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Console.WriteLine("Social.ReportScore: " + score + " to " + board);
            callback?.Invoke(false);
        }
        public static void ShowLeaderboardUI() => Console.WriteLine("Social.ShowLeaderboardUI");
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction a) => listeners.Add(a);
        public void Invoke() { foreach (UnityAction a in listeners.ToList()) a(); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
        public Font font;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class Button : MonoBehaviour
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();
        Image imageValue;
        public Image image { get => imageValue ?? GetComponent<Image>(); set => imageValue = value; }
    }

    /// <summary>Lays its active children out left to right after padding.left, each as wide as its sizeDelta.x times its scale.</summary>
    public class HorizontalLayoutGroup : MonoBehaviour
    {
        public RectOffset padding = new RectOffset();
        public float spacing;

        public void SetLayoutHorizontal()
        {
            float x = padding.left;
            foreach (Transform t in transform.children.Where(c => c.gameObject.activeSelf))
            {
                float w = (t is RectTransform r ? r.sizeDelta.x : 0) * t.localScale.x;
                t.localPosition = new Vector3(x + w / 2, t.localPosition.y, t.localPosition.z);
                x += w + spacing;
            }
        }
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string name, IDictionary<string, object> data) =>
            Console.WriteLine("Analytics: " + name + " " + string.Join(", ", data.Select(p => p.Key + "=" + p.Value)));
    }
}

namespace UnityEngine.Purchasing
{
    public enum InitializationFailureReason { PurchasingUnavailable }
    public enum PurchaseFailureReason { PurchasingUnavailable }
}

namespace UnityEngine.Purchasing.Security
{
    /// <summary>Receipt validation is not here; the namespace stands so the scripts' imports resolve.</summary>
    public class CrossPlatformValidator { }
}
