// Stand-in for the Facebook SDK for Unity (Facebook.Unity.FB): initialization and the
// app-activation event. There is no Facebook here; it initializes at once and prints the event.
using System;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Action onInitComplete = null)
        {
            IsInitialized = true;
            Debug.Log("FB: initialized");
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
            Debug.Log("FB: app activated");
        }
    }
}
