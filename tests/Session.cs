using UnityEngine;
using Xunit;

/// <summary>The game run inside the test process, as Player joins it: Setup once a process (as Player
/// loads it), then a fresh PlayScene for each round. Booted with the Currency and Levels cohorts,
/// whose unlockables exist only when they are on at the first Start.</summary>
public static class Session
{
    static bool booted;

    /// <summary>A new round on a road laid from the given seed.</summary>
    public static GameManager NewRound(int seed = 1)
    {
        Random.InitState(seed);
        if (!booted)
        {
            booted = true;
            Application.persistentDataPath = PlayerRun.NewDataDir();
            ABTestManager.TestingCurrency = ABTestManager.TestingLevels = true;
            Scenes.Register();
            Engine.LoadScene("Setup");
            Engine.Frames(40);
        }
        else
        {
            Engine.LoadScene("PlayScene");
            Engine.Frames(10);
        }
        Assert.Equal("PlayScene", Engine.SceneName);
        return GameManager.instance;
    }

    public static void Click(string name) => Assert.True(Program.Click(name), "no active button " + name);

    public static T Find<T>(string name) where T : Component
    {
        foreach (GameObject o in Engine.Objects) if (o.name == name) return o.GetComponent<T>();
        return null;
    }

    /// <summary>Steers toward the next road point ahead, as a player holding the screen's halves would.</summary>
    public static void Drive(int frames, System.Func<bool> until = null)
    {
        for (int i = 0; i < frames && (until == null || !until()); i++)
        {
            PlayerController pc = PlayerController.instance;
            Vector3 b = pc.transform.position, p = SplineController.GetNextPoint(b);
            float turn = Mathf.DeltaAngle(pc.rotationAngle, Mathf.Atan2(p.x - b.x, p.z - b.z) * Mathf.Rad2Deg);
            Input.mousePosition = new Vector3(turn < 0 ? 270 : 810, 960, 0);
            Input.SetMouseButton(0, Mathf.Abs(turn) > 1.5f);
            Engine.Frame();
        }
        Input.SetMouseButton(0, false);
    }
}
