/*
 * Fills one row of the archery point ranking with rank, level, name, points, national flag and an
 * own-row marker.
 */
using UnityEngine;

public class UIObjectRankPoint : MonoBehaviour
{
    #region Variable
    [SerializeField] UILabel labelRank;
    [SerializeField] UILabel labelLv;
    [SerializeField] UILabel labelName;
    [SerializeField] UILabel labelPoint;
    [SerializeField] GameObject objMyRank;
    [SerializeField] AssetImageLoader loaderFlag;
    #endregion

    #region Unity Method
    void Awake()
    {
    }
    #endregion

    #region Public Method
    public void Activate(RankUserItem user, int rank, bool isMine)
    {
        // rank is zero-based; -1 marks an unranked player and shows "-".
        labelRank.text = (rank == -1) ? "-" : (rank + 1).ToString();
        labelLv.text = user.Level.ToString();
        labelName.text = string.IsNullOrEmpty(user.NickName) ? "Guest" : user.NickName;
        // Points use group separators, so 12345 shows as "12,345".
        labelPoint.text = string.Format("{0:#,0}", user.ArcheryPoint);

        // Unlike the chip and challenge rows, this row loads the flag even when Nation is empty.
        string officialNationType = ResourceManager.GetFlagResName(user.Nation);
        loaderFlag.SetUIImage(ResourceManager.ObjType.NationalFlag, officialNationType, 1, true, false, 0);

        if (objMyRank != null)
        {
            if (isMine)
            {
                objMyRank.SetActive(true);
            }
            else
            {
                objMyRank.SetActive(false);
            }
        }

    }
    #endregion
}
