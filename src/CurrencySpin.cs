using UnityEngine;
using DG.Tweening;

/// <summary>
/// A coin on the road: spins about its up axis, and on pickup rises and shrinks away, then is destroyed.
/// </summary>
public class CurrencySpin : MonoBehaviour
{
    public float spinSpeed = 180f;
    public float pickupTime = 0.2f;

    private bool pickedUp = false;

    void Update()
    {
        transform.Rotate(0, spinSpeed * Time.deltaTime, 0);
    }

    public void PickupAnimate()
    {
        if (pickedUp)
            return;
        pickedUp = true;
        transform.DOMoveY(transform.position.y + 1.5f, pickupTime);
        transform.DOScale(0, pickupTime).OnComplete(() => Destroy(gameObject));
    }
}
