using UnityEngine;

public class RotateTargets : MonoBehaviour
{

    public bool Invert;

    /// <summary>
    /// Degrees per second about local z. Invert reverses it.
    /// </summary>
    private float speed = 100;
    // Start is called before the first frame update
    void Start()
    {
        if (Invert)
        {
            speed = speed * -1;
        }
    }

    // Update is called once per frame
    void Update()
    {
        transform.Rotate(0f, 0f, speed * Time.deltaTime);
    }
}
