using UnityEngine;
using DG.Tweening;


public class RingAnimate : MonoBehaviour
{

    public float duration;
    public float size;
    public Color solidColor;
    private SpriteRenderer sr;
    // Start is called before the first frame update
    void Start()
    {
        sr = GetComponent<SpriteRenderer>();
        solidColor = sr.color;
        // The ring starts invisible, and the original color is kept so every replay starts from
        // it.
        sr.color = new Color(solidColor.r, solidColor.g, solidColor.b, 0f);
    }

    // Update is called once per frame
    void Update()
    {
        transform.position = PlayerController.instance.transform.position;
        transform.LookAt(Camera.main.transform);
    }

    public void Animate()
    {
        // Running tweens complete first, so a replay always begins at zero scale and full color.
        transform.DOKill(true);
        sr.DOKill(true);
        transform.localScale = Vector3.zero;
        sr.color = solidColor;
        sr.DOFade(0f, duration).SetEase(Ease.InCubic);
        transform.DOScale(Vector3.one * size, duration);
    }
}
