using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the levels; challenges of the Levels cohort count the completed ones.
/// </summary>
public class LevelManager : MonoBehaviour
{
    public static LevelManager instance;

    public List<Level> levels = new List<Level>();

    void Awake()
    {
        // The first one lives on across scene loads; a later copy removes itself.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public int GetNumberCompleted()
    {
        int count = 0;
        foreach (Level level in levels)
        {
            if (level.isCompleted)
            {
                count++;
            }
        }
        return count;
    }
}
