/*
 * Shows one or two roulette reward items from panel rows.
 */
using UnityEngine;

public class UIObjectRouletteInfo : MonoBehaviour
{
    #region Variable
    [SerializeField] UIObjectRouletteItem itemLeft;
    [SerializeField] UIObjectRouletteItem itemRight;
    [SerializeField] GameObject objRight;
    #endregion

    #region Unity Method
    void OnAwake()
    {
    }
    #endregion

    #region Public Method
    public void SetData(TableHeader.TableHeader_RoulettePannel pannelLeft, TableHeader.TableHeader_RoulettePannel pannelRight)
    {
        itemLeft.SetData(pannelLeft.RewardID);
        // ReferenceEquals tests identity: passing the same row object twice hides the right item,
        // while two distinct rows with equal values still show both.
        if (!ReferenceEquals(pannelLeft, pannelRight))
        {
            itemRight.SetData(pannelRight.RewardID);
            objRight.SetActive(true);
        }
        else
        {
            objRight.SetActive(false);
        }
    }
    #endregion
}
