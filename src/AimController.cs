using UnityEngine;

/// <summary>
/// A shooter's copy of the aim settings, taken from AimHelper when the shooter is made and again
/// whenever the editor changes them.
/// </summary>
public class AimController : MonoBehaviour
{
    public float AimRateX { get; private set; }
    public float AimRateY { get; private set; }
    public float PullTime { get; private set; }
    public float HoldTime { get; private set; }

    void Awake()
    {
        LoadAimData();
    }

    public void LoadAimData()
    {
        AimHelper.AimData data = Singleton<AimHelper>.Instance.aimData;
        AimRateX = data.aimRateX;
        AimRateY = data.aimRateY;
        PullTime = data.pullTime;
        HoldTime = data.holdTime;
    }
}
