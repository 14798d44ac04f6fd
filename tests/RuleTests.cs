/*
 * Checks the rules the end-to-end jobs rest on, inside the test process. These cover how
 * ChallengeManager counts each challenge kind and unlocks at its target, coin purchases, save
 * loading, score combos, the death timer, skip detection, the rate prompt, premium, fever timing
 * and road numbering. The engine and the running totals are shared with InProcessJobTests, so
 * targets are set relative to the current totals. Global switches are put back at the end or in
 * finally blocks.
 */
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
[Collection("engine")]
public class RuleTests
{
    /// <summary>
    /// Looks up an unlockable, checks the lookup returned that ID, and relocks it with a new
    /// target, so each check starts locked whatever earlier tests unlocked.
    /// </summary>
    static Unlockable Arm(string id, int target)
    {
        Unlockable u = ChallengeManager.FindByID(id);
        Assert.Equal(id, u.ID);
        u.isUnlocked = false;
        u.targetValue = target;
        return u;
    }

    /// <summary>
    /// One round as ChallengeManager sees it: begin, whatever the test injects mid-round, then end
    /// with the given score, which is when unlocks are checked.
    /// </summary>
    static void Round(int score, System.Action during = null)
    {
        ChallengeManager.BeginRound();
        during?.Invoke();
        ChallengeManager.EndRound(score);
    }

