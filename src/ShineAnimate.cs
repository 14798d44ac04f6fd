using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class ShineAnimate : MonoBehaviour
{
    public float distance = -500f;
    // Start is called before the first frame update
    void Start()
    {
        // A loop count of -1 repeats forever, restarting from the original position, so the shine
        // sweeps one way.
        transform.GetComponent<RectTransform>().DOLocalMove(new Vector3(distance, 0), 3f, false).SetLoops(-1);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
