/// <summary>
/// The A/B cohort switches. All are off unless set before the first scene (Player's --ab option
/// stands in for the publisher's cohort assignment).
/// </summary>
public static class ABTestManager
{
    public static bool TestingCurrency = false;
    public static bool TestingScoring = false;
    public static bool TestingEasy = false;
    public static bool TestingHard = false;
    public static bool TestingEasierSkips = false;
    public static bool TestingFallingPlatforms = false;
    public static bool TestingLevels = false;
}
