/*
 * Null-guarded helpers over the legacy Animation component for starting, stopping, rewinding and
 * freezing clips. The reset helpers follow one pattern: rewind, play, Sample to push that frame's
 * pose onto the object at once, then stop, so the pose shows without waiting for the next
 * animation update. ResetPlay adds a second Play on top of that reset, and SafePlay and the
 * parameterless ResetPlay both go through it.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// アニメーションを少しでも動かしやすいように拡張メソッドを定義
/// </summary>
public static class AniUtility
{
    /// <summary>
    /// 安全に再生する拡張メソッド
    /// </summary>
    public static float SafePlay(this Animation anictrl, string ani_name)
    {
        // Returns the played clip's length in seconds, or 0 when the component is missing or no
        // clip name could be chosen.
        if (anictrl == null)
        {
            return 0.0f;
        }

        // 間違ったアニメ名でなおかつ最初にある（デフォルト）アニメ名でもない場合は処理を中断
        string clipName = null;
        if (anictrl.clip != null)
        {
            clipName = anictrl.clip.name;
        }

        // A state named ani_name overrides the default clip name; with no match the default clip
        // is played instead, e.g. default clip Idle and a call with an unknown name plays Idle and
        // returns Idle's length.
        IEnumerator etr = anictrl.GetEnumerator();
        while (etr.MoveNext())
        {
            if ((etr.Current as AnimationState).name == ani_name)
            {
                clipName = ani_name;
                break;
            }
        }

        // Reached only when there is neither a default clip nor a state matching ani_name.
        if (string.IsNullOrEmpty(clipName))
        {
            return 0.0f;
        }

        anictrl.ResetPlay(clipName);
        return anictrl[clipName].length;
    }

    public static void SafeStop(this Animation anictrl)
    {
        if (anictrl == null)
        {
            return;
        }

        anictrl.Stop();
    }

    /// <summary>
    /// 再生中のAniClipの名前を返す
    /// </summary>
    public static string GetPlayingAniClipName(this Animation anictrl)
    {
        if (anictrl == null)
        {
            return string.Empty;
        }

        // Returns the first state, in the component's enumeration order, that IsPlaying reports as
        // running; empty string when none is.
        IEnumerator etr = anictrl.GetEnumerator();
        while (etr.MoveNext())
        {
            var state = etr.Current as AnimationState;
            if (anictrl.IsPlaying(state.name))
            {
                return state.name;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// リセット拡張メソッド
    /// </summary>
    public static void Reset(this Animation anictrl)
    {
        if (anictrl == null)
        {
            return;
        }

        // Sample applies the rewound first-frame pose immediately, and Stop then leaves the object
        // held in that pose.
        anictrl.Rewind();
        anictrl.Play();
        anictrl.Sample();
        anictrl.Stop();
    }

    /// <summary>
    /// リセット拡張メソッド(AniName指定)
    /// </summary>
    public static void Reset(this Animation anictrl, string ani_name)
    {
        if (anictrl == null)
        {
            return;
        }

        // Same rewind, sample and stop sequence as the parameterless Reset, with the rewind and
        // play limited to the named clip.
        anictrl.Rewind(ani_name);
        anictrl.Play(ani_name);
        anictrl.Sample();
        anictrl.Stop();
    }

    /// <summary>
    /// リセット&アニメーションさせる拡張メソッド
    /// </summary>
    public static void ResetPlay(this Animation anictrl, string ani_name)
    {
        if (anictrl == null)
        {
            return;
        }

        // Rewinding and sampling before the second Play makes the first frame appear at once, even
        // when the clip was already running midway.
        anictrl.Rewind(ani_name);
        anictrl.Play(ani_name);
        anictrl.Sample();
        anictrl.Stop();
        anictrl.Play(ani_name);
        anictrl.cullingType = AnimationCullingType.BasedOnRenderers;
        anictrl.cullingType = AnimationCullingType.AlwaysAnimate;	// カメラの描画範囲とアニメーションが連動しているのをキャンセル
    }

    /// <summary>
    /// リセット&アニメーションさせる拡張メソッド
    /// </summary>
    public static void ResetPlay(this Animation anictrl)
    {
        if (anictrl == null || anictrl.clip == null)
        {
            return;
        }

        // Uses the default clip, and returns quietly when it is missing or
        // CommonDefines.IsEmptyString reports its name empty.
        string ani_name = anictrl.clip.name;
        if (CommonDefines.IsEmptyString(ani_name))
        {
            return;
        }

        anictrl.ResetPlay(ani_name);
    }


    /// <summary>
    /// 最終フレームで止める
    /// </summary>
    public static void KeepEndFrame(this Animation anictrl)
    {
        if ( anictrl == null || anictrl.clip == null )
        {
            return;
        }

        string ani_name = anictrl.clip.name;
        if (CommonDefines.IsEmptyString(ani_name))
        {
            return;
        }

        // Moving the time to the clip length and sampling shows the last frame's pose without
        // playing or stopping the animation.
        anictrl[ani_name].time = anictrl[ani_name].length;
        anictrl.Sample();
    }
};
