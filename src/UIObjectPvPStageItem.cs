/*
 * Displays one PvP stage in a scrolling list and scales it by how far it sits from x = 0 once the
 * shared parent's offset is added. Activate fills the labels, emblem and jackpot frame from the
 * stage row, then starts IvkCalcScale every 0.01 s. Each tick rescales the item and messages the
 * shared target so it can recheck its buttons. Clear stops the repeat and restores the defaults.
 */
using UnityEngine;

public class UIObjectPvPStageItem : UIObjectBasePvPStageItem
{
    #region Variable
    static readonly string[] JACKPOT_CTRL_ANI = {
        "StageJackpotNone",
        "StageJackpot",
        "StageJackpotMega"
    };

    [SerializeField] Transform trans;
    [SerializeField] UILabel labelPrize;
    [SerializeField] UILabel labelRentalFeeInfo;
    [SerializeField] AssetImageLoader loaderIconEmblem;
    [SerializeField] Animation aniFrameGold;
    [SerializeField] UIObjectConstraintCtrler scriptCtrlFieldID;
    [SerializeField] UIObjectConstraintCtrler scriptCtrlOnlyTutoField;

    /// <summary>
    /// Shared by every item. SetParentTransform must run before Activate, or the first tick finds
    /// the parent null and cancels the repeat.
    /// </summary>
    static Transform s_parentTrans;
    static GameObject s_objMsgTarget;

    int m_nID;
    /// <summary>
    /// Starts at float.MinValue so the first tick always passes the 0.1 change check.
    /// </summary>
    float m_prevPosX = float.MinValue;

    // 최대 스케일
    float m_fMaxScaleValue = 1f;
    #endregion

    #region Private Method - Invoke
    void IvkCalcScale()
    {
        if (m_targetData == null)
        {
            return;
        }
        if (s_parentTrans == null)
        {
            CancelInvoke("IvkCalcScale");
            return;
        }

        // 이전과 값이 같으면 갱신안함
        if (Mathf.Abs(m_prevPosX - s_parentTrans.localPosition.x) < 0.1f)
        {
            return;
        }
        m_prevPosX = s_parentTrans.localPosition.x;

        float parentPosX = s_parentTrans.localPosition.x;
        float posx = Mathf.Abs(parentPosX + trans.localPosition.x);
        // Within 20 units the item keeps full size. Beyond that, each unit adds 0.003 to the Lerp
        // factor, which Mathf.Lerp clamps to 1. Example: parent x -100 and item x 320 give 220, so
        // (220-20)*0.003 = 0.6 and the scale is Lerp(1, 0.75, 0.6) = 0.85.
        posx = posx < 20f ? 0f : (posx - 20f) * 0.003f;
        // 1 인게 가장 크기 갖었을 때 =0, 0.75 는 가장 작은 크기 =1, 0~1 사이의 값으로 스케일 있음
        float scaleValue = Mathf.Lerp(m_fMaxScaleValue, 0.75f, posx);

        // scaleValue by parentPosX
        Vector3 v = trans.localScale;
        v.x = v.y = scaleValue;
        trans.localScale = v;

        // 체킹 함수 Invoke 형태로 부를 필요 없고
        // 메세지 참조해서 부르면 된다
        if (s_objMsgTarget != null)
        {
            s_objMsgTarget.SendMessage("OnCheckBtnState", this);
        }
    }
    #endregion

    #region Public Method - Static
    public static void SetParentTransform(Transform parent, GameObject objTarget)
    {
        s_parentTrans = parent;
        s_objMsgTarget = objTarget;
    }
    #endregion

    #region Public Method
    public override void Activate(TableHeader.TableHeader_PvPStageInfo data)
    {
        base.Activate(data);

        scriptCtrlFieldID.Activate(Singleton<TutorialManager>.Instance.IsInitTutorialStage);
        scriptCtrlFieldID.ExecuteConstraint(data.ID);

        scriptCtrlOnlyTutoField.Activate(Singleton<TutorialManager>.Instance.IsApply);
        int value = 0;
        if (Singleton<TutorialManager>.Instance.IsInTutorial(TutorialManager.Type.Init))
        {
            value = Singleton<TutorialManager>.Instance.IsInitTutorialStage(data.ID) ? 0 : 1;
        }
        scriptCtrlOnlyTutoField.ExecuteConstraint(value);

        labelPrize.text = string.Format("{0:n0}", (data.EntryFee + data.RentFee) * 2);
        // EntryFee + RentFee must be nonzero, since both this rate and the label divide by it.
        // Example: entry 800 and rent 200 give a prize of 1000*2 = 2,000 and a rate of 20, shown
        // through StageSelect_RentalFeeInfo; a rent of 0 picks the second term.
        int rate = data.RentFee * 100 / (data.EntryFee + data.RentFee);
        if (rate > 0)
        {
            labelRentalFeeInfo.text = string.Format(I2.Loc.LocalizationManager.GetTermTranslation("StageSelect_RentalFeeInfo"), data.RentFee * 100 / (data.EntryFee + data.RentFee));
        }
        else
        {
            labelRentalFeeInfo.text = I2.Loc.LocalizationManager.GetTermTranslation("StageSelect_RentalFeeInfo2");
        }

        TableHeader.TableHeader_FieldShapeData fieldShapeData = Singleton<TableManager>.Instance.GetFieldShapeData(data.FieldDataID);
        if (fieldShapeData != null)
        {
            loaderIconEmblem.SetUIImage(ResourceManager.ObjType.BgIcon, fieldShapeData.EmblemIconName, 1, false, true, 0);
        }

        // A jackpot stage caps the scale at 0.95, and IsActivated's threshold uses the same cap.
        if (data.JackpotIndex > 0)
        {
            m_fMaxScaleValue = 0.95f;
            AniUtility.ResetPlay(aniFrameGold, JACKPOT_CTRL_ANI[1]);
        }
        else
        {
            m_fMaxScaleValue = 1f;
            AniUtility.ResetPlay(aniFrameGold, JACKPOT_CTRL_ANI[0]);
        }

        InvokeRepeating("IvkCalcScale", 0f, 0.01f);
    }
    public override bool IsSelected()
    {
        return (!m_bDetailState && IsActivated());
    }
    public override bool IsActivated()
    {
        // The item counts as centred while its scale exceeds 90% of the cap. With cap 1 that means
        // above 0.9, reached when the combined x is under about 153 units.
        return trans.localScale.x > m_fMaxScaleValue * 0.9f;
    }
    public override void Clear()
    {
        loaderIconEmblem.Clear();

        base.Clear();

        // Stops the repeat started in Activate, since InvokeRepeating keeps calling until it is
        // cancelled.
        CancelInvoke("IvkCalcScale");
        m_prevPosX = float.MinValue;
        m_fMaxScaleValue = 1f;
        AniUtility.Reset(aniFrameGold, JACKPOT_CTRL_ANI[0]);
    }
    #endregion
}
