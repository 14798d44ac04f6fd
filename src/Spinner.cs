using UnityEngine;

using DG.Tweening;

public class Spinner : MonoBehaviour {

    RectTransform rt;
	// Use this for initialization
	void Start () {
        rt = GetComponent<RectTransform>();
        // Grows in from near-zero scale over half a second.
        rt.transform.localScale = Vector3.one * 0.001f;
        rt.DOScale(Vector3.one, 0.5f);
	}
	
	// Update is called once per frame
	void Update () {
        // Turns clockwise at 50 degrees a second.
        rt.Rotate(0, 0, -50 * Time.deltaTime);
	}
}
