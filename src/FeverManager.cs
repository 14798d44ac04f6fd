using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Skips fill the fever points. The skip that reaches pointsToFever starts fever at once, so the
/// ball turns that landing into the boost hop; the hop's end (SetAnimationComplete) starts the
/// fever's time, and when feverDuration has run out fever ends and the points start again.
/// </summary>
public class FeverManager : MonoBehaviour
{
    public static FeverManager Instance;

    public int pointsToFever = 4;
    public float feverDuration = 4f;
    /// <summary>
    /// Fills with the points, then empties as the fever's time runs out.
    /// </summary>
    public Image feverBar;

    private int points = 0;
    private bool inFever = false;
    private bool isTiming = false;
    private float timeLeft = 0;

    void Awake()
    {
        Instance = this;
        feverBar.fillAmount = 0;
    }

    public void IncPoints(int n)
    {
        // Skips during fever do not count toward the next one.
        if (inFever)
        {
            return;
        }
        points += n;
        feverBar.fillAmount = Mathf.Min(1f, (float)points / pointsToFever);
        if (points >= pointsToFever)
        {
            inFever = true;
            isTiming = false;
            GameManager.instance.StartFeverMode();
        }
    }

    public void SetAnimationComplete()
    {
        // Only the first hop end of a fever starts its time.
        if (!inFever || isTiming)
        {
            return;
        }
        isTiming = true;
        timeLeft = feverDuration;
    }

    void Update()
    {
        if (!isTiming)
        {
            return;
        }
        timeLeft -= Time.deltaTime;
        feverBar.fillAmount = Mathf.Max(0f, timeLeft / feverDuration);
        if (timeLeft <= 0)
        {
            isTiming = false;
            inFever = false;
            points = 0;
            GameManager.instance.EndFeverMode();
        }
    }
}
