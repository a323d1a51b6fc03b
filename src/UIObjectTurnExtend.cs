/*
 * Turn indicator that adds objShootoff and a distance counter on top of the PvP indicator.
 * OnDistanceAnimStart and OnDistanceAnimEnd are matched by name against events on the default
 * clip: the start handler times a count-up coroutine from the gap between those two events, and
 * the end handler writes the final distance.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// サドデン有りのターン用のクラス
/// アニメーションの構造上流用したいクラスから派生出来ないため継承して対応
/// </summary>
public class UIObjectTurnExtend : UIObjectTurnPvP
{
    [SerializeField]
    private GameObject objShootoff;

    [SerializeField]
    private UILabel labelDiatance;

    [SerializeField]
    private float fDistanceDisplaySpeed = 1.2f;

    public override void Activate(int curr_arrow, int max_arrow, Player next_player, bool is_first_round_play)
    {
        base.Activate(curr_arrow, max_arrow, next_player, is_first_round_play);

        // In extended mode the round label is blanked and objShootoff shown; otherwise objShootoff
        // is hidden.
        if( !VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsExtendedMode() )
        {
            if (objShootoff != null)
                objShootoff.SetActive(false);
        }
        else
        {
            if (objShootoff != null)
            {
                labelRound.text = string.Empty;
                objShootoff.SetActive(true);
            }
        }
    }

    private void OnDistanceAnimStart()
    {
        if (null == labelDiatance)
            return;

        float fStartTime = 0.0f;
        float fEndTime = 0.0f;

        // 0の場合も有り得る
        AnimationEvent[] eventArray = aniCtrl.clip.events;
        for ( int i = 0; i < eventArray.Length; ++i )
        {
            // 開始時間を決める関数
            if( 0 == string.Compare(eventArray[i].functionName, "OnDistanceAnimStart" ) )
            {
                fStartTime = eventArray[i].time;
            }
            else if(0 == string.Compare(eventArray[i].functionName, "OnDistanceAnimEnd"))
            {
                fEndTime = eventArray[i].time;
            }
        }

        // A missing event leaves its time at 0, e.g. only a start event at 0.5s gives -0.5, and
        // the coroutine exits at once.
        StartCoroutine(coDistanceDisplay(fEndTime - fStartTime));
    }

    private void OnDistanceAnimEnd()
    {
        // 結果だけ残す
        if (null != labelDiatance)
        {
            float fMaxZ = VolatileMonoSingleton<FieldManager>.Instance_noneCreate.GetMaxTargetDistance();
            labelDiatance.text = ((int)fMaxZ).ToString();
        }
    }

    private IEnumerator coDistanceDisplay( float fDuration )
    {
        if (Mathf.Abs(float.Epsilon) >= fDuration )
           yield break;

        float maxZ = VolatileMonoSingleton<FieldManager>.Instance_noneCreate.GetMaxTargetDistance();

        float fTime = Time.time;
        float fRate = 0.0f;

        while(true)
        {
            // fDistanceDisplaySpeed shortens the count: with 1.2 and a 0.6s gap the rate reaches 1
            // after 0.5s. Time.time follows the time scale.
            fRate = (Time.time - fTime) / fDuration * fDistanceDisplaySpeed;

            if(1.0f <= fRate )
            {
                labelDiatance.text = ((int)maxZ).ToString();
                yield break;
            }

            // Casting to int truncates, e.g. rate 0.5 and distance 37.8 show 18.
            labelDiatance.text = ((int)(fRate * maxZ)).ToString();

            yield return null;
        }
    }
}
