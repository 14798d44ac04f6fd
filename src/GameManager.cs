/*
 * Runs one round of the game scene. Awake registers the static instance and loads the stored
 * currency. Start builds the first track chunk and chains five more from it, and Update adds one
 * chunk each time the player comes within 400 units of the last chunk's end. SetScore, SkipBonus
 * and AddPoints share the combo counter and two DOTween sequences for the popup texts. A death
 * goes through MakeGameOver, which either offers one rewarded-video continue or calls EndGame;
 * EndGame reports the round once and saves the best score and currency, and Retry then reloads the
 * scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using UnityEngine.Analytics;
using Dreamteck.Splines;


public class GameManager : MonoBehaviour
{

    /// <summary>
    /// Awake sets this to the newest instance, so a reloaded scene replaces it and other code
    /// reaches the current manager through it.
    /// </summary>
    public static GameManager instance = null;
    public GameObject continueOverlay;

    public GameObject tutorial;
    public GameObject splineChunk;
    public GameObject splinePerfect;
    public float baseSpeedIncrease = 20;
    public Text scoreText;

    public Image deathOverlay;

    public GameObject gameOverPopup;
    public Text gameOverScoreText;
    public Text bestScoreText;

    public GameObject player;
    public Text scorePopupText;
    public Text perfectPopupText;

    public GameObject removeAdsButton;

	public SkinMatController matController;

    /// <summary>
    /// A float so Update can show it with F0; it is cast to int when it is saved, reported or shown
    /// in the game over popup.
    /// </summary>
    public float score = 0;
    private bool hasStarted = false;

    private Vector3 chunkEndPoint;
    private SplineController lastChunk;

    private Vector3 scorePopupStartPos;
    private Vector3 perfectPopupStartPos;

    private float startTime;
    private float startY;
    /// <summary>
    /// Update uses this directly as the alpha of deathOverlay every frame, so it is expected to
    /// stay in 0..1; a completed rewarded video sets it back to 0.
    /// </summary>
    public float deathPercent = 0;

    /// <summary>
    /// Counts perfect scores in a row. SetScore caps it at 4 and resets it on any non-perfect
    /// score; it picks the perfect phrase and is added to each scored point.
    /// </summary>
    int combo = 0;

    private const int askRateGameNum = 18;

    /// <summary>
    /// Localization keys picked by combo or bonus minus one, so entry 0 is for 1 and the last entry
    /// is for 4 or more.
    /// </summary>
    string[] perfectStrings = new string[] { "nice", "cool", "awesome", "amazing" };
    string[] skipStrings = new string[] { "nice_skip", "cool_skip", "awesome_skip", "amazing_skip" };

    /// <summary>
    /// Stays 0 until Start finishes, then Update raises it by one per frame up to 50; StartGame
    /// ignores input until it reaches 5.
    /// </summary>
    private int frameCountAfterSetup = 0;

    public GameObject EndGameLoadSpinner;
    public GameObject EndGameText;
    public GameObject StartGameLoadSpinner;
    public GameObject StartGameText;
    /// <summary>
    /// Runs before Start on this object, so the static spline list is cleared and Currency is
    /// reloaded from storage before any chunk is built.
    /// </summary>
    private void Awake()
    {
        instance = this;

        SplineController.ResetSplineList();
        Currency = DataManager.GetCurrency();

        currencyDisplayText = currencyDisplay.gameObject.GetComponent<Text>();

        if (!ABTestManager.TestingCurrency)
        {
            currencyDisplay.gameObject.SetActive(false);
        }
        MaterialController.newGame = true;
    }
    /// <summary>
    /// Adds points with no combo and no popup, unlike SetScore.
    /// </summary>
    public void AddPoints(int points)
    {
        score += points;
    }

    public int GetCombo()
    {
        return combo;
    }

    /// <summary>
    /// Does nothing unless the scoring test is on. The bonus is clamped to 1..4, so a bonus of 7
    /// adds 4 and shows the fourth skip phrase. scoreText shows the bonus itself until Update
    /// writes the total on the next frame.
    /// </summary>
    public void SkipBonus(int bonus)
    {
        if (!ABTestManager.TestingScoring)
        {
            return;
        }

        bonus = Mathf.Clamp(bonus, 1, 4);
        score += bonus;
        scoreText.text = bonus.ToString();

        // Killing the running sequences stops an older popup from still moving or fading the same
        // texts while the new one plays.
        if (scoreSeq != null)
        {
            scoreSeq.Kill();
        }
        if (perfectSeq != null)
        {
            perfectSeq.Kill();
        }

        // Scale, position and alpha are reset because a killed sequence leaves them wherever it
        // stopped.
        scorePopupText.transform.localScale = Vector3.one;
        perfectPopupText.transform.localScale = Vector3.one;

        scorePopupText.gameObject.SetActive(true);
        perfectPopupText.gameObject.SetActive(true);


        scorePopupText.text = "+" + bonus.ToString();
        perfectPopupText.text = LocalizationManager.instance.GetLocalizedValue(skipStrings[Mathf.Min(skipStrings.Length - 1, bonus - 1)]);


        scorePopupText.transform.position = scorePopupStartPos;
        perfectPopupText.transform.position = perfectPopupStartPos;

        scorePopupText.color = new Color(scorePopupText.color.r, scorePopupText.color.g, scorePopupText.color.b, 1);
        perfectPopupText.color = new Color(perfectPopupText.color.r, perfectPopupText.color.g, perfectPopupText.color.b, 1);
        // Each popup punches for 0.25 s, rises 25 units over 0.5 s, fades over 0.25 s and then
        // hides itself.
        scoreSeq = DOTween.Sequence();
        scoreSeq.Append(scorePopupText.transform.DOPunchScale(Vector3.one * 1.25f, 0.25f));
        scoreSeq.Append(scorePopupText.transform.DOMove(scorePopupStartPos + Vector3.up * 25, 0.5f, false));
        scoreSeq.Append(scorePopupText.DOFade(0, 0.25f));
        scoreSeq.OnComplete(() => {
            scorePopupText.gameObject.SetActive(false);
        });


        perfectSeq = DOTween.Sequence();
        perfectSeq.Append(perfectPopupText.transform.DOPunchScale(Vector3.one * 1.25f, 0.25f));
        perfectSeq.Append(perfectPopupText.transform.DOMove(perfectPopupStartPos + Vector3.up * 25, 0.5f, false));
        perfectSeq.Append(perfectPopupText.DOFade(0, 0.25f));
        perfectSeq.OnComplete(() =>
        {
            perfectPopupText.gameObject.SetActive(false);
        });
    }

    public void UpdateSkins()
    {
        matController.UpdateMaterialTexture();
        player.GetComponent<PlayerController>().UpdateSkin();
    }

    /// <summary>
    /// Called from Start, so the remove-ads button matches the premium state at the start of each
    /// round.
    /// </summary>
    public void RefreshRemoveAdsButton()
    {
        if (VoodooSauce.IsPremium())
        {
            removeAdsButton.SetActive(false);

            print("is premium");
        }
        else
        {
            removeAdsButton.SetActive(true);

            print("is NOT premium");
        }
    }

    /// <summary>
    /// Combo is updated first: a perfect call raises it by one up to 4, and any other call sets it
    /// to zero. Without the scoring test, score is simply replaced by points. With the test, points
    /// plus combo is added: with points 1, three perfects in a row add 2, 3 and 4, and a miss then
    /// adds 1.
    /// </summary>
    public void SetScore(int points, bool perfect = false)
    {
        if (perfect && combo < 4)
        {
            combo++;

        }
        else if (!perfect)
        {
            combo = 0;
        }

        if (!ABTestManager.TestingScoring)
        {
            score = points;
        }
        else
        {
            score += points + combo;

            scorePopupText.transform.localScale = Vector3.one;
            perfectPopupText.transform.localScale = Vector3.one;

            // The same combo bonus goes into the shared Checkpoint.bonusOffset, which Start resets
            // to 0 each round.
            Checkpoint.bonusOffset += combo;

            if (combo > 0)
            {

                if (scoreSeq != null)
                {
                    scoreSeq.Kill();
                }
                if (perfectSeq != null)
                {
                    perfectSeq.Kill();
                }

                scorePopupText.gameObject.SetActive(true);
                perfectPopupText.gameObject.SetActive(true);


                // Shows 1 + combo, which matches the amount added when points is 1; with combo 2
                // it shows +3 and the second phrase.
                scorePopupText.text = "+" + (1 + combo).ToString();
                perfectPopupText.text = LocalizationManager.instance.GetLocalizedValue(perfectStrings[Mathf.Min(perfectStrings.Length - 1, combo - 1)]);


                scorePopupText.transform.position = scorePopupStartPos;
                perfectPopupText.transform.position = perfectPopupStartPos;

                scorePopupText.color = new Color(scorePopupText.color.r, scorePopupText.color.g, scorePopupText.color.b, 1);
                perfectPopupText.color = new Color(perfectPopupText.color.r, perfectPopupText.color.g, perfectPopupText.color.b, 1);
                scoreSeq = DOTween.Sequence();
                scoreSeq.Append(scorePopupText.transform.DOPunchScale(Vector3.one * 1.25f, 0.25f));
                scoreSeq.Append(scorePopupText.transform.DOMove(scorePopupStartPos + Vector3.up * 25, 0.5f, false));
                scoreSeq.Append(scorePopupText.DOFade(0, 0.25f));
                scoreSeq.OnComplete(() =>
                {
                    scorePopupText.gameObject.SetActive(false);
                });


                perfectSeq = DOTween.Sequence();
                perfectSeq.Append(perfectPopupText.transform.DOPunchScale(Vector3.one * 1.25f, 0.25f));
                perfectSeq.Append(perfectPopupText.transform.DOMove(perfectPopupStartPos + Vector3.up * 25, 0.5f, false));
                perfectSeq.Append(perfectPopupText.DOFade(0, 0.25f));
                perfectSeq.OnComplete(() =>
                {
                    perfectPopupText.gameObject.SetActive(false);
                });
            }
            else
            {


                // With no combo only the score popup restarts, and the perfect popup is left to
                // finish on its own; here the punch lasts 0.5 s.
                if (scoreSeq != null)
                {
                    scoreSeq.Kill();
                }

                scorePopupText.transform.position = scorePopupStartPos;

                scorePopupText.color = new Color(scorePopupText.color.r, scorePopupText.color.g, scorePopupText.color.b, 1);
                scoreSeq = DOTween.Sequence();

                scorePopupText.gameObject.SetActive(true);
                scorePopupText.text = "+" + 1;
                scoreSeq.Append(scorePopupText.transform.DOPunchScale(Vector3.one * 1.25f, 0.5f));
                scoreSeq.Append(scorePopupText.transform.DOMove(scorePopupStartPos + Vector3.up * 25, 0.5f, false));
                scoreSeq.Append(scorePopupText.DOFade(0, 0.25f));
                scoreSeq.OnComplete(() =>
                {
                    scorePopupText.gameObject.SetActive(false);
                });
            }
        }
    }

    /// <summary>
    /// Resets state shared across rounds (challenge round, frame rate, time scale, spline statics
    /// and bonus offset) before it builds the track.
    /// </summary>
    void Start()
    {
        ChallengeManager.BeginRound();

        Application.targetFrameRate = 60;
        Time.timeScale = 1;


        UpdateSkins();

        SplineController.Reset();
        Checkpoint.bonusOffset = 0;

        GameObject go = Instantiate(splineChunk);
        SplineController s = go.GetComponent<SplineController>();

        // The first chunk runs from 2 units below the origin to 25 forward and 6 down, with up
        // normals at both ends; its last point becomes chunkEndPoint, which Update measures the
        // player against.
        Vector3 o = Vector3.down * 2;
        Vector3 end = Vector3.forward * 25 + Vector3.down * 6;
        s.InitializePoints(o, end, Vector3.up, Vector3.up, false);


        lastChunk = s;

        chunkEndPoint = lastChunk.sc.GetPoint(lastChunk.sc.pointCount - 1).position;

        startY = player.transform.position.y;

        gameOverPopup.SetActive(false);

        print("start");
        startTime = Time.time;

        tutorial.SetActive(true);

        scorePopupText.gameObject.SetActive(false);
        perfectPopupText.gameObject.SetActive(false);

        // The popup start positions are captured from the layout here, and every popup animation
        // resets to them.
        scorePopupStartPos = scorePopupText.transform.position;
        perfectPopupStartPos = perfectPopupText.transform.position;

        // Each chained chunk starts from the previous chunk's last two points, so six chunks exist
        // before the first Update.
        for (int i = 0; i < 5; i++)
        {
            MakeChunkBatched();
        }

        // Setting this to 1 starts the frame count in Update.
        frameCountAfterSetup = 1;
        RefreshRemoveAdsButton();

        print("games played: " + DataManager.GetGamesPlayed());

        VoodooSauce.ShowCrossPromo();
    }
    public void StartFeverMode()
    {
        CameraController.instance.FeverBackground();

        PlayerController.instance.SetBoost(true);
    }

    public void EndFeverMode()
    {
        CameraController.instance.DefaultBackground();

        PlayerController.instance.SetBoost(false);
    }

    /// <summary>
    /// The continue offer appears only when the player was moved back to a safe spot, a rewarded
    /// video is ready and no continue has been used this round. That branch saves the best score
    /// but leaves the reporting and the currency save to EndGame, which runs later from Retry or
    /// ContinueSkipOrTimeout.
    /// </summary>
    public void MakeGameOver()
    {
        bool lastSafeLocation = PlayerController.instance.ValidateAndMoveToLastSafeLocation();

        if (lastSafeLocation && VoodooSauce.IsRewardedVideoAvailable() && !hasContinued)
        {
            continuePrompt.SetActive(true);
            gameOverPopup.SetActive(true);
            gameOverScoreText.text = ((int)score).ToString();

            // The best score is read and written under the key "best": with 12 stored and a score
            // of 15.6, it becomes 15.
            int best = PlayerPrefs.GetInt("best", 0);
            if (score > best)
            {
                best = (int)score;
            }
            PlayerPrefs.SetInt("best", best);
            PlayerPrefs.Save();
            bestScoreText.text = best.ToString();
        }
        else
        {
            continuePrompt.SetActive(false);
            EndGame();
        }

        VoodooSauce.ShowCrossPromo();
    }

    /// <summary>
    /// Receives whether the video was watched to the end. Only a completed view shows the continue
    /// overlay, clears the death tint and tells the challenge system about the revive.
    /// </summary>
    void RVCallback(bool completed)
    {
        print("rvcallback: " + completed);
        if (completed)
        {
            VoodooSauce.HideCrossPromo();
            continueOverlay.SetActive(true);
            gameOverPopup.SetActive(false);
            deathPercent = 0;

            ChallengeManager.Revived();

        }
    }

    /// <summary>
    /// hasContinued is set when the video is requested, not when it completes, so a skipped video
    /// still uses up the round's one continue; the 90 makes Retry ignore calls for about 90 frames.
    /// </summary>
    public void Continue()
    {
        if (disableContinueOption)
        {
            return;
        }

        VoodooSauce.ShowRewardedVideo(RVCallback);
        hasContinued = true;
        framesSinceContinue = 90;
    }
    /// <summary>
    /// Blocks any further Continue calls for the rest of the round, then finishes it.
    /// </summary>
    public void ContinueSkipOrTimeout()
    {
        disableContinueOption = true;

        EndGame();
    }
    /// <summary>
    /// Shows the final and best scores on every call. The reporting (games played, an analytics
    /// event with the score and seconds since Start, the leaderboard, the game-finished hook and
    /// the challenge end) runs only on the first call of a round. The currency is saved on every
    /// call.
    /// </summary>
    private void EndGame()
    {
        gameOverPopup.SetActive(true);
        gameOverScoreText.text = ((int)score).ToString();

        int best = PlayerPrefs.GetInt("best", 0);
        if (score > best)
        {
            best = (int)score;
        }
        PlayerPrefs.SetInt("best", best);
        PlayerPrefs.Save();
        bestScoreText.text = best.ToString();

        if (!hasCalledAnalytics)
        {


            DataManager.IncGamesPlayed();

            string eventName = "GameOver";
            Dictionary<string, object> eventParameters = new Dictionary<string, object>();
            eventParameters.Add("score", (int)score);
            eventParameters.Add("time", Time.time - startTime);
            Analytics.CustomEvent(eventName, eventParameters);
            print("Reported score and ended game");

            Social.ReportScore((long)score, "TwistyRoad.HighScore", ReportScoreCallback);

            VoodooSauce.OnGameFinished(score);

            ChallengeManager.EndRound((int)score);
        }
        hasCalledAnalytics = true;


        DataManager.SetCurrency(Currency);


    }

    void InterstitialCompleteCallback()
    {
        print("ad callback");
    }

    public void Leaderboard()
    {
        Social.ShowLeaderboardUI();
    }

    void ReportScoreCallback(bool success)
    {
        if (success)
        {
            print("score submission sucessfull");
        }
        else
        {
            print("score submission failed");
        }
    }
    /// <summary>
    /// Ignored while framesSinceContinue is above 0. It runs EndGame's one-time reporting if that
    /// has not happened yet, then reloads PlayScene, which builds a fresh manager.
    /// </summary>
    public void Retry()
    {
        if (framesSinceContinue > 0)
        {
            return;
        }
        if (!hasCalledAnalytics)
        {
            EndGame();
        }

        print("Skip ad info- Num session: " + DataManager.GetSessions() + " , time: " + Time.time);
        VoodooSauce.ShowInterstitial(InterstitialCompleteCallback);

        SceneManager.LoadScene("PlayScene");

    }

    /// <summary>
    /// Ignored until frameCountAfterSetup reaches 5, the same point at which Update swaps the
    /// loading spinner for the start text.
    /// </summary>
    public void StartGame()
    {
        if (frameCountAfterSetup < 5)
        {
            return;
        }
        VoodooSauce.HideCrossPromo();
        hasStarted = true;
        player.GetComponent<PlayerController>().StartGame();

        tutorial.SetActive(false);

        if (ABTestManager.TestingCurrency)
        {
            currencyDisplay.DOAnchorPosY(-9, 0.5f);
        }

        VoodooSauce.OnGameStarted();
    }

    /// <summary>
    /// Resumes play after a revive and hides the continue overlay, skipping the frame check and the
    /// tutorial handling done by StartGame.
    /// </summary>
    public void ContinueGame()
    {
        hasStarted = true;
        player.GetComponent<PlayerController>().StartGame();

       continueOverlay.SetActive(false);
    }

    /// <summary>
    /// Flipped after each chained chunk, so chunks alternate between gap and no gap, starting with
    /// no gap.
    /// </summary>
    bool isGap = false;

    void Update()
    {
        if(frameCountAfterSetup >= 1 && frameCountAfterSetup < 50)
        {
            frameCountAfterSetup++;
        }

        if(frameCountAfterSetup >= 5)
        {
            StartGameLoadSpinner.SetActive(false);
            StartGameText.SetActive(true);
        }

        // Counts down to -1 and stops there; Retry only checks whether it is above 0.
        if(framesSinceContinue >= 0)
        {
            framesSinceContinue--;
        }

        // Builds at most one chunk per frame, so a large distance is filled over several frames.
        if ((player.transform.position - chunkEndPoint).magnitude < 400)
        {
            GameObject go = Instantiate(splineChunk);
            SplineController s = go.GetComponent<SplineController>();

            SplinePoint[] points = lastChunk.sc.GetPoints();
            int pointCount = lastChunk.sc.pointCount;
            // The new chunk is given the previous chunk's last two points and their normals, so
            // the previous chunk must have at least two points.
            s.InitializePoints(points[pointCount - 2].position, points[pointCount - 1].position, points[pointCount - 2].normal,points[pointCount - 1].normal, isGap);
            lastChunk = s;
            chunkEndPoint = lastChunk.sc.GetPoint(lastChunk.sc.pointCount - 1).position;


            isGap = !isGap;
        }
        scoreText.text = score.ToString("F0");
        deathOverlay.color = new Color(deathOverlay.color.r, deathOverlay.color.g, deathOverlay.color.b, deathPercent);

        if (ABTestManager.TestingCurrency)
        {
            currencyDisplayText.text = Currency.ToString();
        }
    }

    /// <summary>
    /// Same chaining as in Update but without the distance check; Start uses it to build the track
    /// ahead.
    /// </summary>
    private void MakeChunkBatched()
    {
        GameObject go = Instantiate(splineChunk);
        SplineController s = go.GetComponent<SplineController>();

        SplinePoint[] points = lastChunk.sc.GetPoints();
        int pointCount = lastChunk.sc.pointCount;
        s.InitializePoints(points[pointCount - 2].position, points[pointCount - 1].position, points[pointCount - 2].normal, points[pointCount - 1].normal, isGap);
        lastChunk = s;
        chunkEndPoint = lastChunk.sc.GetPoint(lastChunk.sc.pointCount - 1).position;


        isGap = !isGap;
    }

    /// <summary>
    /// Static, so it outlives scene reloads, but Awake reloads it from DataManager each round and
    /// EndGame writes it back; pickups only change this field in between.
    /// </summary>
    public static int Currency = 0;
    public RectTransform currencyDisplay;
    private Text currencyDisplayText;

    public void AddCurrencyPickup(int amt)
    {
        Currency += amt;
    }

    /// <summary>
    /// Kept so that a new popup can kill the sequence that is still running.
    /// </summary>
    Sequence scoreSeq;
    Sequence perfectSeq;

    bool hasContinued = false;

    public GameObject continuePrompt;
    private int framesSinceContinue = 0;

    private bool disableContinueOption = false;

    /// <summary>
    /// Makes EndGame report only once per round; only the scene reload resets it.
    /// </summary>
    private bool hasCalledAnalytics = false;
}
