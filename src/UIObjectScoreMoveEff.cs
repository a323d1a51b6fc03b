/*
 * Shows score popup effects and can fly a score sprite from the popup to a destination point. Each
 * Play variant starts the same way: if an effect is still running, it clears it and fires the end
 * callback. It then sets the sprite name IngameNum{n}, activates the matching effect and records
 * that effect's transform as the flight's start point. OnEventUpdateScore starts the Move
 * coroutine, but only when a non-zero destination was given. Move moves and shrinks the sprite
 * over 0.1 s, then fires the end callback. Init must run first for the callback to be set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIObjectScoreMoveEff : MonoBehaviour
{
	[SerializeField]
	private UISprite sprScoreEff;

	[SerializeField]
	private Transform transScoreEff;

	[SerializeField]
	private UIObjectOnOffEff[] scoreEff;

	[SerializeField]
	private UIObjectOnOffEff timeOutEff;

	[SerializeField]
	private UIObjectScoreEff comboEff;

	/// <summary>
	/// Non-null while an effect is in progress. Its position is where the flight starts.
	/// </summary>
	private Transform m_transTargetScore;

	private Action m_eventEnd;

	/// <summary>
	/// Zero (default) means there is no flight; OnEventUpdateScore then skips Move.
	/// </summary>
	private Vector3 m_targetPos;

	/// <summary>
	/// Names passed to comboEff, indexed by combo level.
	/// </summary>
	private string[] SOUND_NAME = new string[]
	{
		"CountNumGreat",
		"CountNumPerfect",
		"CountNumAwesome",
		"CountNumFantastic",
		"CountNumunbelievable"
	};

	public void Clear()
	{
		for (int i = 0; i < this.scoreEff.Length; i++)
		{
			this.scoreEff[i].Clear();
		}
		this.sprScoreEff.gameObject.SetActive(false);
		this.m_transTargetScore = null;
		// The coroutine is started by its string name, which is the only form this string overload
		// can stop.
		base.StopCoroutine("Move");
	}

	public void Init(Action eventEnd)
	{
		this.m_eventEnd = eventEnd;
	}

	public void Play(int score, CommonDefines.ScoreUpdateArgument arg, Vector3 dest, string name)
	{
		// An effect still running is cut short, but its end callback still fires once, so whatever
		// waits on it is notified.
		if (this.m_transTargetScore != null)
		{
			this.Clear();
			Utility.SafeInvoke(this.m_eventEnd);
		}
		this.m_targetPos = dest;
		int num = 0;
		// TimeOut uses index 0 and timeOutEff. Otherwise the score is used directly as the index,
		// so it must fall within 0..scoreEff.Length-1. For example, score 3 uses IngameNum3 and
		// scoreEff[3].
		switch (arg)
		{
		case CommonDefines.ScoreUpdateArgument.TimeOut:
			num = 0;
			this.sprScoreEff.spriteName = string.Format("IngameNum{0}", num);
			this.timeOutEff.Activate(name);
			break;
		default:
			num = score;
			this.sprScoreEff.spriteName = string.Format("IngameNum{0}", num);
			this.scoreEff[num].Activate(name);
			break;
		}
		// Even for TimeOut, the flight starts from scoreEff[0].
		this.m_transTargetScore = this.scoreEff[num].transform;
	}

	public void Play(int score, CommonDefines.ScoreUpdateArgument arg, string name, ushort data)
	{
		if (this.m_transTargetScore != null)
		{
			this.Clear();
			Utility.SafeInvoke(this.m_eventEnd);
		}
		// A zero destination means this overload never flies the sprite.
		this.m_targetPos = default(Vector3);
		int num = 0;
		switch (arg)
		{
		case CommonDefines.ScoreUpdateArgument.TimeOut:
			this.timeOutEff.Activate(0);
			num = 0;
			this.sprScoreEff.spriteName = string.Format("IngameNum{0}", num);
			break;
		default:
			num = score;
			this.sprScoreEff.spriteName = string.Format("IngameNum{0}", num);
			break;
		}
		// The x10 flag is true only for the X10 argument. The entry uses it to show the x10 object
		// instead of a number.
		this.scoreEff[num].Activate(name, score, data, arg == CommonDefines.ScoreUpdateArgument.X10);
		this.m_transTargetScore = this.scoreEff[num].transform;
	}

	public void Play(int score, CommonDefines.ScoreUpdateArgument arg, Vector3 dest)
	{
		if (this.m_transTargetScore != null)
		{
			this.Clear();
			Utility.SafeInvoke(this.m_eventEnd);
		}
		this.m_targetPos = dest;
		int num = 0;
		switch (arg)
		{
		case CommonDefines.ScoreUpdateArgument.TimeOut:
			this.timeOutEff.Activate(0);
			num = 0;
			this.sprScoreEff.spriteName = string.Format("IngameNum{0}", num);
			break;
		default:
			num = score;
			this.sprScoreEff.spriteName = string.Format("IngameNum{0}", num);
			break;
		}
		// The entry is activated with score 0 whatever the actual score is.
		this.scoreEff[num].Activate(0);
		this.m_transTargetScore = this.scoreEff[num].transform;
	}

	public void PlayCombo(int score, int combo, CommonDefines.ScoreUpdateArgument arg, Vector3 dest)
	{
		if (this.m_transTargetScore != null)
		{
			this.Clear();
			Utility.SafeInvoke(this.m_eventEnd);
		}
		this.m_targetPos = dest;
		switch (arg)
		{
		case CommonDefines.ScoreUpdateArgument.TimeOut:
			this.sprScoreEff.spriteName = string.Format("IngameNum{0}", 0);
			break;
		case CommonDefines.ScoreUpdateArgument.X10:
			this.sprScoreEff.spriteName = string.Format("IngameNum{0}", 10);
			break;
		default:
			this.sprScoreEff.spriteName = string.Format("IngameNum{0}", score);
			break;
		}
		// Combo 5 or more uses SOUND_NAME[4], 4 uses [3], 3 uses [2] and 2 uses [1]. Below 2,
		// comboEff activates only for score 10 with X10, but it still becomes the flight's start
		// point.
		if (combo >= 5)
		{
			this.comboEff.Activate(this.SOUND_NAME[4], score);
		}
		else if (combo == 4)
		{
			this.comboEff.Activate(this.SOUND_NAME[3], score);
		}
		else if (combo == 3)
		{
			this.comboEff.Activate(this.SOUND_NAME[2], score);
		}
		else if (combo == 2)
		{
			this.comboEff.Activate(this.SOUND_NAME[1], score);
		}
		else if (score == 10 && arg == CommonDefines.ScoreUpdateArgument.X10)
		{
			this.comboEff.Activate(this.SOUND_NAME[0]);
		}
		this.m_transTargetScore = this.comboEff.transform;
	}

	public void PlayCombo(int score, int combo, CommonDefines.ScoreUpdateArgument arg, Vector3 dest, ushort data)
	{
		if (this.m_transTargetScore != null)
		{
			this.Clear();
			Utility.SafeInvoke(this.m_eventEnd);
		}
		this.m_targetPos = dest;
		switch (arg)
		{
		case CommonDefines.ScoreUpdateArgument.TimeOut:
			this.sprScoreEff.spriteName = string.Format("IngameNum{0}", 0);
			break;
		case CommonDefines.ScoreUpdateArgument.X10:
			this.sprScoreEff.spriteName = string.Format("IngameNum{0}", 10);
			break;
		default:
			this.sprScoreEff.spriteName = string.Format("IngameNum{0}", score);
			break;
		}
		if (combo >= 5)
		{
			this.comboEff.Activate(this.SOUND_NAME[4], score, data, arg == CommonDefines.ScoreUpdateArgument.X10);
		}
		else if (combo == 4)
		{
			this.comboEff.Activate(this.SOUND_NAME[3], score, data, arg == CommonDefines.ScoreUpdateArgument.X10);
		}
		else if (combo == 3)
		{
			this.comboEff.Activate(this.SOUND_NAME[2], score, data, arg == CommonDefines.ScoreUpdateArgument.X10);
		}
		else if (combo == 2)
		{
			this.comboEff.Activate(this.SOUND_NAME[1], score, data, arg == CommonDefines.ScoreUpdateArgument.X10);
		}
		else if (score == 10 && arg == CommonDefines.ScoreUpdateArgument.X10)
		{
			this.comboEff.Activate(this.SOUND_NAME[0], score, data, arg == CommonDefines.ScoreUpdateArgument.X10);
		}
		this.m_transTargetScore = this.comboEff.transform;
	}

	public void PlayNoEffect(int score, CommonDefines.ScoreUpdateArgument arg, Vector3 dest)
	{
		if (this.m_transTargetScore != null)
		{
			this.Clear();
			Utility.SafeInvoke(this.m_eventEnd);
		}
		this.m_targetPos = dest;
		int num = 0;
		switch (arg)
		{
		case CommonDefines.ScoreUpdateArgument.TimeOut:
			this.timeOutEff.Activate(0);
			num = 0;
			this.sprScoreEff.spriteName = string.Format("IngameNum{0}", num);
			break;
		case CommonDefines.ScoreUpdateArgument.X10:
			// X10 uses the last scoreEff entry instead of indexing by score.
			num = this.scoreEff.Length - 1;
			this.sprScoreEff.spriteName = "IngameNum10";
			break;
		default:
			num = score;
			this.sprScoreEff.spriteName = string.Format("IngameNum{0}", num);
			break;
		}
		this.m_transTargetScore = this.scoreEff[num].transform;
		// Unlike the other variants, this one starts the flight immediately.
		this.OnEventUpdateScore();
	}

	private void OnEventUpdateScore()
	{
		// Unity's Vector3 comparison is approximate, so a destination extremely close to the
		// origin also counts as no flight.
		if (this.m_targetPos != default(Vector3))
		{
			// Stopping first ensures only one Move runs at a time.
			base.StopCoroutine("Move");
			base.StartCoroutine("Move");
		}
	}

	private IEnumerator Move()
	{
		// With no start point, the sprite is hidden and the callback fires at once.
		if (this.m_transTargetScore == null)
		{
			this.sprScoreEff.gameObject.SetActive(false);
			Utility.SafeInvoke(this.m_eventEnd);
			yield break;
		}
		Vector3 _start_pos = this.m_transTargetScore.position;
		this.sprScoreEff.gameObject.SetActive(true);
		// Uses wall-clock time, so the flight's speed does not depend on Time.timeScale.
		DateTime _start_time = DateTime.Now;
		float _rate = 0f;
		float _rate_value = 0f;
		for (;;)
		{
			// Rate is elapsed seconds × 10, so it reaches 1 after 0.1 s. At 0.05 s the rate is
			// 0.5: the sprite is halfway there and at scale 0.6.
			_rate = (float)(DateTime.Now - _start_time).TotalSeconds * 10f;
			_rate_value = Mathf.Min(1f, _rate);
			Vector3 _pos = _start_pos;
			_pos.x = Mathf.Lerp(_start_pos.x, this.m_targetPos.x, _rate_value);
			_pos.y = Mathf.Lerp(_start_pos.y, this.m_targetPos.y, _rate_value);
			_pos.z = Mathf.Lerp(_start_pos.z, this.m_targetPos.z, _rate_value);
			this.transScoreEff.position = _pos;
			Vector3 _scale = this.transScoreEff.localScale;
			// Shrinks from full size to 0.2. y follows x and z is left unchanged.
			_scale.x = Mathf.Lerp(1f, 0.2f, _rate_value);
			_scale.y = _scale.x;
			this.transScoreEff.localScale = _scale;
			// The last frame sets the exact destination and final scale before the loop exits.
			if (_rate >= 1f)
			{
				break;
			}
			yield return null;
		}
		this.sprScoreEff.gameObject.SetActive(false);
		Utility.SafeInvoke(this.m_eventEnd);
		// Resetting the start point lets the next Play call treat the effect as finished.
		this.m_transTargetScore = null;
		yield break;
	}
}
