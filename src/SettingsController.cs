/*
 * Shows and hides a settings panel that holds a haptics button. The button's sprite mirrors the
 * haptic setting stored by DataManager, and the button is hidden on devices that HapticManager
 * reports as unsupported. ToggleHaptic flips the stored value and plays a medium impact when
 * haptics are turned on, as confirmation.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsController : MonoBehaviour
{

    public GameObject settingsGroup;

    public UnityEngine.UI.Button hapticButton;

    public Sprite hapticOn, hapticOff;

    // Start is called before the first frame update
    void Start()
    {
        settingsGroup.SetActive(false);
    }

    /// <summary>
    /// The panel's own active state serves as the open flag.
    /// </summary>
    public void ToggleSettings()
    {
        if (settingsGroup.activeSelf)
        {
            HideSettings();
        }else
        {
            ShowSettings();
        }
    }

    public void ShowSettings()
    {
        settingsGroup.SetActive(true);
        // The sprite is refreshed on every open, so it matches the stored setting even if that
        // setting changed elsewhere.
        if (HapticManager.IsHapticSupported())
        {
            hapticButton.gameObject.SetActive(true);
            if (DataManager.HapticOn())
            {
                hapticButton.image.sprite = hapticOn;
            }
            else
            {
                hapticButton.image.sprite = hapticOff;
            }
        }
        else
        {
            hapticButton.gameObject.SetActive(false);
        }
    }

    public void HideSettings()
    {
        settingsGroup.SetActive(false);
    }

    public void ToggleHaptic()
    {
        DataManager.SetHaptic(!DataManager.HapticOn());
        if (DataManager.HapticOn())
        {
            hapticButton.image.sprite = hapticOn;
            iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.ImpactMedium);
        }
        else
        {
            hapticButton.image.sprite = hapticOff;
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
