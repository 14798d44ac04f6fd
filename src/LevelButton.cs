/*
 * Shows one level on a button. Start picks the first level not yet completed, clamped to the last
 * level, and Setup sets the sprite, the completed and new badges and the name from it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LevelButton : MonoBehaviour {

    public Sprite completedSprite;
    public Sprite notCompletedSprite;

    public Text leveNumberText;

    public GameObject newImg;
    public GameObject completedImg;

    private string id;
    private Level level;

    private Button button;

    void Awake()
    {
        button = GetComponent<Button>();
    }

    /// <summary>
    /// With 3 of 5 levels completed it shows levels[3]; with all 5 completed the index is clamped
    /// to 4.
    /// </summary>
    void Start ()
    {
        // Shows the level to play next: the first one not yet completed.
        Setup(LevelManager.instance.levels[Mathf.Min(LevelManager.instance.GetNumberCompleted(), LevelManager.instance.levels.Count - 1)]);
    }
	
    /// <summary>
    /// Keeps the level for GetLevel and GetDescription; the new badge stays visible until the level
    /// has been played.
    /// </summary>
    public void Setup(Level level)
    {
        this.level = level;
         if(level.isCompleted)
        {
            button.image.sprite = completedSprite;
            completedImg.SetActive(true);
        }
         else
        {
            button.image.sprite = notCompletedSprite;
            completedImg.SetActive(false);
        }

        if(level.hasPlayed)
        {
            newImg.SetActive(false);
        }
        else
        {
            newImg.SetActive(true);
        }

        leveNumberText.text = level.name;
    }

    public Level GetLevel()
    {
        return level;
    }

    public string GetDescription()
    {
        return level.description;
    }

    public void Focus()
    {
        
    }

    public void Click()
    {
    }

	void Update () {
		
	}
}
