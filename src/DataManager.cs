/*
 * Reads and writes the player's game and session counts, coin balance and haptic setting as
 * PlayerPrefs integers, with 0 as the default for counts and coins.
 */
using UnityEngine;

/// <summary>
/// The player's counters and settings, kept in PlayerPrefs.
/// </summary>
public static class DataManager
{
    const string GamesPlayedPPID = "GamesPlayed", SessionsPPID = "Sessions",
        CurrencyPPID = "Currency", HapticPPID = "Haptic";

    public static int GetGamesPlayed()
    {
        return PlayerPrefs.GetInt(GamesPlayedPPID, 0);
    }

    public static void IncGamesPlayed()
    {
        // Each increment reads the stored value, writes it plus one and saves at once, so the
        // first call stores 1.
        PlayerPrefs.SetInt(GamesPlayedPPID, GetGamesPlayed() + 1);
        PlayerPrefs.Save();
    }

    public static int GetSessions()
    {
        return PlayerPrefs.GetInt(SessionsPPID, 0);
    }

    public static void IncSessions()
    {
        PlayerPrefs.SetInt(SessionsPPID, GetSessions() + 1);
        PlayerPrefs.Save();
    }

    public static int GetCurrency()
    {
        return PlayerPrefs.GetInt(CurrencyPPID, 0);
    }

    public static void SetCurrency(int amount)
    {
        PlayerPrefs.SetInt(CurrencyPPID, amount);
        PlayerPrefs.Save();
    }

    // Haptics are on until the player turns them off.
    public static bool HapticOn()
    {
        return PlayerPrefs.GetInt(HapticPPID, 1) == 1;
    }

    public static void SetHaptic(bool on)
    {
        PlayerPrefs.SetInt(HapticPPID, on ? 1 : 0);
        PlayerPrefs.Save();
    }
}
