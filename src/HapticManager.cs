using UnityEngine;

/// <summary>
/// The device's haptic feedback. No device is driven here: each feedback is written to the log.
/// </summary>
public class HapticManager
{
    public enum Type
    {
        Impact_light,
        Impact_medium,
        Impact_heavy,
        Notification_success,
        Notification_warning,
        Notification_error,
        Selection,
    }

    public void Init()
    {
        Debug.Log("Haptic: init");
    }

    public void Play(Type type)
    {
        Debug.Log("Haptic: " + type);
    }
};
