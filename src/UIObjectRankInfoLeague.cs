/*
 * Fills league info rows from a list of DetailInfoAndReward IDs, pairing each ID with the item at
 * the same index.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIObjectRankInfoLeague : MonoBehaviour
{
    #region Variable
    [SerializeField] UIObjectRankInfoLeagueItem[] rankInfoItem;
    #endregion

    #region Unity Method
    void Awake()
    {
    }
    void Out()
    {
    }
    #endregion

    #region Public Method
    public void SetData(List<int> leagueList)
    {
        // rankInfoItem needs at least as many entries as the list; items past the list's end are
        // left as they were.
        int cnt = leagueList.Count;
        for (int i = 0; i < cnt; ++i)
        {
            TableHeader.TableHeader_DetailInfoAndReward detailInfo = TableManager.GetData<TableHeader.TableHeader_DetailInfoAndReward>(TableManager.TableType.DetailInfoAndReward, leagueList[i]);
            rankInfoItem[i].SetData(detailInfo);
        }
    }

    #endregion
}
