using UnityEngine;

/// <summary>
/// A glass gate on the road. number is what the ball scores on smashing it; bonusOffset is the
/// combo bonus GameManager keeps for the round.
/// </summary>
public class Checkpoint : MonoBehaviour
{
    public int number;
    public static int bonusOffset;
}
