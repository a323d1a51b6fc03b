/*
 * Fills a profile widget with a user's level and a win/loss line for the currently selected PvP
 * stage, on top of what UIObjectProfileBase sets. Either label may be left unassigned.
 */
using UnityEngine;
using MIMEDOR.Client.Lobby.UI;

public class UIObjectProfileRecord : UIObjectProfileBase
{
    #region Variable
    [SerializeField] UILabel labelLv;
    [SerializeField] UILabel labelRecord;
    #endregion

    #region Public Method
    protected override void OnAwake()
    {
        base.OnAwake();
    }

    public override void SetData(UserData data)
    {
        base.SetData(data);

        // Each label is null-checked, so a prefab may leave either one unassigned.
        if (labelLv != null)
        {
            labelLv.text = string.Format("{0}", data.playerData.Level);
        }
        if (labelRecord != null)
        {
            // The stage row is looked up by GlobalData.selected_pvp_id, so the record follows the
            // stage chosen elsewhere, not anything carried in UserData.
            TableHeader.TableHeader_PvPStageInfo stageinfo;
            int win = 0;
            int lost = 0;
            // The record is taken from the history whose Type matches the selected stage's
            // HistoryType; with no match both counts stay 0.
            Singleton<TableHeader.TableDataManager>.Instance.Key2Item<TableHeader.TableHeader_PvPStageInfo>(Singleton<GlobalData>.Instance.selected_pvp_id, out stageinfo);
            PlayHistory history = data.Histories.Find(p => p.Type == stageinfo.HistoryType);
            if (history != null)
            {
                win = history.SecondCount;
                lost = history.FirstCount;
            }

            int total = lost - win;
            float rate = 0f;
            if (lost > 0)
            {
                rate = (float)win / (float)lost * 100f;
            }
            labelRecord.text = string.Format("[f0dd3b]W{0}[-] [b5b5b5]L{1}[-]", win, total, rate);
        }
    }
    /// <summary>
    /// Only the level label is emptied; labelRecord keeps its last text until the next SetData.
    /// </summary>
    public override void Clear()
    {
        base.Clear();

        if (labelLv != null)
        {
            labelLv.text = string.Empty;
        }
    }
    /// <summary>
    /// Hides the label's parent object rather than the label, so anything grouped with it
    /// disappears too; neither Clear nor SetData turns it back on.
    /// </summary>
    public void HideLevel()
    {
        if (labelLv != null && labelLv.transform.parent != null)
        {
            labelLv.transform.parent.gameObject.SetActive(false);
        }
    }
    #endregion
}
