/*
 * On start, loops forever a half-second shake of this UI element's rotation about the z axis,
 * followed by a two-second pause.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class ShakeAnimateNotify : MonoBehaviour
{
    void Start()
    {
        Sequence s = DOTween.Sequence();
        s.Append(transform.GetComponent<RectTransform>().DOShakeRotation(0.5f, Vector3.forward * -90, 20, 10,true));
        s.AppendInterval(2f);
        s.SetLoops(-1);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
