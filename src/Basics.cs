using DG.Tweening;
using UnityEngine;

public class Basics : MonoBehaviour
{
    public Transform cubeA;
    public Transform cubeB;

    void Start()
    {
        // Must run before any tween is created. Recycling is off, safe mode is on, and only errors
        // are logged.
        DOTween.Init(false, true, LogBehaviour.ErrorsOnly);
        // Move by (-2, 2, 0) relative to the start, endlessly back and forth
        cubeA.DOMove(new Vector3(-2, 2, 0), 1).SetRelative().SetLoops(-1, LoopType.Yoyo);
        // Do the same using DOTween.To (and also endlessly loop it)
        DOTween.To(() => cubeB.position, x => cubeB.position = x, new Vector3(-2, 2, 0), 1)
            .SetRelative()
            .SetLoops(-1, LoopType.Yoyo);
    }
}
