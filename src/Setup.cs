using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using FB = Facebook.Unity.FB;

public class Setup : MonoBehaviour
{
    private void Awake()
    {
        // FB.Init is only called when the SDK is not yet running; otherwise the activation is sent
        // straight away.
        if (!FB.IsInitialized)
        {
            // Initialize the Facebook SDK
            FB.Init(InitCallback);
        }
        else
        {
            // Already initialized, signal an app activation App Event
            FB.ActivateApp();
        }
    }

    private void InitCallback()
    {
        if (FB.IsInitialized)
        {
            // Signal an app activation App Event
            FB.ActivateApp();
        }
        else
        {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    private void Start()
    {
        Application.targetFrameRate = 60;

        // Increment how many sessions the user has done
        DataManager.IncSessions();


        // Move to play scene
        Invoke("GoToPlayScene", 0.65f);
    }

    private void GoToPlayScene()
    {
        SceneManager.LoadScene("PlayScene");
    }

    // Update is called once per frame
    void Update()
    {

    }
}
