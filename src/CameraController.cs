/*
 * Keeps the camera at the offset from its target taken at Start, recomputing its position every
 * LateUpdate. It adds random jitter while shaking is on or a hit shake's timer runs, and switches
 * the background between a fever colour and the colour read at Awake.
 */
using UnityEngine;

/// <summary>
/// Follows the ball at the offset it had at Start, shakes while the ball falls and briefly on a
/// smashed gate, and switches the background colour for fever.
/// </summary>
public class CameraController : MonoBehaviour
{
    public static CameraController instance;

    public Transform target;

    public float shakeAmount = 0.15f;
    public float hitShakeDuration = 0.15f;

    public Color feverColor = new Color(1f, 0.45f, 0.2f);

    private Color defaultColor;
    private Camera cam;
    private Vector3 offset;
    private bool isShaking;
    private float hitShakeTime;

    void Awake()
    {
        instance = this;
        cam = GetComponent<Camera>();
        if (cam == null)
        {
            // Without a Camera on this object the main camera is used, and its colour becomes the
            // default.
            cam = Camera.main;
        }
        defaultColor = cam.backgroundColor;
    }

    void Start()
    {
        if (target != null)
        {
            offset = transform.position - target.position;
        }
    }

    void LateUpdate()
    {
        if (target == null)
        {
            return;
        }

        Vector3 shake = Vector3.zero;
        if (hitShakeTime > 0)
        {
            hitShakeTime -= Time.deltaTime;
        }
        if (isShaking || hitShakeTime > 0)
        {
            // The jitter is drawn anew each frame and added to target plus offset, so it never
            // builds up; with shakeAmount 0.15 the camera strays at most 0.15 units.
            shake = Random.insideUnitSphere * shakeAmount;
        }
        transform.position = target.position + offset + shake;
    }

    public void SetShake(bool shake)
    {
        isShaking = shake;
    }

    public void HitShake()
    {
        hitShakeTime = hitShakeDuration;
    }

    public void FeverBackground()
    {
        cam.backgroundColor = feverColor;
    }

    public void DefaultBackground()
    {
        cam.backgroundColor = defaultColor;
    }
}
