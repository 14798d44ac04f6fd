/*
 * Sweeps the object 5 units along X from its spawn point and back forever with a DOTween sequence.
 */
using UnityEngine;
using DG.Tweening;

public class MovingPlatform : MonoBehaviour
{
    private Vector3 startPos;

    private void Start()
    {
        // Both legs measure from this spawn X: x=3 goes to -2 or 8, then back to 3.
        startPos = transform.position;

        Sequence sq = DOTween.Sequence();

        //randomly the platforms can start off moving to the right or left
        if (Random.value > 0.5f)
        {
            sq.Append(transform.DOMoveX(startPos.x - 5, 2).SetEase(Ease.InOutSine));
            sq.Append(transform.DOMoveX(startPos.x, 2).SetEase(Ease.InOutSine));
            // -1 repeats the 4-second cycle indefinitely.
            sq.SetLoops(-1);
        }
        else
        {
            sq.Append(transform.DOMoveX(startPos.x + 5, 2).SetEase(Ease.InOutSine));
            sq.Append(transform.DOMoveX(startPos.x, 2).SetEase(Ease.InOutSine));
            sq.SetLoops(-1);
        }
    }

    private void Update()
    {
    }
}
