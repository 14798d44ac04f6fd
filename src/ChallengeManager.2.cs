/*
 * Holds one unlockable challenge: its ID, target value, challenge kind, reward kind, unlock and
 * seen flags, and reward art. UnlockableSaveData is a serializable record carrying only the ID and
 * the three flags. At runtime, GetCurrentValue reads the player's progress for the challenge kind
 * from ChallengeManager counters, PlayerPrefs, LevelManager or GameManager, for comparison with
 * targetValue. GetMaterial returns the material that matches the reward kind. The static
 * GetChallenge and GetReward turn stored integers into enum values.
 */
using UnityEngine;
using Facebook.Unity;

[System.Serializable]
public class UnlockableSaveData
{
    public string ID;
    public bool isUnlocked;
    public bool hasPopupSeen;
    public bool hasNotifySeen;
}
public class Unlockable
{
    public string ID;

    [System.NonSerialized]
    public string description;

    public int targetValue;
    public bool isUnlocked;
    public bool hasPopupSeen;
    public bool hasNotifySeen;

    public enum Challenge
    { GamesTotal, PointsTotal, PointsInRound, RevivesTotal, SmashGatesTotal, SkipsTotal, SkipsInRound, DistanceRolledTotal, LoginStreak, Null, LevelsTotal, ScoreExactly, GrindTotal, Currency}
    public enum Reward
    { Ball, Road, Glass, Null}

    [System.NonSerialized]
    public Challenge type;

    [System.NonSerialized]
    public Reward rewardType;

    [System.NonSerialized]
    public Sprite unlockImage;

    [System.NonSerialized]
    public Material ballMaterial;

    [System.NonSerialized]
    public Material splineMaterial;

    [System.NonSerialized]
    public Material glassMaterial;


    /// <summary>
    /// constructor without description
    /// </summary>
    /// <param name="ID"></param>
    /// <param name="targetValue"></param>
    /// <param name="type"></param>
    /// <param name="rewardType"></param>
    public Unlockable(string ID, int targetValue, Challenge type, Reward rewardType, bool isUnlocked = false, bool hasPopupSeen = false, bool hasNotifySeen = false)
    {
        this.ID = ID;
        // With no description given, the text stays empty and no localization lookup is made.
        description = string.Empty;
        this.targetValue = targetValue;
        this.type = type;
        this.rewardType = rewardType;
        this.isUnlocked = isUnlocked;
        this.hasPopupSeen = hasPopupSeen;
        this.hasNotifySeen = hasNotifySeen;
    }

    /// <summary>
    /// constructor *with* description
    /// </summary>
    /// <param name="ID"></param>
    /// <param name="description"></param>
    /// <param name="targetValue"></param>
    /// <param name="type"></param>
    /// <param name="rewardType"></param>
    public Unlockable(string ID, string description, int targetValue, Challenge type, Reward rewardType, bool isUnlocked = false, bool hasPopupSeen = false, bool hasNotifySeen = false)
    {
        this.ID = ID;
        this.targetValue = targetValue;
        this.type = type;
        this.rewardType = rewardType;
        this.isUnlocked = isUnlocked;
        this.hasPopupSeen = hasPopupSeen;
        this.hasNotifySeen = hasNotifySeen;

        // The description argument is a localization key, not display text, and is resolved only
        // after targetValue is set. For example, text "Play X games" with targetValue 10 becomes
        // "Play 10 games".
        this.description = GetTranslatedDescription(description, targetValue);
    }

    //used for achievement descriptions, the X is replaced with the target value
    private string GetTranslatedDescription(string descriptionID, int replaceValue)
    {
        // An empty key returns at once without a lookup; a null key is not equal to string.Empty,
        // so it goes on to the lookup.
        if (descriptionID == string.Empty)
        {
            return string.Empty; 
        }

        string translatedDescriptionRaw = LocalizationManager.instance.GetLocalizedValue(descriptionID);
        // Replace swaps every uppercase X in the translated text, including any X inside other
        // words.
        string translatedDescription = translatedDescriptionRaw.Replace("X", replaceValue.ToString());

        return translatedDescription;
    }


	public int GetCurrentValue()
	{
		// LoginStreak, Null, ScoreExactly and any unnamed cast value fall through to 0.
		// PointsInRound reads the best score saved under "best", which PlayerPrefs.GetInt reports
		// as 0 when no value is stored.
		if (type == Challenge.GamesTotal) return ChallengeManager.GamesPlayedTotal;
		else if (type == Challenge.PointsTotal) return ChallengeManager.PointsScoredTotal;
		else if (type == Challenge.PointsInRound) return PlayerPrefs.GetInt("best");
		else if (type == Challenge.RevivesTotal) return ChallengeManager.RevivesUsedTotal;
		else if (type == Challenge.SmashGatesTotal) return ChallengeManager.GlassSmashedTotal;
		else if (type == Challenge.SkipsTotal) return ChallengeManager.SkipsTotal;
		else if (type == Challenge.SkipsInRound) return ChallengeManager.SkipsThisRound;
		else if (type == Challenge.DistanceRolledTotal) return ChallengeManager.DistanceRolledTotal;
		else if (type == Challenge.LevelsTotal) return LevelManager.instance.GetNumberCompleted();
		else if (type == Challenge.GrindTotal) return ChallengeManager.GrindTotal;
		else if (type == Challenge.Currency) return GameManager.Currency;
        else return 0;
	}

    /// <summary>
    /// Only the material field matching rewardType is used; Reward.Null and unnamed values get
    /// ChallengeManager's null material.
    /// </summary>
    public Material GetMaterial()
    {
        if (rewardType == Reward.Ball)
        {
            return ballMaterial;
        }
        else if (rewardType == Reward.Road)
        {
            return splineMaterial;
        }
        else if (rewardType == Reward.Glass)
        {
            return glassMaterial;
        }
        else return ChallengeManager.GetNullMaterial();
    }

    /// <summary>
    /// The cast makes no range check, and the mapping follows declaration order: 0 is GamesTotal, 9
    /// is Null and 13 is Currency. An out-of-range integer gives an unnamed value that
    /// GetCurrentValue reports as 0.
    /// </summary>
    public static Challenge GetChallenge(int i)
    {
        return (Challenge)i;
    }

    /// <summary>
    /// 0 maps to Ball, 1 to Road, 2 to Glass and 3 to Null; other integers fall through to the null
    /// material in GetMaterial.
    /// </summary>
    public static Reward GetReward(int i)
    {
        return (Reward)i;
    }
}
