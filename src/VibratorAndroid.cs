using UnityEngine;

/// <summary>
/// The Android vibrator. No device is driven here: each vibration is written to the log.
/// </summary>
public class VibratorAndroid
{
    private static VibratorAndroid ms_instance;

    public static VibratorAndroid Instance
    {
        get
        {
            if (ms_instance == null)
                ms_instance = new VibratorAndroid();
            return ms_instance;
        }
    }

    public void StrongVibrate()
    {
        Debug.Log("Vibrator: strong");
    }

    public void OnShortVibrate()
    {
        Debug.Log("Vibrator: short");
    }
};
