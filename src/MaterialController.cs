using UnityEngine;

public class MaterialController : MonoBehaviour
{
    // Set by GameManager.Awake when a round's scene starts.
    public static bool newGame;
}