    [Fact]
    public void ChallengeManager_EndRoundUnlocksEachBucketOnlyAtItsTarget()
    {
        Session.NewRound();
        // Totals carry across rounds, so a step of 10 is reached by 9 and then 1, not by either
        // alone.
        Unlockable u = Arm("score_100_points_total", ChallengeManager.PointsScoredTotal + 10);
        Round(9); Assert.False(u.isUnlocked); Round(1); Assert.True(u.isUnlocked);
        u = Arm("score_10_points_in_round", 50);
        // A per-round target of 50 doesn't add up across rounds: 49 fails, and a single round of
        // 50 unlocks.
        Round(49); Assert.False(u.isUnlocked); Round(50); Assert.True(u.isUnlocked);
        u = Arm("play_2_games", ChallengeManager.GamesPlayedTotal + 2);
        Round(0); Assert.False(u.isUnlocked); Round(0); Assert.True(u.isUnlocked);
        u = Arm("revive_1_time_total", ChallengeManager.RevivesUsedTotal + 1);
        Round(0); Assert.False(u.isUnlocked); Round(0, ChallengeManager.Revived); Assert.True(u.isUnlocked);
        u = Arm("smash_250_gates_total", ChallengeManager.GlassSmashedTotal + 1);
        // One GlassHit(3) adds three smashed gates, enough for a target one above the total.
        Round(0); Assert.False(u.isUnlocked); Round(0, () => ChallengeManager.GlassHit(3)); Assert.True(u.isUnlocked);
        u = Arm("skip_30_time_total", ChallengeManager.SkipsTotal + 1);
        Round(0); Assert.False(u.isUnlocked); Round(0, ChallengeManager.Skipped); Assert.True(u.isUnlocked);
        u = Arm("skip_6_times_in_round", 2);
        // Skips in a round start again each round, so the target of 2 is met only by the round
        // with two skips.
        Round(0, ChallengeManager.Skipped); Assert.False(u.isUnlocked);
        Round(0, () => { ChallengeManager.Skipped(); ChallengeManager.Skipped(); }); Assert.True(u.isUnlocked);
        u = Arm("roll_100_distance_total", ChallengeManager.DistanceRolledTotal + 3);
        // Distances add as floats across rounds: 2.4 misses a step of 3, and 2.4 + 0.6 reaches it.
        // Grinding 1.4 twice gives 2.8 against a step of 2.
        Round(0, () => ChallengeManager.RollDistance(2.4f)); Assert.False(u.isUnlocked);
        Round(0, () => ChallengeManager.RollDistance(0.6f)); Assert.True(u.isUnlocked);
        u = Arm("grind_15_seconds", ChallengeManager.GrindTotal + 2);
        Round(0, () => ChallengeManager.GrindDistance(1.4f)); Assert.False(u.isUnlocked);
        Round(0, () => ChallengeManager.GrindDistance(1.4f)); Assert.True(u.isUnlocked);
        u = Arm("score_21", 21);
        // score_21 needs the round's score to equal 21, so 22 and 20 both fail.
        Round(22); Assert.False(u.isUnlocked); Round(20); Assert.False(u.isUnlocked); Round(21); Assert.True(u.isUnlocked);
        // An unlock is saved as "<id>.gd" in the persistent data folder.
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "score_21.gd")));
    }

    [Fact]
    public void ChallengeManager_EndLevelCountsCompletedLevels()
    {
        Session.NewRound();
        Unlockable one = Arm("complete_1_level", 1), five = Arm("complete_5_levels", 5), fifteen = Arm("complete_15_levels", 15);
        // With no level completed nothing unlocks, and with the first five completed the 1- and
        // 5-level targets unlock but the 15-level target doesn't.
        ChallengeManager.EndLevel();
        Assert.False(one.isUnlocked);
        for (int i = 0; i < 5; i++) LevelManager.instance.levels[i].isCompleted = true;
        ChallengeManager.EndLevel();
        Assert.True(one.isUnlocked);
        Assert.True(five.isUnlocked);
        Assert.False(fifteen.isUnlocked);
        Assert.Equal(5, new Unlockable("t", 1, Unlockable.Challenge.LevelsTotal, Unlockable.Reward.Ball).GetCurrentValue());
        // The completion flags live on the shared LevelManager, so they are cleared for later
        // tests.
        foreach (Level l in LevelManager.instance.levels) l.isCompleted = false;
    }

    [Fact]
    public void ChallengeManager_UnlockCurrencyChallengeNeedsEnoughCoins()
    {
        Session.NewRound();
        Unlockable u = Arm("currency_ball_1", 50);
        GameManager.Currency = 40;
        // 40 coins against a price of 50 leave the skin locked and the coins untouched.
        ChallengeManager.UnlockCurrencyChallenge(u);
        Assert.False(u.isUnlocked);
        Assert.Equal(40, GameManager.Currency);
        GameManager.Currency = 60;
        ChallengeManager.UnlockCurrencyChallenge(u);
        // At 60 coins the unlock also marks popup and notification as seen, and 60 − 50 leaves 10
        // both in GameManager and in DataManager.
        Assert.True(u.isUnlocked && u.hasPopupSeen && u.hasNotifySeen);
        Assert.Equal(10, GameManager.Currency);
        Assert.Equal(10, DataManager.GetCurrency());
        // A second call doesn't charge again.
        ChallengeManager.UnlockCurrencyChallenge(u);
        Assert.Equal(10, GameManager.Currency);
    }

    [Fact]
    public void ChallengeManager_ASecondManagerListsEachUnlockableOnce()
    {
        Session.NewRound();
        int balls = ChallengeManager.GetBallUnlockables().Count;
        // Loading Setup again brings up a second manager, and the ball list must not gain
        // duplicates.
        Engine.LoadScene("Setup");
        Engine.Frames(40);
        Assert.Equal(balls, ChallengeManager.GetBallUnlockables().Count);
    }

    [Fact]
    public void ChallengeManager_UnreadableSaveUnlocksSilentlyAndAMissingOneAnnounces()
    {
        string data = PlayerRun.NewDataDir();
        // A saved GamesPlayedTotal of 3 already meets play_2_games, while its save file holds
        // unreadable text.
        File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), "{\"GamesPlayedTotal\":[\"i\",\"3\"]}");
        File.WriteAllText(Path.Combine(data, "play_2_games.gd"), "not a save");
        string screen = PlayerRun.Run(data, "frames 40;screen");
        Assert.Contains("ERROR! Loading unlock with ID: play_2_games failed!", screen);
        Assert.DoesNotContain("SkinPopup", screen);
        Assert.DoesNotContain("SkinNotification", screen);
        // With the file gone, the same totals unlock the skin at launch and announce it.
        File.Delete(Path.Combine(data, "play_2_games.gd"));
        screen = PlayerRun.Run(data, "frames 40;screen");
        Assert.Contains("PopupChallenge \"Play 2 games\"", screen);
        Assert.Contains("Skins/SkinNotification", screen);
    }

    [Fact]
    public void Unlockable_CurrentValueFollowsItsTypeAndTheDescriptionFillsX()
    {
        Session.NewRound();
        // The x in the key is replaced by the target, so play_x_games with 7 reads "Play 7 games",
        // and an empty key stays empty.
        Assert.Equal("Play 7 games", new Unlockable("t", "play_x_games", 7, Unlockable.Challenge.GamesTotal, Unlockable.Reward.Ball).description);
        Assert.Equal("null", ChallengeManager.FindByID("null").description);
        Assert.Equal(string.Empty, new Unlockable("t", string.Empty, 7, Unlockable.Challenge.GamesTotal, Unlockable.Reward.Ball).description);
        // Builds a throwaway unlockable of the given kind and reads its current value.
        int Value(Unlockable.Challenge c) => new Unlockable("t", 1, c, Unlockable.Reward.Ball).GetCurrentValue();
        PlayerPrefs.SetInt("best", 33);
        GameManager.Currency = 12;
        Assert.Equal(ChallengeManager.GamesPlayedTotal, Value(Unlockable.Challenge.GamesTotal));
        Assert.Equal(ChallengeManager.SkipsThisRound, Value(Unlockable.Challenge.SkipsInRound));
        // PointsInRound reads the saved "best" score, 33 here.
        Assert.Equal(33, Value(Unlockable.Challenge.PointsInRound));
        Assert.Equal(12, Value(Unlockable.Challenge.Currency));
        Assert.Equal(0, Value(Unlockable.Challenge.ScoreExactly));
    }

    [Fact]
    public void GameManager_PerfectCombosCapAtFourAndSkipBonusOnlyInTheScoringCohort()
    {
        GameManager gm = Session.NewRound();
        gm.SetScore(7);
        Assert.Equal(7, gm.score);
        // Outside the Scoring cohort, a skip bonus adds nothing.
        gm.SkipBonus(3);
        Assert.Equal(7, gm.score);
        ABTestManager.TestingScoring = true;
        try
        {
            gm.score = 0;
            // Each perfect gate adds 1 plus a combo bonus that grows 1, 2, 3, 4 and then holds at
            // 4: 0 → 2 → 5 → 9 → 14 → 19.
            foreach (int expected in new[] { 2, 5, 9, 14, 19 })
            {
                gm.SetScore(1, true);
                Assert.Equal(expected, gm.score);
            }
            Assert.Equal("Amazing!", gm.perfectPopupText.text);
            // A gate that isn't perfect adds just 1 and resets the combo to 0.
            gm.SetScore(1, false);
            Assert.Equal(20, gm.score);
            Assert.Equal(0, gm.GetCombo());
            Assert.Equal("+1", gm.scorePopupText.text);
            // SkipBonus(9) adds 4 with "Amazing skip!", and SkipBonus(0) then adds 1 with "Nice
            // skip!".
            gm.SkipBonus(9);
            Assert.Equal(24, gm.score);
            Assert.Equal("Amazing skip!", gm.perfectPopupText.text);
            gm.SkipBonus(0);
            Assert.Equal(25, gm.score);
            Assert.Equal("Nice skip!", gm.perfectPopupText.text);
        }
        finally { ABTestManager.TestingScoring = false; }
    }

    [Fact]
    public void SkinMenu_BuyNeedsCoinsUseSelectsTheCentredSkinAndPopupsQueue()
    {
        Session.NewRound();
        Arm("currency_ball_1", 50);
        GameManager.Currency = 30;
        Session.Click("Skins");
        Program.Scroll(1);
        Engine.Frames(2);
        Assert.True(Session.Find<Transform>("Buy").gameObject.activeSelf);
        // The Buy button shows, but the click reports false at 30 coins, and calling Buy directly
        // must not unlock either.
        Assert.False(Program.Click("Buy"));
        Session.Find<SkinMenuController>("SkinMenuController").Buy();
        Assert.False(ChallengeManager.GetUnlockIsUnlocked("currency_ball_1"));
        GameManager.Currency = 70;
        Session.Find<SkinMenuController>("SkinMenuController").Buy();
        // With 70 coins the buy goes through and leaves 20.
        Assert.True(ChallengeManager.GetUnlockIsUnlocked("currency_ball_1"));
        Assert.Equal(20, GameManager.Currency);
        Session.Click("Use");
        Assert.Equal("currency_ball_1", ChallengeManager.SelectedBall);
        int marked = 0;
        // Exactly one skin button may show the selected mark after Use.
        foreach (GameObject o in Engine.Objects) if (o.GetComponent<SkinButton>() != null && o.GetComponent<SkinButton>().selectedImg.activeSelf) marked++;
        Assert.Equal(1, marked);
        // Selections are global, so the defaults are put back.
        ChallengeManager.SetCurrentBall("default_ball");

        // Two unlocked skins with unseen popups queue up: the next round shows the first popup,
        // and PopupOk can't be clicked again until the second appears 12 frames later.
        foreach (string id in new[] { "play_40_games", "score_42" })
        {
            Unlockable u = Arm(id, 1);
            u.isUnlocked = true;
            u.hasPopupSeen = false;
        }
        Session.NewRound();
        Assert.Equal("Play 40 games", Session.Find<UnityEngine.UI.Text>("PopupChallenge").text);
        Session.Click("PopupOk");
        Assert.False(Program.Click("PopupOk"));
        Engine.Frames(12);
        Assert.Equal("New gate unlocked!", Session.Find<UnityEngine.UI.Text>("PopupTitle").text);
        Session.Click("PopupUse");
        // PopupUse on the gate popup selects that skin as the glass.
        Assert.Equal("score_42", ChallengeManager.SelectedGlass);
        Engine.Frames(12);
        Assert.False(Session.Find<Transform>("SkinPopup").gameObject.activeSelf);
        ChallengeManager.SetCurrentGlass("default_glass");
    }

    /// <summary>
    /// Starts a round, moves the ball far below and behind the road, and counts frames until the
    /// game-over popup shows, stopping at 400.
    /// </summary>
    static int FramesToDeath()
    {
        Session.Click("Tutorial");
        Engine.Frames(5);
        PlayerController.instance.transform.position = new Vector3(0, -500, -300);
        int frames = 0;
        while (!GameManager.instance.gameOverPopup.activeSelf && frames < 400) { Engine.Frame(); frames++; }
        return frames;
    }

    [Fact]
    public void PlayerController_DeathTimerAndSkipCount()
    {
        Session.NewRound();
        // A fall ends the round after 240 to 251 frames, and the easier-skips cohort stretches
        // that to 265 to 276 frames, about 25 more.
        Assert.InRange(FramesToDeath(), 240, 251);
        ABTestManager.TestingEasierSkips = true;
        try { Session.NewRound(); Assert.InRange(FramesToDeath(), 265, 276); }
        finally { ABTestManager.TestingEasierSkips = false; }

        Session.NewRound();
        Session.Click("Tutorial");
        Engine.Frames(5);
        PlayerController pc = PlayerController.instance;
        Vector3 q = pc.transform.position;
        while (q.y > -16) q = SplineController.GetNextPoint(q);
        Vector3 ahead = SplineController.GetNextPoint(q);
        // Atan2 of the x and z steps gives the heading about y, with 0 along +z, in degrees.
        pc.rotationAngle = Mathf.Atan2(ahead.x - q.x, ahead.z - q.z) * Mathf.Rad2Deg;
        pc.transform.position = q + Vector3.up * 3.3f;
        // 3.3 units above the road counts no skip within 30 frames, while 11.8 above counts one
        // within 40.
        Engine.Frames(30);
        Assert.Equal(0, ChallengeManager.SkipsThisRound);
        pc.transform.position = q + Vector3.up * 11.8f;
        Engine.Frames(40);
        Assert.Equal(1, ChallengeManager.SkipsThisRound);
    }

    [Fact]
    public void RateController_PromptsOnExactly15Games()
    {
        // Of 14, 15 and 16 games, only 15 shows the prompt, and the key is deleted afterwards so
        // later rounds don't prompt.
        foreach (int games in new[] { 14, 15, 16 })
        {
            PlayerPrefs.SetInt("GamesPlayed", games);
            Session.NewRound();
            Assert.Equal(games == 15, Session.Find<Transform>("RatePopup").gameObject.activeSelf);
        }
        PlayerPrefs.DeleteKey("GamesPlayed");
    }

    [Fact]
    public void Purchaser_BothSpellingsEnablePremiumAndHideTheButton()
    {
        foreach (string id in new[] { "twistyroad.removeads", "TwistyRoad.RemoveAds" })
        {
            try
            {
                GameManager gm = Session.NewRound();
                // The completion goes to the delegate registered with the stub, and an unrelated
                // product ID enables nothing.
                VoodooSauce.CompletePurchaseForTest("other.product");
                Assert.False(VoodooSauce.IsPremium());
                Assert.True(gm.removeAdsButton.activeSelf);
                VoodooSauce.CompletePurchaseForTest(id);
                Assert.True(VoodooSauce.IsPremium());
                Assert.False(gm.removeAdsButton.activeSelf);
            }
            finally
            {
                // The stub only ever sets premium to true, so the private field is cleared by
                // reflection so that later tests start without premium.
                typeof(VoodooSauce).GetField("premium", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            }
        }
    }
    [Fact]
    public void FeverManager_StartsAtItsThresholdAndEndsAfterItsTime()
    {
        Session.NewRound();
        Session.Click("Tutorial");
        Color normal = Camera.main.backgroundColor;
        FeverManager fever = FeverManager.Instance;
        // Points one short of the threshold leave the background unchanged, and the next point
        // starts fever.
        for (int i = 1; i < fever.pointsToFever; i++) fever.IncPoints(1);
        Assert.Equal(normal, Camera.main.backgroundColor);
        fever.IncPoints(1);
        Assert.NotEqual(normal, Camera.main.backgroundColor);
        // Fever doesn't run down before SetAnimationComplete: 100 frames later it is still on.
        Engine.Frames(100);
        Assert.NotEqual(normal, Camera.main.backgroundColor);
        fever.SetAnimationComplete();
        // The count treats a frame as 0.02 s: with a 5 s duration that is 248 frames still in
        // fever, and within 3 more frames it has ended and the bar is empty.
        Engine.Frames((int)(fever.feverDuration / 0.02f) - 2);
        Assert.NotEqual(normal, Camera.main.backgroundColor);
        Engine.Frames(3);
        Assert.Equal(normal, Camera.main.backgroundColor);
        Assert.Equal(0, Session.Find<UnityEngine.UI.Image>("FeverBar").fillAmount);
        // Points start again from zero, so one short of the threshold doesn't bring fever back.
        fever.IncPoints(fever.pointsToFever - 1);
        Assert.Equal(normal, Camera.main.backgroundColor);
    }

    static int[] GateNumbers()
    {
        var numbers = new System.Collections.Generic.List<int>();
        foreach (GameObject o in Engine.Objects) if (o.GetComponent<Checkpoint>() != null) numbers.Add(o.GetComponent<Checkpoint>().number);
        return numbers.ToArray();
    }

    [Fact]
    public void SplineController_NumbersGatesAcrossChunksFromResetAndPointsAhead()
    {
        Session.NewRound();
        // Session.NewRound runs after each pass, so the second pass checks that the numbering
        // restarts at 1 in a fresh round.
        for (int round = 0; round < 2; round++, Session.NewRound())
        {
            int[] numbers = GateNumbers();
            Assert.True(numbers.Length > 10);
            for (int i = 0; i < numbers.Length; i++) Assert.Equal(i + 1, numbers[i]);
        }
        // From (0, -2, 0) the next point is (0, -6, 25). Half a unit past it, the next point lies
        // more than 5 further along z, and from 60% of the way there the answer is that same
        // point.
        Vector3 p = SplineController.GetNextPoint(new Vector3(0, -2, 0));
        Assert.Equal(new Vector3(0, -6, 25), p);
        Vector3 next = SplineController.GetNextPoint(p + Vector3.forward * 0.5f);
        Assert.True(next.z > p.z + 5);
        Assert.Equal(next, SplineController.GetNextPoint(Vector3.Lerp(p, next, 0.6f)));
    }
}
