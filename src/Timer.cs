/*
 * A singleton kept across scene loads that runs a scalable game clock, delayed callbacks, and
 * changes to Unity's time scale. m_fTotalTime advances each frame by deltaTime times
 * m_fTimeScaleValue, and game time is measured from a marked start. Delayed callbacks sit in a
 * list polled by a repeating invoke, which the first AddTimerEvent starts and Clear cancels once
 * the list is empty. Slow-motion coroutines back up and restore Time.timeScale.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Timer : MonoSingleton<Timer>
{
    private class TimeData
    {
        public CommonDefines.Int1Delegate func;
        public float start_time;
        public float delay;
        public int arg;
    }


    float m_fStartTime;
    float m_fTotalTime = 0.0f;

    float m_fRoundStartTime;

    List<TimeData> m_listData = new List<TimeData>();

    private float m_fTimeScaleValue = 1.0f;

    protected override void OnAwake()
    {
        base.OnAwake();

        DontDestroyOnLoad(this);

        m_fTotalTime = 0.0f;
        m_fTimeScaleValue = 1.0f;
    }

    void Update()
    {
        float dt = m_fTimeScaleValue * Time.deltaTime;

        m_fTotalTime += dt;
    }

    /// <summary>
    /// With 0, the current total becomes the new start, so game time reads 0. Otherwise the total
    /// is shifted so GetGameTime returns set_time: game time 12 with set_time 5 subtracts 7.
    /// </summary>
    public void SetStartTime(float set_time = 0.0f)
    {
        if (set_time == 0)
        {
            m_fStartTime = m_fTotalTime;
        }
        else
        {
            var round_time = GetGameTime() - set_time;

            m_fTotalTime -= (round_time);
        }

		m_fTimeScaleValue = 1.0f;
    }

    public float GetGameTime()
    {
        return m_fTotalTime - m_fStartTime;
    }

    public float GetScaleValue()
    {
        return m_fTimeScaleValue;
    }

    public void SetRoundTime()
    {
        m_fRoundStartTime = GetGameTime();
    }
    
    public float GetRoundStartTime()
    {
        return m_fRoundStartTime;
    }

    /// <summary>
    /// Converts a time on a remote round clock to local game time using both round starts. Target
    /// 30, remote start 20 and local start 8 give 18.
    /// </summary>
    public float GetNetSyncTime(float target, float net_round_start)
    {
        return target - net_round_start + m_fRoundStartTime;
    }

    public void AddTimerEvent(CommonDefines.Int1Delegate exe_func, float time, int arg1)
    {
        // Delays are measured with Time.time, not this class's own clock, so they follow Unity's
        // time scale.
        m_listData.Add(new TimeData()
        {
            func = exe_func,
            delay = time,
            start_time = Time.time,
            arg = arg1,
        });

        if (IsInvoking("IvkUpdate") == false)
        {
            InvokeRepeating("IvkUpdate", 0.0f, 0.01f);
        }
    }

    /// <summary>
    /// A fired callback removes its entry while the foreach is running, so the loop breaks and
    /// rescans from the start. The rescan also picks up entries that callbacks add.
    /// </summary>
    void IvkUpdate()
    {
        bool restart = true;
        while (restart)
        {
            restart = false;
            foreach (var data in m_listData)
            {
                if(CheckTimer(data) == true)
                {
                    restart = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The entry is removed before the callback runs, so a callback that re-registers or calls
    /// Clear sees a list without it.
    /// </summary>
    bool CheckTimer(TimeData data)
    {
        if (Time.time - data.start_time < data.delay)
        {
            return false;
        }

        // 완료 
        m_listData.Remove(data);

        data.func(data.arg);

        return true;
    }

    public void Clear(CommonDefines.Int1Delegate func)
    {
        m_listData.RemoveAll(r => r.func == func);

        if (m_listData.Count == 0)
        {
            CancelInvoke("IvkUpdate");
        }
    }

    public void ClearAll()
    {
        CancelInvoke("IvkUpdate");
        m_listData.Clear();
		OnRestoreTimeScale();

        m_fTimeScaleValue = 1.0f;
	}

    /// <summary>
    /// Broadcasts scale 0 to stop or 1 to resume through EventManager, and leaves Time.timeScale
    /// unchanged.
    /// </summary>
    public void SetTargetsAniCtrl(bool stop)
    {        
        EventManager.ExecuteEvent_ChagnePlayTimeScale(stop ? 0.0f : 1.0f);
    }

    #region Time Scale
    bool isChangeTimeScale = false;
	float m_backupTimeScale = 0.0f;
	int m_activeSlowCount = 0;
    public void OnStartTimeScale(float timeScale, float duration, bool is_enough_far)
	{
        isChangeTimeScale = true;

        StartCoroutine(coTimeScaleChange(timeScale, duration, is_enough_far));
	}

	IEnumerator coTimeScaleChange(float timeScale, float duration, bool is_enough_far)
	{
		// The backup is taken only by the first of overlapping slow-motion calls, and the last one
		// to end restores it.
		if (m_activeSlowCount++ == 0)
			m_backupTimeScale = Time.timeScale;

		Time.timeScale = timeScale;

		while (true)
		{
			yield return null;

			// Duration counts real seconds, so even a scale of 0 ends on time.
			duration -= Time.unscaledDeltaTime;
			if (duration <= 0)
			{
				if (--m_activeSlowCount == 0)
					Time.timeScale = m_backupTimeScale;
                EventManager.ExecuteEvent_EndSlowTime(is_enough_far);
				break;
			}
		}
	}

	public void OnStartTimeScale(float fromTimeScale, float toTimeScale, float duration)
	{
        isChangeTimeScale = true;

        StartCoroutine(coTimeScaleChange(fromTimeScale, toTimeScale, duration));
	}

	IEnumerator coTimeScaleChange(float fromTimeScale, float toTimeScale, float duration)
	{
		float startTime = Time.unscaledTime;
		m_backupTimeScale = Time.timeScale;
		float lerpRate = 0.0f;
		while (true)
		{
			yield return null;

			float lerp = Time.unscaledTime - startTime;
			lerpRate += (1.0f) * Time.unscaledDeltaTime;
			// Blends from the start scale to the target scale over duration real seconds.
			if (duration <= lerp)
			{
				Time.timeScale = toTimeScale;
				yield break;
			}
			Time.timeScale = Mathf.Lerp(fromTimeScale, toTimeScale, lerp / duration);
		}
	}

    /// <summary>
    /// Acts only after an OnStartTimeScale call, and restores the last backed-up scale once.
    /// </summary>
    private void OnRestoreTimeScale()
    {
        if (isChangeTimeScale == false)
            return;

        isChangeTimeScale = false;

        Time.timeScale = m_backupTimeScale;
    }
    #endregion
}
