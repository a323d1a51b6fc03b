/*
 * On open, walks every ranking property row and, for each Challenge row, reads that row's reward
 * definition to show the reward icon and amount. It then fills the time record widget with
 * SetData, and OnOut clears it again, so the widget is refreshed on each open. The row's
 * DetailInfoAndRewardIDs field is parsed as one integer ID. The second comma-separated field of
 * that entry's Reward1 text is used as a reward table ID. Cash wins over Chip for display. OK and
 * escape both close the popup.
 */
using UnityEngine;



public class PanelPopupTimeAttackNoti : UINetPopupPanel
{
    // ================================================================
    // EDIT
    // ================================================================
    [SerializeField]
    GameObject btnOk;

    [SerializeField]
    UISprite sprReward;
    [SerializeField]
    UILabel labelReward;

    [SerializeField]
    UIObjectTimeRecord scriptRecord;


	protected override void OnAwake()
    {
        base.OnAwake();

        UIEventListener.Get(btnOk).onClick = OnClickBtn;
    }

	protected override void OnIn( bool isFirstCall )
    {
        base.OnIn( isFirstCall );

        // 최초 보상
        var dicRankingProperty = Singleton<TableHeader.TableDataManager>.Instance.GetEnumerable<int, TableHeader.TableHeader_RankingProperty>();
        // With no ranking property table the reward widgets keep whatever they showed before.
        if( dicRankingProperty != null )
        {
            var dicIter = dicRankingProperty.GetEnumerator();
            // If several Challenge rows exist, each one overwrites the sprite and label, so the
            // last one enumerated is what stays visible.
            while( dicIter.MoveNext() == true )
            {
                TableHeader.TableHeader_RankingProperty tableData = dicIter.Current.Value;

                if (tableData.RankingType == TableHeader.Enum_RankingType.Challenge)
                {
                    // int.Parse throws unless the field holds exactly one integer; a value such as
                    // "12,13" would fail here.
                    var tableDetailInfoAndReward = TableManager.GetData<TableHeader.TableHeader_DetailInfoAndReward>(TableManager.TableType.DetailInfoAndReward, int.Parse(tableData.DetailInfoAndRewardIDs));

                    // Reward1 must have at least two comma-separated fields; index 1 is the reward
                    // ID, so "x,105" selects reward 105.
                    var arrayReward = tableDetailInfoAndReward.Reward1.Split(',');
                    var tableReward = TableManager.GetData<TableHeader.TableHeader_Reward>(TableManager.TableType.Reward, int.Parse(arrayReward[1]));

                    // When both Cash and Chip are 0, neither branch runs and the sprite and label
                    // are left unchanged.
                    if (tableReward.Cash > 0)
                    {
                        sprReward.spriteName = CommonDefines.GetDefaultItemIconName(TableHeader.Enum_ItemType.Cash);
                        // The "#,0" format adds group separators, so 12345 shows as "12,345" in an
                        // invariant-style culture, and 0 shows as "0".
                        labelReward.text = string.Format("{0:#,0}", tableReward.Cash);
                    }
                    else if (tableReward.Chip > 0)
                    {
                        sprReward.spriteName = CommonDefines.GetDefaultItemIconName(TableHeader.Enum_ItemType.Chip);
                        labelReward.text = string.Format("{0:#,0}", tableReward.Chip);
                    }
                }
            }
        }

        // Runs after the reward loop on every open and pairs with scriptRecord.Clear in OnOut.
        scriptRecord.SetData();
    }

    protected override void OnOut()
    {
        base.OnOut();

        scriptRecord.Clear();
    }

	protected override void OnEventEscape()
    {
        if (btnOk.activeInHierarchy)
        {
            OnClickBtn(btnOk);
        }
    }

	void OnClickBtn(GameObject btn)
    {
        MonoSingleton<SoundManager>.Instance.PlayBtnSE();

        if (btn == btnOk)
        {
            Out();
        }
    }
}
