/*
 * Keeps a static catalogue of ball, road and glass unlockables and the player statistics that earn
 * them, shared by all callers through static members. Start reads the running totals and skin
 * choices from PlayerPrefs, builds the catalogue and restores each entry's flags from a per-ID
 * binary file. It then loads each entry's material and shop sprite from Resources and sorts the
 * entries into lists by challenge type and by reward type. During a round, GlassHit, Skipped,
 * Revived, RollDistance and GrindDistance raise counters, which BeginRound and EndRound reset,
 * total, check against goals and persist. EndLevel does the same for level goals, and
 * UnlockCurrencyChallenge buys entries with GameManager.Currency. UI code reads the selected
 * materials, completion fractions and pending popups or notifications, and marks them seen.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System;

/// <summary>
/// Only the materials below are per-component; every other field is static, so the catalogue and
/// statistics persist across scenes and are shared by every manager.
/// </summary>
public class ChallengeManager : MonoBehaviour {
    /// <summary>
    /// Read through the static instance: nullMaterial is returned by GetNullMaterial, and each
    /// default material is the fallback when the selected skin has no loaded material of the
    /// matching reward type.
    /// </summary>
    public Material nullMaterial;
    public Material defaultBall;
    public Material defaultRoad;
    public Material defaultGlass;

    /// <summary>
    /// Set in Awake. FindByID and the Get*Unlockables methods treat a null instance as "no active
    /// manager" and return the empty entry or a fresh empty list.
    /// </summary>
    static ChallengeManager instance;

    /// <summary>
    /// PlayerPrefs keys for the totals and skin selections. The keys "firstlogin" and "best" are
    /// used as literals in Start and CheckShouldUnlock instead.
    /// </summary>
    const string GamesPlayedTotalPPID = "GamesPlayedTotal",
        PointsScoredTotalPPID = "PointsScoredTotal", RevivesUsedTotalPPID = "RevivesUsedTotal",
        GlassSmashedTotalPPID = "GlassSmashedTotal", SkipsTotalPPID = "SkipsTotal",
        DistanceRolledTotalPPID = "DistanceRolledTotal", SkipsBestPPID = "SkipsBest",
        GrindTotalPPID = "GrindTotal", SelectedBallPPID = "SelectedBall",
        SelectedRoadPPID = "SelectedRoad", SelectedGlassPPID = "SelectedGlass";

    //all defined unlockables
    static List<Unlockable> unlocks = new List<Unlockable>();

    //used to filter unlocks into buckets by challenge type
    static Unlockable emptyUnlock;
    /// <summary>
    /// Filled in Start from unlocks by challenge type. Each entry lands in at most one list, and
    /// EndRound and EndLevel scan only these lists, so a type without a list is never unlocked
    /// there.
    /// </summary>
    static List<Unlockable> gameTotalList, pointTotalList, pointsInRoundList, revivesList, smashGateList,
        skipsTotalList, skipsInRoundList, distanceRolledList, grindTotalList, scoreExactlyList, levelsTotalList;

    //looked up for list of unlockables by reward type
    static List<Unlockable> ballUnlockables;
    /// <summary>
    /// Like the ball and glass lists, filled in Start by reward type. The Get*Unlockables methods
    /// return the list object itself, not a copy.
    /// </summary>
    static List<Unlockable> roadUnlockables;
    static List<Unlockable> glassUnlockables;

    static string version = "1.1";

    //save path, change end to change file type
    const string idFilePath = "/";
    /// <summary>
    /// Each unlock is saved in its own file named by its ID. For example, "play_2_games" becomes
    /// persistentDataPath + "/play_2_games.gd".
    /// </summary>
    const string idFilePathEnd = ".gd";

    //cumulative stats - active between all games
    public static int GamesPlayedTotal
    {
        get;
        private set;
    }
    public static int PointsScoredTotal
    {
        get;
        private set;
    }
    public static int RevivesUsedTotal
    {
        get;
        private set;
    }
    public static int GlassSmashedTotal
    {
        get;
        private set;
    }
    public static int SkipsTotal
    {
        get;
        private set;
    }
    public static int DistanceRolledTotal
    {
        get;
        private set;
    }
    public static int SkipsBest
    {
        get;
        private set;
    }
    /// <summary>
    /// Holds DateTime.ToBinary() of the first launch as a decimal string. CheckShouldUnlock parses
    /// it back for LoginStreak goals.
    /// </summary>
    public static string FirstLogin
    {
        get
        ;
        private set;
    }
    public static int GrindTotal
    {
        get;
        private set;
    }


    //stats this round - reset every round
    public static float DistanceRolledThisRound
    {
        get;
        private set;
    }
    public static int SkipsThisRound
    {
        get;
        private set;
    }
    /// <summary>
    /// Set to the final score in EndRound and zeroed by BeginRound. CheckShouldUnlock compares it
    /// exactly for ScoreExactly goals, so at load time it is 0 unless a round has already ended
    /// this session.
    /// </summary>
    public static int Points
    {
        get;
        private set;
    }
    public static float GrindThisRound
    {
        get;
        private set;
    }

    //Selected skins 
    public static string SelectedBall
    {
        get;
        private set;
    }
    /// <summary>
    /// Selections are IDs, not materials. The Get/SetCurrent methods resolve them through FindByID
    /// and write them to PlayerPrefs as soon as they change.
    /// </summary>
    public static string SelectedRoad
    {
        get;
        private set;
    }
    public static string SelectedGlass
    {
        get;
        private set;
    }

    static string GetFullFilePath(string ID)
    {
        return Application.persistentDataPath + idFilePath + ID + idFilePathEnd;
    }

    /// <summary>
    /// Writes the entry's ID and its three flags to its file. File.Create replaces any earlier file
    /// for that ID, so the file always holds the latest state.
    /// </summary>
    static void SaveUnlock(string ID)
    {
        Unlockable u = FindByID(ID);
        UnlockableSaveData data = new UnlockableSaveData();
        data.ID = u.ID;
        data.isUnlocked = u.isUnlocked;
        data.hasNotifySeen = u.hasNotifySeen;
        data.hasPopupSeen = u.hasPopupSeen;
        // Errors opening the file, or any non-serialization error from Serialize, reach the empty
        // catch below. Nothing is logged in that case, and the change lives only in memory until
        // the next save of this ID.
        try
        {
            FileStream file = File.Create(GetFullFilePath(ID));
            BinaryFormatter bf = new BinaryFormatter();
            try
            {
                bf.Serialize(file, data);
                Debug.Log("Saved unlock ID:" + ID + " successfully");
            }
            catch (SerializationException exp)
            {
                Debug.Log("ERROR! Saving unlock with ID: " + ID + " failed!");
                Debug.Log(exp.Message);
            }
            finally
            {
                // Runs on success and failure alike, so the handle is released before any
                // exception leaves the inner try.
                file.Close();
            }
        }
        catch { }
    }

    /// <summary>
    /// Writes the eight integer totals. FirstLogin and the skin selections are written elsewhere.
    /// EndRound is its only caller, so counters raised mid-round by Revived, Skipped or GlassHit
    /// reach PlayerPrefs only when a round ends.
    /// </summary>
    static void SaveCumulativePlayerPrefs()
    {
        PlayerPrefs.SetInt(GamesPlayedTotalPPID, GamesPlayedTotal);
        PlayerPrefs.SetInt(PointsScoredTotalPPID, PointsScoredTotal);
        PlayerPrefs.SetInt(RevivesUsedTotalPPID, RevivesUsedTotal);
        PlayerPrefs.SetInt(GlassSmashedTotalPPID, GlassSmashedTotal);
        PlayerPrefs.SetInt(SkipsTotalPPID, SkipsTotal);
        PlayerPrefs.SetInt(DistanceRolledTotalPPID, DistanceRolledTotal);
        PlayerPrefs.SetInt(SkipsBestPPID, SkipsBest);
        PlayerPrefs.SetInt(GrindTotalPPID, GrindTotal);
    }

    /// <summary>
    /// Restores one entry's flags, then attaches its material and shop sprite. Start must load the
    /// statistics first, because CheckShouldUnlock reads them to decide entries that have no usable
    /// save.
    /// </summary>
    static void LoadUnlock(Unlockable u)
    {
        // A file that reads back cleanly is taken as is. Goals reached since it was written are
        // not re-checked here; EndRound and EndLevel handle them later.
        if (File.Exists(GetFullFilePath(u.ID)))
        {
            try
            {
                FileStream file = File.Open(GetFullFilePath(u.ID), FileMode.Open);
                BinaryFormatter bf = new BinaryFormatter();
                try
                {
                    UnlockableSaveData data = (UnlockableSaveData)bf.Deserialize(file);
                    u.ID = data.ID;
                    u.isUnlocked = data.isUnlocked;
                    u.hasPopupSeen = data.hasPopupSeen;
                    u.hasNotifySeen = data.hasNotifySeen;
                }
                catch (Exception exp)
                {
                    Debug.Log("ERROR! Loading unlock with ID: " + u.ID + " failed!");
                    Debug.Log(exp.Message);
                    // A file exists but cannot be read. If the goal is already met, the entry is
                    // unlocked with both seen flags true, so no popup or notification appears for
                    // it.
                    if (CheckShouldUnlock(u) && !u.isUnlocked)
                    {
                        u.hasNotifySeen = true;
                        u.hasPopupSeen = true;
                        u.isUnlocked = true;
                    }
                }
                finally
                {
                    file.Close();
                }
            }
            catch { }
        }
        else if (CheckShouldUnlock(u) && !u.isUnlocked)
        {
            // No file yet: a goal met from the loaded statistics unlocks the entry with both flags
            // false. GetListOfShouldPopups and GetListOfShouldNotify will then report it. Nothing
            // is written to disk here.
            u.hasNotifySeen = false;
            u.hasPopupSeen = false;
            u.isUnlocked = true;
        }
        // Materials are looked up by ID under Balls/, Roads/ or Glass/ in Resources. A missing
        // asset leaves the field null, and the GetCurrent methods then fall back to the default
        // material.
        if (u.rewardType == Unlockable.Reward.Ball)
        {
            u.ballMaterial = Resources.Load<Material>("Balls/" + u.ID);
            if (u.ballMaterial == null)
            {
                Debug.Log("MISSING! Didn't find BALL material for ID: " + u.ID);
            }
        }else if (u.rewardType == Unlockable.Reward.Road)
        {
            u.splineMaterial = Resources.Load<Material>("Roads/" + u.ID);
            if (u.splineMaterial == null)
            {
                Debug.Log("MISSING! Didn't find ROAD material for ID: " + u.ID);
            }
        }
        else if (u.rewardType == Unlockable.Reward.Glass)
        {
            u.glassMaterial = Resources.Load<Material>("Glass/" + u.ID);
            if (u.glassMaterial == null)
            {
                Debug.Log("MISSING! Didn't find GLASS material for ID: " + u.ID);
            }
        }
        else if(u.rewardType != Unlockable.Reward.Null)
        {
            Debug.Log("ERROR! Tried to load material resource for an unlockable with invalid type! Type: " + u.rewardType);
        }
        // Every entry, the "null" one included, gets a sprite. When no image matches the ID,
        // SkinsShopImages/Null is loaded instead.
        u.unlockImage = Resources.Load<Sprite>("SkinsShopImages/" + u.ID);
        if (u.unlockImage == null)
        {
            Debug.Log("MISSING! Skin shop image not found in Resources/SkinsShopImages/" + u.ID + " - loading null instead");
            u.unlockImage = Resources.Load<Sprite>("SkinsShopImages/Null");
        }
    }

    /// <summary>
    /// With a second manager, Destroy(instance) removes the older component and the newer one
    /// becomes the shared instance. DontDestroyOnLoad keeps each one's GameObject, so the shared
    /// instance outlives the next scene load.
    /// </summary>
    void Awake ()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        } else
        {
            Destroy(instance);
            instance = this;
            DontDestroyOnLoad(gameObject);
            Debug.Log("ERROR: A duplicate Challenge Manager was created while one was already active!");
        }
    }

    //Define all unlockables and populate list
    void CreateChallenges ()
    {
        // Adds entries to unlocks in a fixed order. That order is the order of the reward lists,
        // the popup list and the notify lists, and FindByID returns the first entry with a
        // matching ID.
        print("create challenges");
        // The three default skins have target 0 and start unlocked with both flags seen. A saved
        // file for their ID can still overwrite these flags in LoadUnlock.
        Unlockable defaultUnlockBall = new Unlockable("default_ball", string.Empty, 0, Unlockable.Challenge.GamesTotal,
            Unlockable.Reward.Ball, false, false, false);
        defaultUnlockBall.isUnlocked = true;
        defaultUnlockBall.hasPopupSeen = true;
        defaultUnlockBall.hasNotifySeen = true;
        unlocks.Add(defaultUnlockBall);
        Unlockable defaultUnlockRoad = new Unlockable("default_road", string.Empty, 0, Unlockable.Challenge.GamesTotal,
            Unlockable.Reward.Road, false, false, false);
        defaultUnlockRoad.isUnlocked = true;
        defaultUnlockRoad.hasPopupSeen = true;
        defaultUnlockRoad.hasNotifySeen = true;
        unlocks.Add(defaultUnlockRoad);
        Unlockable defaultUnlockGlass = new Unlockable("default_glass", string.Empty, 0, Unlockable.Challenge.GamesTotal,
            Unlockable.Reward.Glass, false, false, false);
        defaultUnlockGlass.isUnlocked = true;
        defaultUnlockGlass.hasPopupSeen = true;
        defaultUnlockGlass.hasNotifySeen = true;
        unlocks.Add(defaultUnlockGlass);
        // Currency entries exist only while this flag is true when Start runs. Their targetValue
        // is the price paid in UnlockCurrencyChallenge. CheckShouldUnlock has no Currency case, so
        // loading never unlocks them from statistics.
        if (ABTestManager.TestingCurrency)
        {
            Unlockable currencyUnlockBall = new Unlockable("currency_ball_1", "unlock_coins", 50, Unlockable.Challenge.Currency,
            Unlockable.Reward.Ball, false, false, false);
            unlocks.Add(currencyUnlockBall);
            Unlockable currencyUnlockBall2 = new Unlockable("currency_ball_2", "unlock_coins", 200, Unlockable.Challenge.Currency,
            Unlockable.Reward.Ball, false, false, false);
            unlocks.Add(currencyUnlockBall2);
            Unlockable currencyUnlockBall3 = new Unlockable("currency_ball_3", "unlock_coins", 400, Unlockable.Challenge.Currency,
            Unlockable.Reward.Ball, false, false, false);
            unlocks.Add(currencyUnlockBall3);
            Unlockable currencyUnlockBall4 = new Unlockable("currency_ball_4", "unlock_coins", 800, Unlockable.Challenge.Currency,
            Unlockable.Reward.Ball, false, false, false);
            unlocks.Add(currencyUnlockBall4);
            Unlockable currencyUnlockBall5 = new Unlockable("currency_ball_5", "unlock_coins", 1000, Unlockable.Challenge.Currency,
            Unlockable.Reward.Ball, false, false, false);
            unlocks.Add(currencyUnlockBall5);
            Unlockable currencyUnlockRoad = new Unlockable("currency_road_1", "unlock_coins", 100, Unlockable.Challenge.Currency,
            Unlockable.Reward.Road, false, false, false);
            unlocks.Add(currencyUnlockRoad);
            Unlockable currencyUnlockRoad2 = new Unlockable("currency_road_2", "unlock_coins", 400, Unlockable.Challenge.Currency,
            Unlockable.Reward.Road, false, false, false);
            unlocks.Add(currencyUnlockRoad2);
            Unlockable currencyUnlockGlass = new Unlockable("currency_glass_1", "unlock_coins", 100, Unlockable.Challenge.Currency,
            Unlockable.Reward.Glass, false, false, false);
            unlocks.Add(currencyUnlockGlass);
            Unlockable currencyUnlockGlass2 = new Unlockable("currency_glass_2", "unlock_coins", 400, Unlockable.Challenge.Currency,
            Unlockable.Reward.Glass, false, false, false);
            unlocks.Add(currencyUnlockGlass2);
        }
        // The ID doubles as the save file name and as the Resources asset name. Changing an ID
        // makes LoadUnlock look for a different file and different assets.
        Unlockable NewUnlockBall1 = new Unlockable("play_2_games", "play_x_games", 2, Unlockable.Challenge.GamesTotal,
            Unlockable.Reward.Ball, false, false, false);
        unlocks.Add(NewUnlockBall1);
        Unlockable NewUnlockBall2 = new Unlockable("revive_1_time_total", "revive_x_times", 1, Unlockable.Challenge.RevivesTotal,
            Unlockable.Reward.Ball, false, false, false);
        unlocks.Add(NewUnlockBall2);
        Unlockable NewUnlockBall3 = new Unlockable("skip_1_times_in_round", "skip_x_times_game", 1, Unlockable.Challenge.SkipsInRound,
            Unlockable.Reward.Ball, false, false, false);
        unlocks.Add(NewUnlockBall3);
        Unlockable NewUnlockBall4 = new Unlockable("score_30_points_in_round", "score_x_game", 30, Unlockable.Challenge.PointsInRound,
            Unlockable.Reward.Ball, false, false, false);
        unlocks.Add(NewUnlockBall4);
        // LoginStreak has no bucket list. This entry is decided only by CheckShouldUnlock inside
        // LoadUnlock, so it is checked once per Start and not at round end.
        Unlockable NewUnlockBall5 = new Unlockable("login_streak_1", "come_back_tomorrow", 1, Unlockable.Challenge.LoginStreak,
            Unlockable.Reward.Ball, false, false, false);
        unlocks.Add(NewUnlockBall5);
        Unlockable NewUnlockBall6 = new Unlockable("roll_100_distance_total", "roll_x_distance", 100, Unlockable.Challenge.DistanceRolledTotal,
            Unlockable.Reward.Ball, false, false, false);
        unlocks.Add(NewUnlockBall6);
        Unlockable NewUnlockBall7 = new Unlockable("play_40_games", "play_x_games", 40, Unlockable.Challenge.GamesTotal,
            Unlockable.Reward.Ball, false, false, false);
        unlocks.Add(NewUnlockBall7);
        Unlockable NewUnlockBall8 = new Unlockable("play_125_games", "play_x_games", 125, Unlockable.Challenge.GamesTotal,
            Unlockable.Reward.Ball, false, false, false);
        unlocks.Add(NewUnlockBall8);
        Unlockable NewUnlockBall9 = new Unlockable("skip_75_time_total", "skip_x_times", 75, Unlockable.Challenge.SkipsTotal,
            Unlockable.Reward.Ball, false, false, false);
        unlocks.Add(NewUnlockBall9);
        Unlockable NewUnlockBall10 = new Unlockable("score_500_points_total", "score_x_points", 500, Unlockable.Challenge.PointsTotal,
            Unlockable.Reward.Ball, false, false, false);
        unlocks.Add(NewUnlockBall10);
        Unlockable NewUnlockBall11 = new Unlockable("skip_150_time_total", "skip_x_times", 150, Unlockable.Challenge.SkipsTotal,
            Unlockable.Reward.Ball, false, false, false);
        unlocks.Add(NewUnlockBall11);
        Unlockable NewUnlockBall12 = new Unlockable("smash_2000_gates_total", "smash_x_gates", 2000, Unlockable.Challenge.SmashGatesTotal,
            Unlockable.Reward.Ball, false, false, false);
        unlocks.Add(NewUnlockBall12);
        // ScoreExactly needs the round score to equal the target. For example, a round ending on
        // 21 unlocks this, while 22 does not.
        Unlockable NewUnlockBall13 = new Unlockable("score_21", "score_x", 21, Unlockable.Challenge.ScoreExactly, Unlockable.Reward.Ball, false, false, false);
        unlocks.Add(NewUnlockBall13);
        Unlockable NewUnlockBall14 = new Unlockable("roll_2500_distance_total", "roll_x_distance", 2500, Unlockable.Challenge.DistanceRolledTotal,
           Unlockable.Reward.Ball, false, false, false);
        unlocks.Add(NewUnlockBall14);
        Unlockable NewUnlockBall15 = new Unlockable("grind_15_seconds", "grind_seconds", 15, Unlockable.Challenge.GrindTotal,
           Unlockable.Reward.Ball, false, false, false);
        unlocks.Add(NewUnlockBall15);
        // Level entries exist only under this flag. They go into levelsTotalList and are unlocked
        // in EndLevel, or in LoadUnlock from LevelManager's count.
        if (ABTestManager.TestingLevels)
        {
            Unlockable newUnlockBall16 = new Unlockable("complete_1_level", "complete_levels", 1, Unlockable.Challenge.LevelsTotal, Unlockable.Reward.Ball, false, false, false);
            unlocks.Add(newUnlockBall16);
            Unlockable newUnlockBall17 = new Unlockable("complete_25_level", "complete_levels", 25, Unlockable.Challenge.LevelsTotal, Unlockable.Reward.Ball, false, false, false);
            unlocks.Add(newUnlockBall17);
        }
        Unlockable NewUnlockRoad1 = new Unlockable("play_20_games", "play_x_games", 20, Unlockable.Challenge.GamesTotal, Unlockable.Reward.Road, false, false, false);
        unlocks.Add(NewUnlockRoad1);
        Unlockable NewUnlockRoad2 = new Unlockable("score_100_points_total", "score_x_points", 100, Unlockable.Challenge.PointsTotal, Unlockable.Reward.Road, false, false, false);
        unlocks.Add(NewUnlockRoad2);
        Unlockable NewUnlockRoad3 = new Unlockable("skip_30_time_total", "skip_x_times", 30, Unlockable.Challenge.SkipsTotal, Unlockable.Reward.Road, false, false, false);
        unlocks.Add(NewUnlockRoad3);
        Unlockable NewUnlockRoad4 = new Unlockable("roll_500_distance_total", "roll_x_distance", 500, Unlockable.Challenge.DistanceRolledTotal, Unlockable.Reward.Road, false, false, false);
        unlocks.Add(NewUnlockRoad4);
        Unlockable NewUnlockRoad5 = new Unlockable("score_75_points_in_round", "score_x_game", 75, Unlockable.Challenge.PointsInRound, Unlockable.Reward.Road, false, false, false);
        unlocks.Add(NewUnlockRoad5);
        Unlockable NewUnlockRoad6 = new Unlockable("smash_750_gates_total", "smash_x_gates", 750, Unlockable.Challenge.SmashGatesTotal, Unlockable.Reward.Road, false, false, false);
        unlocks.Add(NewUnlockRoad6);
        Unlockable NewUnlockRoad7 = new Unlockable("skip_250_time_total", "skip_x_times", 250, Unlockable.Challenge.SkipsTotal, Unlockable.Reward.Road, false, false, false);
        unlocks.Add(NewUnlockRoad7);
        if (ABTestManager.TestingLevels)
        {
            Unlockable newUnlockRoad = new Unlockable("complete_5_levels", "complete_levels", 5, Unlockable.Challenge.LevelsTotal, Unlockable.Reward.Road, false, false, false);
            unlocks.Add(newUnlockRoad);
        }
        Unlockable NewUnlockGlass1 = new Unlockable("score_10_points_in_round", "score_x_game", 10, Unlockable.Challenge.PointsInRound,
            Unlockable.Reward.Glass, false, false, false);
        unlocks.Add(NewUnlockGlass1);
        Unlockable NewUnlockGlass2 = new Unlockable("revive_12_time_total", "revive_x_times", 12, Unlockable.Challenge.RevivesTotal,
            Unlockable.Reward.Glass, false, false, false);
        unlocks.Add(NewUnlockGlass2);
        Unlockable NewUnlockGlass3 = new Unlockable("skip_6_times_in_round", "skip_x_times_game", 6, Unlockable.Challenge.SkipsInRound,
            Unlockable.Reward.Glass, false, false, false);
        unlocks.Add(NewUnlockGlass3);
        Unlockable NewUnlockGlass4 = new Unlockable("play_60_games", "play_x_games", 60, Unlockable.Challenge.GamesTotal,
            Unlockable.Reward.Glass, false, false, false);
        unlocks.Add(NewUnlockGlass4);
        Unlockable NewUnlockGlass5 = new Unlockable("smash_250_gates_total", "smash_x_gates", 250, Unlockable.Challenge.SmashGatesTotal,
            Unlockable.Reward.Glass, false, false, false);
        unlocks.Add(NewUnlockGlass5);
        Unlockable NewUnlockGlass6 = new Unlockable("roll_1000_distance_total", "roll_x_distance", 1000, Unlockable.Challenge.DistanceRolledTotal,
           Unlockable.Reward.Glass, false, false, false);
        unlocks.Add(NewUnlockGlass6);
        Unlockable NewUnlockGlass7 = new Unlockable("score_42", "score_x", 42, Unlockable.Challenge.ScoreExactly, Unlockable.Reward.Glass, false, false, false);
        unlocks.Add(NewUnlockGlass7);
        if (ABTestManager.TestingLevels)
        {
            Unlockable newUnlockGlass = new Unlockable("complete_15_levels", "complete_levels", 15, Unlockable.Challenge.LevelsTotal, Unlockable.Reward.Glass, false, false, false);
            unlocks.Add(newUnlockGlass);
        }
    }

    void Start ()
    {
        // emptyUnlock goes into unlocks first. So FindByID("null") returns it, it counts in
        // GetCompletePercentAll, and its Null type and reward make both bucketing loops below log
        // for it. A second manager's Start first empties the list that the first one filled.
        unlocks.Clear();
        emptyUnlock = new Unlockable("null", "null", 0, Unlockable.Challenge.Null, Unlockable.Reward.Null, false, false, false);
        unlocks.Add(emptyUnlock);
        // Totals are loaded before CreateChallenges and LoadUnlock because CheckShouldUnlock
        // compares targets against them. A key that was never saved reads as 0.
        GamesPlayedTotal = PlayerPrefs.GetInt(GamesPlayedTotalPPID, 0);
        PointsScoredTotal = PlayerPrefs.GetInt(PointsScoredTotalPPID, 0);
        RevivesUsedTotal = PlayerPrefs.GetInt(RevivesUsedTotalPPID, 0);
        GlassSmashedTotal = PlayerPrefs.GetInt(GlassSmashedTotalPPID, 0);
        SkipsTotal = PlayerPrefs.GetInt(SkipsTotalPPID, 0);
        DistanceRolledTotal = PlayerPrefs.GetInt(DistanceRolledTotalPPID, 0);
        SkipsBest = PlayerPrefs.GetInt(SkipsBestPPID, 0);
        // On the first run the current time becomes FirstLogin and is stored once. Later runs read
        // the stored value, so the login date never moves forward.
        FirstLogin = PlayerPrefs.GetString("firstlogin", DateTime.Now.ToBinary().ToString());
        GrindTotal = PlayerPrefs.GetInt(GrindTotalPPID, 0);
        if (!PlayerPrefs.HasKey("firstlogin"))
        {
            PlayerPrefs.SetString("firstlogin", FirstLogin);
        }
        // Selections default to the IDs of the three default entries built in CreateChallenges.
        SelectedBall = PlayerPrefs.GetString(SelectedBallPPID, "default_ball");
        SelectedRoad = PlayerPrefs.GetString(SelectedRoadPPID, "default_road");
        SelectedGlass = PlayerPrefs.GetString(SelectedGlassPPID, "default_glass");
        CreateChallenges();
        foreach (Unlockable u in unlocks)
        {
            LoadUnlock(u);
        }

        // Recreated on every Start, so the buckets always reflect the unlocks list built just
        // above.
        gameTotalList = new List<Unlockable>();
        pointTotalList = new List<Unlockable>();
        pointsInRoundList = new List<Unlockable>();
        revivesList = new List<Unlockable>();
        smashGateList = new List<Unlockable>();
        skipsTotalList = new List<Unlockable>();
        skipsInRoundList = new List<Unlockable>();
        distanceRolledList = new List<Unlockable>();
        grindTotalList = new List<Unlockable>();
        scoreExactlyList = new List<Unlockable>();
        levelsTotalList = new List<Unlockable>();
        // Currency and LoginStreak entries fall into the final else and are logged here. They are
        // not bucketed because they unlock elsewhere.
        foreach (Unlockable u in unlocks)
        {
            if (u.type == Unlockable.Challenge.GamesTotal)
            {
                gameTotalList.Add(u);
            }else if (u.type == Unlockable.Challenge.PointsTotal)
            {
                pointTotalList.Add(u);
            }
            else if (u.type == Unlockable.Challenge.PointsInRound)
            {
                pointsInRoundList.Add(u);
            }
            else if (u.type == Unlockable.Challenge.RevivesTotal)
            {
                revivesList.Add(u);
            }
            else if (u.type == Unlockable.Challenge.SmashGatesTotal)
            {
                smashGateList.Add(u);
            }
            else if (u.type == Unlockable.Challenge.SkipsTotal)
            {
                skipsTotalList.Add(u);
            }
            else if (u.type == Unlockable.Challenge.SkipsInRound)
            {
                skipsInRoundList.Add(u);
            }
            else if (u.type == Unlockable.Challenge.DistanceRolledTotal)
            {
                distanceRolledList.Add(u);
            }
            else if (u.type == Unlockable.Challenge.GrindTotal)
            {
                grindTotalList.Add(u);
            }
            else if (u.type == Unlockable.Challenge.ScoreExactly)
            {
                scoreExactlyList.Add(u);
            }
            else if (u.type == Unlockable.Challenge.LevelsTotal)
            {
                levelsTotalList.Add(u);
            }
            else
            {
                Debug.Log("WARNING: Unable to recognize Unlockable type for type lists! Skiping type: " + u.type);
            }
        }
        ballUnlockables = new List<Unlockable>();
        roadUnlockables = new List<Unlockable>();
        glassUnlockables = new List<Unlockable>();
        // Every catalogue entry has one reward type, so after the "null" entry each lands in
        // exactly one of the three lists.
        foreach (Unlockable u in unlocks)
        {
            if (u.rewardType == Unlockable.Reward.Ball)
            {
                ballUnlockables.Add(u);
            }else if (u.rewardType == Unlockable.Reward.Road)
            {
                roadUnlockables.Add(u);
            }
            else if (u.rewardType == Unlockable.Reward.Glass)
            {
                glassUnlockables.Add(u);
            }
            else
            {
                Debug.Log("ERROR: Unable to recognize Unlockable reward type! Type: " + u.rewardType);
            }
        }
    }

    /// <summary>
    /// Falls back to defaultBall when the selected ID is missing (giving the "null" entry), belongs
    /// to another reward type, or had no material loaded.
    /// </summary>
    public static Material GetCurrentBall()
    {
        Unlockable u = FindByID(SelectedBall);
        if (u.rewardType == Unlockable.Reward.Ball && u.ballMaterial != null)
        {
            return u.ballMaterial;
        }
        return instance.defaultBall;
    }

    /// <summary>
    /// Only the Null challenge type is rejected, which means the "null" entry or any ID not found.
    /// Reward type and unlocked state are not consulted here.
    /// </summary>
    public static void SetCurrentBall(string ID)
    {
        Unlockable u = FindByID(ID);
        if (u.type != Unlockable.Challenge.Null)
        {
            SelectedBall = ID;
            PlayerPrefs.SetString(SelectedBallPPID, SelectedBall);
        }
        else
        {
            Debug.Log("ERROR! Tried to select a ball with ID that can't be found ID: " + ID);
        }
    }

    /// <summary>
    /// Same lookup as GetCurrentBall, but with road materials and a printed note on fallback.
    /// </summary>
    public static Material GetCurrentRoad()
    {
        Unlockable u = FindByID(SelectedRoad);
        if (u.rewardType == Unlockable.Reward.Road && u.splineMaterial != null)
        {
            return u.splineMaterial;
        }
        print("default texture fallback");
        return instance.defaultRoad;
    }

    public static void SetCurrentRoad(string ID)
    {
        Unlockable u = FindByID(ID);
        if (u.type != Unlockable.Challenge.Null)
        {
            SelectedRoad = ID;
            PlayerPrefs.SetString(SelectedRoadPPID, SelectedRoad);
        }
        else
        {
            Debug.Log("ERROR! Tried to select a road with ID that can't be found ID: " + ID);
        }
    }

    /// <summary>
    /// Same lookup as GetCurrentBall, but with glass materials.
    /// </summary>
    public static Material GetCurrentGlass()
    {
        Unlockable u = FindByID(SelectedGlass);
        if (u.rewardType == Unlockable.Reward.Glass && u.glassMaterial != null)
        {
            return u.glassMaterial;
        }
        return instance.defaultGlass;
    }

    public static void SetCurrentGlass(string ID)
    {
        Unlockable u = FindByID(ID);
        if (u.type != Unlockable.Challenge.Null)
        {
            SelectedGlass = ID;
            PlayerPrefs.SetString(SelectedGlassPPID, SelectedGlass);
        }
        else
        {
            Debug.Log("ERROR! Tried to select a glass with ID that can't be found ID: " + ID);
        }
    }

    /// <summary>
    /// Linear scan returning the first entry whose ID matches exactly (case-sensitive). When there
    /// is no match or no instance, it returns the shared "null" entry, never a new object, so
    /// writes through the result change that one entry.
    /// </summary>
    public static Unlockable FindByID(string ID)
    {
        if (instance == null)
        {
            Debug.Log("ERROR: Tried to find Unlockable by ID: " + ID + " but there was no active Challenge Manager!");
            return emptyUnlock;
        }
        foreach (Unlockable u in unlocks)
        {
            if (u.ID == ID) {
                return u;
            }
        }
        Debug.Log("Didn't find matching ID, returned an Empty unlockable. ID: " + ID);
        return emptyUnlock;
    }

    /// <summary>
    /// These accessors all go through FindByID. An unknown ID therefore yields the "null" entry's
    /// values, for example false for isUnlocked.
    /// </summary>
    public static Sprite GetUnlockImage(string ID)
    {
        return FindByID(ID).unlockImage;
    }

    public static string GetUnlockDescription(string ID)
    {
        return FindByID(ID).description;
    }

    public static bool GetUnlockIsUnlocked(string ID)
    {
        return FindByID(ID).isUnlocked;
    }

    public static bool GetUnlockHasNotified(string ID)
    {
        return FindByID(ID).hasNotifySeen;
    }

    /// <summary>
    /// True only for an entry that is unlocked and not yet marked notified. For example, an entry
    /// unlocked in EndRound keeps hasNotifySeen false and so qualifies.
    /// </summary>
    public static bool GetUnlockShouldNotify(string ID)
    {
        return !GetUnlockHasNotified(ID) && GetUnlockIsUnlocked(ID);
    }

    public static bool GetUnlockHasPoppedUp(string ID)
    {
        return FindByID(ID).hasPopupSeen;
    }

    /// <summary>
    /// Same rule as GetUnlockShouldNotify, applied to the popup flag.
    /// </summary>
    public static bool GetUnlockShouldPopUp(string ID)
    {
        return !GetUnlockHasPoppedUp(ID) && GetUnlockIsUnlocked(ID);
    }

    /// <summary>
    /// The flag is persisted at once through SaveUnlock. For an unknown ID the write lands on the
    /// "null" entry.
    /// </summary>
    public static void SetUnlockNotifySeen(string ID, bool hasSeen)
    {
        FindByID(ID).hasNotifySeen = hasSeen;
        SaveUnlock(ID);
    }

    /// <summary>
    /// Like SetUnlockNotifySeen, the flag is persisted at once, here for the popup flag.
    /// </summary>
    public static void SetUnlockPopupSeen(string ID, bool hasSeen)
    {
        FindByID(ID).hasPopupSeen = hasSeen;
        SaveUnlock(ID);
    }

    /// <summary>
    /// Returns the shared list built in Start. Changes a caller makes to it affect the manager's
    /// own list and the ball completion fraction.
    /// </summary>
    public static List<Unlockable> GetBallUnlockables()
    {
        if (instance == null)
        {
            Debug.Log("ERROR: Tried to get ball but there was no active Challenge Manager");
            return new List<Unlockable>();
        }
        return ballUnlockables;
    }

    public static List<Unlockable> GetRoadUnlockables()
    {
        if (instance == null)
        {
            Debug.Log("ERROR: Tried to get road but there was no active Challenge Manager");
            return new List<Unlockable>();
        }
        return roadUnlockables;
    }

    public static List<Unlockable> GetGlassUnlockables()
    {
        if (instance == null)
        {
            Debug.Log("ERROR: Tried to get glass but there was no active Challenge Manager");
            return new List<Unlockable>();
        }
        return glassUnlockables;
    }

    /// <summary>
    /// Logs every call, then returns the inspector-assigned null material from the active instance.
    /// </summary>
    public static Material GetNullMaterial()
    {
        Debug.Log("ERROR: Null texture retrieved for an object");
        return instance.nullMaterial;
    }

    /// <summary>
    /// Returns a fraction in 0..1, not a percent. For example, 6 unlocked out of 24 entries gives
    /// 0.25.
    /// </summary>
    public static float GetCompletePercentAll()
    {
        float completed = 0;
        foreach (Unlockable u in unlocks)
        {
            if (u.isUnlocked)
            {
                completed++;
            }
        }
        return completed / unlocks.Count;
    }

    /// <summary>
    /// Counts over ballUnlockables only, with the already unlocked default ball included. For
    /// example, 4 of 16 gives 0.25.
    /// </summary>
    public static float GetCompletePercentBall()
    {
        float completed = 0;
        foreach (Unlockable u in ballUnlockables)
        {
            if (u.isUnlocked)
            {
                completed++;
            }
        }
        return completed / ballUnlockables.Count;
    }

    public static float GetCompletePercentRoad()
    {
        float completed = 0;
        foreach (Unlockable u in roadUnlockables)
        {
            if (u.isUnlocked)
            {
                completed++;
            }
        }
        return completed / roadUnlockables.Count;
    }

    public static float GetCompletePercentGlass()
    {
        float completed = 0;
        foreach (Unlockable u in glassUnlockables)
        {
            if (u.isUnlocked)
            {
                completed++;
            }
        }
        return completed / glassUnlockables.Count;
    }

    /// <summary>
    /// Builds a new list on each call in catalogue order. Marking an entry with SetUnlockPopupSeen
    /// drops it from later calls.
    /// </summary>
    public static List<Unlockable> GetListOfShouldPopups()
    {
        List<Unlockable> popups = new List<Unlockable>();
        foreach (Unlockable u in unlocks)
        {
            if (GetUnlockShouldPopUp(u.ID)){
                popups.Add(u);
            }
        }
        return popups;
    }

    /// <summary>
    /// Like the parameterless overload, but keeps only entries of the given reward type, for
    /// example Reward.Road for road-skin badges.
    /// </summary>
    public static List<Unlockable> GetListOfShouldNotify(Unlockable.Reward rewardType)
    {
        List<Unlockable> shouldNotify = new List<Unlockable>();
        foreach (Unlockable u in unlocks)
        {
            if (GetUnlockShouldNotify(u.ID) && u.rewardType == rewardType)
            {
                shouldNotify.Add(u);
            }
        }
        return shouldNotify;
    }

    public static List<Unlockable> GetListOfShouldNotify()
    {
        List<Unlockable> shouldNotify = new List<Unlockable>();
        foreach (Unlockable u in unlocks)
        {
            if (GetUnlockShouldNotify(u.ID))
            {
                shouldNotify.Add(u);
            }
        }
        return shouldNotify;
    }


    /// <summary>
    /// Compares a goal with current statistics without changing anything. Each type uses target
    /// &lt;= statistic, except ScoreExactly, which needs equality. Currency, Null and unlisted
    /// types return false.
    /// </summary>
    static bool CheckShouldUnlock(Unlockable u)
    {
        //check if it's the specific type of challenge and if it reached target and should be unlocked
        if (u.type == Unlockable.Challenge.PointsTotal)
        {
            if (u.targetValue <= PointsScoredTotal)
            {
                return true;
            }
            return false;
        }else if (u.type == Unlockable.Challenge.PointsInRound)
        {
            // The best single-round score is read from the "best" PlayerPrefs key, which this
            // class never writes. It is 0 until something else stores it.
            if (u.targetValue <= PlayerPrefs.GetInt("best"))
            {
                return true;
            }
            return false;
        }else if (u.type == Unlockable.Challenge.GamesTotal)
        {
            if (u.targetValue <= GamesPlayedTotal)
            {
                return true;
            }
            return false;
        }else if (u.type == Unlockable.Challenge.RevivesTotal)
        {
            if (u.targetValue <= RevivesUsedTotal)
            {
                return true;
            }
            return false;
        }else if (u.type == Unlockable.Challenge.SmashGatesTotal)
        {
            if (u.targetValue <= GlassSmashedTotal)
            {
                return true;
            }
            return false;
        }else if (u.type == Unlockable.Challenge.SkipsTotal)
        {
            if (u.targetValue <= SkipsTotal)
            {
                return true;
            }
            return false;
        }else if (u.type == Unlockable.Challenge.SkipsInRound)
        {
            // Uses SkipsBest, the highest skip count in a round, which EndRound updates after
            // checking skipsInRoundList.
            if (u.targetValue <= SkipsBest)
            {
                return true;
            }
            return false;
        }
        else if(u.type == Unlockable.Challenge.DistanceRolledTotal)
        {
            if (u.targetValue <= DistanceRolledTotal)
            {
                return true;
            }
            return false;
        }
        else if (u.type == Unlockable.Challenge.LoginStreak && FirstLogin != null)
        {
            // Compares calendar dates only. For example, with a first login at 23:00 on one day
            // and target 1, this becomes true from midnight onward. An unparsable FirstLogin
            // returns false.
            DateTime fl = DateTime.Now;
            try
            {
                fl = DateTime.FromBinary(long.Parse(FirstLogin));
            }
            catch
            {
                return false;
            }
            if (DateTime.Now.Date >= fl.AddDays(u.targetValue).Date)
            {
                return true;
            }
            return false;
        }
        else if(u.type == Unlockable.Challenge.LevelsTotal)
        {
            // Reads the completed-level count from LevelManager.instance at call time.
            if(LevelManager.instance.GetNumberCompleted() >= u.targetValue)
            {
                return true;
            }
            return false;
        }
        else if(u.type == Unlockable.Challenge.ScoreExactly)
        {
            if(u.targetValue == Points)
            {
                return true;
            }
            return false;
        }
        else if(u.type == Unlockable.Challenge.GrindTotal)
        {
            if (GrindTotal >= u.targetValue)
            {
                return true;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Does nothing when the entry is already unlocked or currency is short. For example, 250 coins
    /// buys a 200-cost entry and leaves 50. The entry is saved as seen, so no popup follows the
    /// purchase.
    /// </summary>
    public static void UnlockCurrencyChallenge(Unlockable u)
    {
        if(!u.isUnlocked && GameManager.Currency >= u.targetValue)
        {
            u.isUnlocked = true;
            u.hasNotifySeen = true;
            u.hasPopupSeen = true;
            SaveUnlock(u.ID);
            GameManager.Currency -= u.targetValue;
            DataManager.SetCurrency(GameManager.Currency);
        }
    }

    /// <summary>
    /// Clears only the per-round values. Cumulative totals keep growing, and Points is cleared too,
    /// so a ScoreExactly check before EndRound sees 0.
    /// </summary>
    public static void BeginRound()
    {
        DistanceRolledThisRound = 0;
        SkipsThisRound = 0;
        Points = 0;
        GrindThisRound = 0;
    }

    /// <summary>
    /// Folds the round into the totals and unlocks every bucketed entry whose goal is now met.
    /// Newly unlocked entries keep their seen flags false so the UI reports them. Only those
    /// entries are saved, after the totals.
    /// </summary>
    public static void EndRound(int score)
    {
        List<Unlockable> temp = new List<Unlockable>();
        // Points is set before any checks, so the ScoreExactly goals and later reads of Points see
        // this round's score.
        Points = score;
        PointsScoredTotal += score;
        foreach (Unlockable u in pointTotalList)
        {
            if (PointsScoredTotal >= u.targetValue && !u.isUnlocked)
            {
                u.isUnlocked = true;
                temp.Add(u);
            }
        }
        foreach (Unlockable u in pointsInRoundList)
        {
            if (score >= u.targetValue && !u.isUnlocked)
            {
                u.isUnlocked = true;
                temp.Add(u);
            }
        }
        // The game count is raised before gameTotalList is checked. For example, the second
        // finished round meets "play_2_games".
        GamesPlayedTotal++;
        foreach (Unlockable u in gameTotalList)
        {
            if (GamesPlayedTotal >= u.targetValue && !u.isUnlocked)
            {
                u.isUnlocked = true;
                temp.Add(u);
            }
        }
        foreach (Unlockable u in revivesList)
        {
            if (RevivesUsedTotal >= u.targetValue && !u.isUnlocked)
            {
                u.isUnlocked = true;
                temp.Add(u);
            }
        }
        foreach (Unlockable u in smashGateList)
        {
            if (GlassSmashedTotal >= u.targetValue && !u.isUnlocked)
            {
                u.isUnlocked = true;
                temp.Add(u);
            }
        }
        foreach (Unlockable u in skipsTotalList)
        {
            if (SkipsTotal >= u.targetValue && !u.isUnlocked)
            {
                u.isUnlocked = true;
                temp.Add(u);
            }
        }
        // skipsInRoundList uses this round's count. SkipsBest is raised afterwards and is what
        // LoadUnlock checks on later runs.
        foreach (Unlockable u in skipsInRoundList)
        {
            if (SkipsThisRound >= u.targetValue && !u.isUnlocked)
            {
                u.isUnlocked = true;
                temp.Add(u);
            }
        }
        if (SkipsThisRound > SkipsBest)
        {
            SkipsBest = SkipsThisRound;
        }
        // Each round is rounded on its own. For example, 12.6 adds 13, and rounds of 0.4 each add
        // nothing.
        DistanceRolledTotal += Mathf.RoundToInt(DistanceRolledThisRound);
        foreach (Unlockable u in distanceRolledList)
        {
            if (DistanceRolledTotal >= u.targetValue && !u.isUnlocked)
            {
                u.isUnlocked = true;
                temp.Add(u);
            }
        }
        // Grind is rounded the same way, so a round with 14.5 or more adds 15 and meets the 15
        // target from zero.
        GrindTotal += Mathf.RoundToInt(GrindThisRound);
        foreach (Unlockable u in grindTotalList)
        {
            if (GrindTotal >= u.targetValue && !u.isUnlocked)
            {
                u.isUnlocked = true;
                temp.Add(u);
            }
        }
        // Uses the score argument, equal here to Points. A ScoreExactly goal can only be met in
        // the round whose final score matches it.
        foreach (Unlockable u in scoreExactlyList)
        {
            if (score == u.targetValue && !u.isUnlocked)
            {
                u.isUnlocked = true;
                temp.Add(u);
            }
        }
        // Totals are written before the unlock files. Counters raised by Revived, Skipped and
        // GlassHit during the round are persisted here too.
        SaveCumulativePlayerPrefs();
        foreach (Unlockable u in temp)
        {
            SaveUnlock(u.ID);
        }
    }

    /// <summary>
    /// The level-goal counterpart of EndRound. It reads LevelManager's completed count, unlocks any
    /// level entry that reached its target, and saves each one.
    /// </summary>
    public static void EndLevel()
    {
        List<Unlockable> temp = new List<Unlockable>();
        foreach (Unlockable u in levelsTotalList)
        {
            if (LevelManager.instance.GetNumberCompleted() >= u.targetValue && !u.isUnlocked)
            {
                u.isUnlocked = true;
                temp.Add(u);
            }
        }
        foreach (Unlockable u in temp)
        {
            SaveUnlock(u.ID);
        }
    }

    /// <summary>
    /// Counts one smashed glass. The pointValue argument is not read.
    /// </summary>
    public static void GlassHit(int pointValue)
    {
        GlassSmashedTotal++;
    }

    /// <summary>
    /// Raises both the lifetime total and this round's count. Both are checked only at EndRound.
    /// </summary>
    public static void Skipped()
    {
        SkipsTotal++;
        SkipsThisRound++;
    }

    /// <summary>
    /// Raises the lifetime revive count. Revive goals are checked at the next EndRound.
    /// </summary>
    public static void Revived()
    {
        RevivesUsedTotal++;
    }

    /// <summary>
    /// Accumulates unrounded distance for the round. EndRound rounds it once into
    /// DistanceRolledTotal.
    /// </summary>
    public static void RollDistance(float distance)
    {
        DistanceRolledThisRound += distance;
    }

    /// <summary>
    /// Accumulates unrounded grind for the round. EndRound rounds it once into GrindTotal, which is
    /// compared against the grind goals.
    /// </summary>
    public static void GrindDistance(float distance)
    {
        GrindThisRound += distance;
    }
}
