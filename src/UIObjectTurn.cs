/*
 * Turn indicator: SetData clears the round label, the Activate overloads write the round or arrow
 * count, and SetActivate shows the object, restarts the TurnMark animation and plays the turn-in
 * sound. Subclasses override the virtual hooks, and OnAnimEvent forwards to OnAniTurnOut, which
 * does nothing here.
 */
using UnityEngine;

public class UIObjectTurn : MonoBehaviour
{
    /// <summary>애니메이션 이름</summary>
    protected const string TURN_ANI_NAME = "TurnMark";

    [SerializeField]
    protected UILabel labelRound;

    [SerializeField]
    protected Animation aniCtrl;

    // 턴이 돌아왔을때
    public virtual void SetData( UserData data )
    {
        labelRound.text = string.Empty;
    }

    public virtual void Activate(PlayRule.RoundInfo roundInfo, Player next_player, bool is_first_round_play )
    {
        // set_count is shown one higher, so 0 displays as 1.
        labelRound.text = (roundInfo.set_count + 1).ToString();

        SetActivate(roundInfo, next_player);
    }

    public virtual void Activate( int curr_arrow, int max_arrow, Player next_player, bool is_first_round_play )
    {
        // Shows progress as current over max, e.g. 3/6.
        labelRound.text = string.Format("{0}/{1}", curr_arrow, max_arrow);
        SetActivate(null, null);
    }

    public virtual void Clear()
    {
        gameObject.SetActive(false);
    }

    /// <summary>有効化する(アニメーション制御は継承側で行う)</summary>
    protected void SetActivate( PlayRule.RoundInfo roundInfo, Player next_player )
    {
        gameObject.SetActive(true);

        aniCtrl.ResetPlay(TURN_ANI_NAME);

        OnAniTurnIn();
    }

    // アニメーション所持AudioSourceの追加
    protected virtual void OnAniTurnIn()
    {
        MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.UI_TURN_IN);
    }

    protected virtual void OnAniTurnOut()
    {
    }

    public void OnAnimEvent()
    { 
        OnAniTurnOut();
    }
}
