/*
 * Plays one short end-to-end scenario per job through PlayerRun.Run, which starts Player.dll on a
 * data folder, sends the semicolon-separated commands as lines followed by quit, and fails on any
 * printed "Exception in ". Splitting the output on "--- screen" leaves the text before the first
 * dump at index 0, so screens[1] is the first screen command's dump. Saved state is read from the
 * folder's PlayerPrefs.json and .gd files, and a second Run on the same folder stands for the next
 * launch.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>One short test a job, each through the built Player program.</summary>
public class JobTests
{
    /// <summary>
    /// Start gives the boot 60 frames and then clicks Tutorial; Die idles 450 frames with no
    /// steering, well past the 240 to 251 frames that RuleTests measures from a fall to the
    /// game-over popup.
    /// </summary>
    const string Start = "frames 60;click Tutorial;";
    const string Die = "frames 450;";

    /// <summary>
    /// Reads the signed number after "heading " in a dump; for example "heading -18.5" gives -18.5.
    /// </summary>
    static float Heading(string screen) => float.Parse(Regex.Match(screen, @"heading (-?[\d.]+)").Groups[1].Value);

    [Fact]
    public void Boot_ActivatesFacebookCountsTheSessionAndLoadsPlayScene()
    {
        string data = PlayerRun.NewDataDir();
        // At 30 frames the first dump still shows the Setup scene, and 5 frames later the second
        // shows PlayScene.
        string output = PlayerRun.Run(data, "frames 30;screen;frames 5;screen");
        Assert.Contains("FB: app activated", output);
        string[] screens = output.Split("--- screen");
        Assert.Contains("scene Setup", screens[1]);
        Assert.Contains("scene PlayScene", screens[2]);
        // Ints are saved as an ["i", value] pair, the same shape PlayerRun.Prefs writes, so a
        // first launch stores Sessions as 1.
        Assert.Contains("\"Sessions\":[\"i\",\"1\"]", File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")));
    }

    [Fact]
    public void PlayRound_SmashesGatesThenEndsWithScoreAndSavedBest()
    {
        string data = PlayerRun.NewDataDir();
        // The first dump is taken 100 frames into the round, with gates already scored and no game
        // over; the second follows death and declining the continue.
        string[] screens = PlayerRun.Run(data, Start + "frames 100;screen;" + Die + "click NoThanks;screen").Split("--- screen");
        Assert.Matches("Score \"[1-9]", screens[1]);
        Assert.DoesNotContain("GameOverPopup", screens[1]);
        // The final score is read from the game-over popup and, on a fresh folder, must match both
        // the shown best and the saved "best" key.
        string score = Regex.Match(screens[2], "GameOverScore \"(\\d+)\"").Groups[1].Value;
        Assert.NotEqual("0", score);
        Assert.Contains("BestScore \"" + score + "\"", screens[2]);
        Assert.Contains("\"best\":[\"i\",\"" + score + "\"]", File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")));
    }

    [Fact]
    public void Steer_LeftAndRightHalvesTurnTheBall()
    {
        // Left 10 reaches about -18.5°, and right 20 then reaches about +18.5°, so both halves
        // turn at about 1.85° a frame.
        string[] screens = PlayerRun.Run(PlayerRun.NewDataDir(), Start + "left 10;screen;right 20;screen").Split("--- screen");
        Assert.InRange(Heading(screens[1]), -19f, -18f);
        Assert.InRange(Heading(screens[2]), 18f, 19f);
    }

    [Fact]
    public void Continue_RevivesOnceThenTheNextDeathEndsTheRound()
    {
        // The four dumps come after the first death, after taking the continue, after dismissing
        // the overlay, and after the second death.
        string output = PlayerRun.Run(PlayerRun.NewDataDir(),
            Start + Die + "screen;click Continue;screen;click ContinueOverlay;frames 5;screen;" + Die + "screen");
        string[] screens = output.Split("--- screen");
        Assert.Contains("ContinuePrompt/Continue", screens[1]);
        Assert.Contains("ContinueOverlay", screens[2]);
        Assert.DoesNotContain("GameOverPopup", screens[2]);
        Assert.DoesNotContain("ContinuePrompt", screens[2]);
        Assert.DoesNotContain("ContinueOverlay", screens[3]);
        Assert.DoesNotContain("ContinuePrompt", screens[3]);
        // The second death goes straight to the game-over popup, so the continue is offered once a
        // round.
        Assert.Contains("GameOverPopup/Retry", screens[4]);
        Assert.DoesNotContain("ContinuePrompt", screens[4]);
        // A separate run on a fresh folder declines the continue instead and must land on the
        // game-over popup.
        string declined = PlayerRun.LastScreen(PlayerRun.Run(PlayerRun.NewDataDir(), Start + Die + "click NoThanks;screen"));
        Assert.Contains("GameOverPopup/Retry", declined);
        Assert.DoesNotContain("ContinuePrompt", declined);
    }

    [Fact]
    public void Retry_EndsTheRoundShowsAnInterstitialAndReloads()
    {
        string output = PlayerRun.Run(PlayerRun.NewDataDir(), Start + Die + "click Retry;frames 5;screen");
        Assert.Contains("Analytics: GameOver", output);
        // "interstitial" matches both of the stub's ShowInterstitial logs, shown or skipped for
        // premium.
        Assert.Contains("interstitial", output);
        Assert.Contains("games played: 1", output);
        string screen = PlayerRun.LastScreen(output);
        Assert.Contains("Tutorial", screen);
        Assert.Contains("Score \"0\"", screen);
    }

    /// <summary>
    /// Two full rounds, each declined and retried, with PopupOk clicked between them; two games
    /// meet the play_2_games target.
    /// </summary>
    const string TwoRounds = Start + Die + "click NoThanks;click Retry;frames 5;click PopupOk;" + Start + Die + "click NoThanks;click Retry;frames 5;";

    [Fact]
    public void Challenges_UnlockAtRoundEndArePoppedUpSavedAndLoadedNextLaunch()
    {
        string data = PlayerRun.NewDataDir();
        // The challenge popup appears after the second round, and the unlock is saved as
        // play_2_games.gd in the data folder.
        string first = PlayerRun.LastScreen(PlayerRun.Run(data, TwoRounds + "screen"));
        Assert.Contains("PopupChallenge \"Play 2 games\"", first);
        Assert.True(File.Exists(Path.Combine(data, "play_2_games.gd")));
        string second = PlayerRun.LastScreen(PlayerRun.Run(data, "frames 40;click Skins;frames 2;screen"));
        // Only the text before the first "SkinMenu" is searched, so the menu's own entries don't
        // count as a popup.
        Assert.DoesNotContain("Play 2 games\"", second.Split("SkinMenu")[0]);
        Assert.Matches("SkinButton\\(Clone\\) sprite SkinsShopImages/play_2_games \\[button\\]", second);
    }

    [Fact]
    public void SkinMenu_BrowsesAndUsesASkinAppliedToTheBall()
    {
        string output = PlayerRun.Run(PlayerRun.NewDataDir(), TwoRounds +
            "click PopupOk;frames 20;screen;click Skins;click BallTab;scroll 1;frames 2;screen;click Use;click CloseSkins;frames 20;screen");
        string[] screens = output.Split("--- screen");
        Assert.Contains("Skins/SkinNotification", screens[1]);
        // The description shows progress against the target, 2 of 2 games.
        Assert.Contains("SkinMenu/Description \"Play 2 games  (2/2)\"", screens[2]);
        Assert.Contains("SkinMenu/Use", screens[2]);
        Assert.DoesNotContain("SkinNotification", screens[2]);
        Assert.DoesNotContain("SkinMenu", screens[3]);
        Assert.Contains("skins: ball play_2_games (Balls/play_2_games)", screens[3]);
    }

    [Fact]
    public void Coins_ArePickedUpShownAndBuyASkin()
    {
        string data = PlayerRun.NewDataDir();
        // Prefs replaces the whole PlayerPrefs.json with this one key, so the run starts with 60
        // coins and nothing else saved.
        PlayerRun.Prefs(data, "Currency", 60);
        string output = PlayerRun.Run(data, "frames 40;click Skins;scroll 1;frames 2;screen;click Buy;screen;click CloseSkins;" + Start + "frames 60;screen", "Currency");
        string[] screens = output.Split("--- screen");
        // The skin costs 50, so 60 coins leave 10, and the button switches to Use.
        Assert.Contains("SkinMenu/Buy/BuyText \"50\"", screens[1]);
        Assert.Contains("SkinMenu/Coins \"10\"", screens[2]);
        Assert.Contains("SkinMenu/Use", screens[2]);
        // The display reads 11 to 19 from the 10 left, so the round picked up at least one coin.
        Assert.Matches("CurrencyDisplay \"1[1-9]\"", screens[3]);
    }

    [Fact]
    public void ScoringCohort_PerfectGatesComboWithLocalizedPopups()
    {
        // In the Scoring cohort the first perfect gate shows "+2" with "Nice!", and the next
        // brings the score to 5 with "Cool!", the first steps of the combo checked in RuleTests.
        string[] screens = PlayerRun.Run(PlayerRun.NewDataDir(), Start + "frames 30;screen;frames 35;screen", "Scoring").Split("--- screen");
        Assert.Contains("ScorePopup \"+2\"", screens[1]);
        Assert.Contains("PerfectPopup \"Nice!\"", screens[1]);
        Assert.Contains("Score \"5\"", screens[2]);
        Assert.Contains("PerfectPopup \"Cool!\"", screens[2]);
    }

    [Fact]
    public void Settings_HapticSwitchIsSavedAndAppliedFromTheNextStart()
    {
        string data = PlayerRun.NewDataDir();
        string output = PlayerRun.Run(data, "frames 40;click Settings;screen;click Haptic;screen;" + Start + "frames 60");
        string[] screens = output.Split("--- screen");
        Assert.Contains("SettingsGroup/Haptic sprite UI/HapticOn", screens[1]);
        Assert.Contains("SettingsGroup/Haptic sprite UI/HapticOff", screens[2]);
        // Only the output after the "click Tutorial" text is searched, and with haptics off the
        // round must not print the stub's "Haptic: ImpactLight".
        Assert.DoesNotContain("Haptic: ImpactLight", output.Split("click Tutorial")[1]);
        // A second launch on the same folder still shows the switch off, so the setting was saved.
        string next = PlayerRun.Run(data, "frames 40;click Settings;screen");
        Assert.Contains("SettingsGroup/Haptic sprite UI/HapticOff", next);
    }

    [Fact]
    public void Rate_PromptShowsOnThe15thGameAndYesOpensTheStorePage()
    {
        string data = PlayerRun.NewDataDir();
        // 15 saved games is the one count at which RuleTests shows the rate prompt.
        PlayerRun.Prefs(data, "GamesPlayed", 15);
        string output = PlayerRun.Run(data, "frames 40;screen;click RateYes;screen");
        string[] screens = output.Split("--- screen");
        Assert.Contains("RatePopup/RateYes", screens[1]);
        Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=", output);
        Assert.DoesNotContain("RatePopup", screens[2]);
    }

    [Fact]
    public void RemoveAds_TheStoreAnswersUnpaidSoTheButtonStays()
    {
        // The stub's Purchase answers PurchasingUnavailable and Restore finds nothing, so the
        // Remove Ads button stays.
        string output = PlayerRun.Run(PlayerRun.NewDataDir(), "frames 40;click RemoveAds;click Restore;screen");
        Assert.Contains("purchase failed: PurchasingUnavailable", output);
        Assert.Contains("RemoveAds sprite", PlayerRun.LastScreen(output));
    }

    [Fact]
    public void Leaderboard_ReportsTheScoreAndShowsTheBoard()
    {
        string output = PlayerRun.Run(PlayerRun.NewDataDir(), Start + Die + "click NoThanks;click Leaderboard");
        Assert.Matches("Social.ReportScore: [1-9]\\d* to TwistyRoad.HighScore", output);
        Assert.Contains("Social.ShowLeaderboardUI", output);
    }

    [Fact]
    public void LevelButton_ShowsTheNextLevelsNumberAndMarks()
    {
        // With the Levels cohort, the menu marks level 1 as new and not completed.
        string screen = PlayerRun.Run(PlayerRun.NewDataDir(), "frames 40;screen", "Levels");
        Assert.Contains("LevelButton sprite UI/LevelNotCompleted", screen);
        Assert.Contains("LevelButton/LevelNumber \"1\"", screen);
        Assert.Contains("LevelButton/New", screen);
        Assert.DoesNotContain("LevelButton/Completed", screen);
    }
}
