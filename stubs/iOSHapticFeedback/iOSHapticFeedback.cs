// Stand-in for the iOS haptic feedback plug-in (a device's vibration motor). There is no device
// here: Trigger prints the feedback type.
using UnityEngine;

public class iOSHapticFeedback
{
    public enum iOSFeedbackType
    {
        ImpactLight,
        ImpactMedium
    }

    private static iOSHapticFeedback instance;

    public static iOSHapticFeedback Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new iOSHapticFeedback();
            }
            return instance;
        }
    }

    public void Trigger(iOSFeedbackType type)
    {
        Debug.Log("Haptic: " + type);
    }

    public bool IsSupported()
    {
        return true;
    }
}
