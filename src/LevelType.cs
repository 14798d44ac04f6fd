/// <summary>
/// Names five level kinds, numbered implicitly from zero in declared order.
/// </summary>
public enum LevelType
{
    ReachEnd,
    Coins,
    Skips,
    Null,
    Race,
}
