using System;
using UnityEngine;

/// <summary>
/// Locks part of a screen while a condition holds for a value (the player's level, a stage ID...):
/// the lock objects are shown and the unlocked ones hidden.
/// </summary>
public class UIObjectConstraintCtrler : MonoBehaviour
{
    [SerializeField]
    private GameObject[] objConstrained;

    [SerializeField]
    private GameObject[] objReleased;

    private Func<int, bool> m_condition;

    public void Activate(Func<int, bool> condition)
    {
        m_condition = condition;
    }

    // Without a condition nothing is locked.
    public void ExecuteConstraint(int value)
    {
        bool constrained = m_condition != null && m_condition(value);

        for (int i = 0, max = objConstrained.Length; i < max; ++i)
        {
            objConstrained[i].SetActive(constrained);
        }
        for (int i = 0, max = objReleased.Length; i < max; ++i)
        {
            objReleased[i].SetActive(!constrained);
        }
    }
}
