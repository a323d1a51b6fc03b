using TableHeader;
using UnityEngine;

/// <summary>
/// The field's wind. Every calculation draws from the next of the seeded sequences, so clients
/// given the same seed that calculate in the same order blow the same wind. The wind items of the
/// turn player only scale what is applied.
/// </summary>
public class WindManager
{
    /// <summary>
    /// Below this the wind is calm (the indicator never shows less than 0.1); from STRONG_WIND on
    /// it is strong.
    /// </summary>
    const float CALM_WIND = 0.1f;
    const float STRONG_WIND = 4f;

    RandomGenerator m_random = null;
    int m_calcCount = 0;
    Vector3 m_wind = Vector3.zero;
    float m_itemRate = CommonDefines.DEFAULT_WIND_RATE;

    public void Init(int seed, int range)
    {
        m_random = new RandomGenerator();
        m_random.Init(seed, range);
        m_calcCount = 0;
        m_itemRate = CommonDefines.DEFAULT_WIND_RATE;
        m_wind = Vector3.zero;
    }

    /// <summary>
    /// A strength between the factor's WindPowerMin and WindPowerMax (to the hundredth) from a
    /// direction anywhere on the screen's plane.
    /// </summary>
    public void CalcWind(TableHeader_RoundFactorGroup factor)
    {
        if (factor == null || m_random == null)
        {
            return;
        }
        int index = m_calcCount++;
        float power = m_random.GetRange(index, Mathf.RoundToInt(factor.WindPowerMin * 100f), Mathf.RoundToInt(factor.WindPowerMax * 100f) + 1) * 0.01f;
        double angle = m_random.GetRange(index, 0, 360) * Mathf.Deg2Rad;
        SetWind(new Vector3((float)System.Math.Cos(angle), (float)System.Math.Sin(angle), 0f) * power);
    }

    public void SetWind(Vector3 wind)
    {
        m_wind = wind;
        EventManager.ExecuteEvent_ChangeWind(GetActivatedWind(m_itemRate));
    }

    /// <summary>
    /// rate is the turn player's Player.WindPowerRate: 1 without items, 0 with a wind break.
    /// </summary>
    public void UpdateWindItemEffect(float rate)
    {
        m_itemRate = rate;
        EventManager.ExecuteEvent_ChangeWind(GetActivatedWind(m_itemRate));
    }

    public Vector3 GetActivatedWind(float rate)
    {
        return m_wind * rate;
    }

    public static CommonDefines.WindPower GetWindPower(Vector3 wind)
    {
        float power = wind.magnitude;
        if (power < CALM_WIND)
        {
            return CommonDefines.WindPower.None;
        }
        return (power < STRONG_WIND) ? CommonDefines.WindPower.Weak : CommonDefines.WindPower.Strong;
    }

    public void Clear()
    {
        m_random = null;
        m_calcCount = 0;
        m_wind = Vector3.zero;
        m_itemRate = CommonDefines.DEFAULT_WIND_RATE;
    }
}
