/// <summary>
/// Whether this device can play haptics, as the haptics plug-in reports it.
/// </summary>
public static class HapticManager
{
    public static bool IsHapticSupported()
    {
        return iOSHapticFeedback.Instance.IsSupported();
    }
}
