/// <summary>
/// One level as the level buttons show it.
/// </summary>
[System.Serializable]
public class Level
{
    public string name;
    public string description;
    public bool isCompleted;
    public bool hasPlayed;
}
