#pragma warning disable 162

using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NetworkCommon;
using TableHeader;

/// <summary>
/// 플레이어 정보
/// </summary>
/// 
public class Player : NetworkCommon.Packable
{
	/// <summary>
	/// 기록 저장 객체
	/// </summary>
	/// key - 세트 인덱스
	/// value - 세트 점수(또는 꽝, 초과)
	private List<KeyValuePair<byte, int>> m_listRecord = new List<KeyValuePair<byte, int>>();

	/// <summary>
	/// 점수
	/// </summary>
	private int m_totalScore = 0;

	/// <summary>
	/// 화살 발사 횟수(저장 유무와 상관없는 카운팅수)
	/// </summary>
	private int m_fireCount = 0;

	/// <summary>
	/// 횟수 저장을 위한 발사 정보
	/// </summary>
	public ShootData SavedShootData { get; set; }

	/// <summary>
	/// 잡은 히든 타겟 수 저장용 리스트
	/// </summary>
	private List<int> m_listKillTarget = new List<int>(); 
	
	/// <summary>
	/// 서버로 보내는 랜덤 타겟 데이타
	/// </summary>
	private List<short> m_listRandomData = new List<short>();

	/// <summary>
	/// 점수 보정값
	/// </summary>
	public int SummedScore { get; set; }

	/// <summary>
	/// 화살 속도 적용율
	/// </summary>
	public float ArrowSpeed { get { return 72f * ArrowSpeedUpRate; } }

	/// <summary>
	/// 판매 중단된 아이템들 정보 저장용(임시저장)
	/// key - 아이템테이블 아이디
	/// value - 아이템 상태
	/// </summary>
	Dictionary<int, Enum_ConsumeItemState> m_dicReservedItemState = new Dictionary<int, Enum_ConsumeItemState>();

	/// <summary>
	/// 표시용 칩개수(보유가 1000이고 value 1이면 표시는 999로 한다)
	/// </summary>
	private int m_reduceDisplayChip = 0;

	/// <summary>
	/// 표시용 화살 카운팅수(보유가 10이고 value 1이면 표시는 9로 한다)
	/// </summary>
	private int m_reduceDisplayUIArrowCount = 0;

	/// <summary>
	/// 마지막 라운드의 100화살 여부를 결정하기 위한 슛팅오프 타겟과의 거리 결과
	/// 0이 가장 근접하고 값이 클수록 멀어진다.
	/// </summary>
	private ushort m_lastShootoffDistance = ushort.MaxValue;
	
	/// <summary>
	/// 마지막 슛팅오프 타겟과의 거리
	/// </summary>
	public ushort LastShootoffDistance { get { return m_lastShootoffDistance; } }

	/// <summary>
	/// 타겟의 히트 결과를 관리하는 딕셔너리(key - 슛팅키)
	/// </summary>
	private Dictionary<ushort, ShotResultData> m_dicShotResultData = new Dictionary<ushort, ShotResultData>();
	
	/// <summary>
	/// 클라이언트에서 발사시 설정하는 만들어지는 키(서버에서 올라오는 키와 비교해서 체크후 폐기)
	/// </summary>
	private List<ushort> m_listShotKeys = new List<ushort>();

	/// <summary>
	/// 타겟의 히트 결과를 관리하는 딕셔너리의 키(key - 슛팅키)
	/// </summary>
	private ushort m_processingShotKey;

	/// <summary>
	/// 겟판정 처리중 발생되는 이전샷의 키 저장용 리스트(재사용객체)
	/// </summary>
	private List<ushort> m_listPrevShotKeys = new List<ushort>();

	/// <summary>
	/// 발사된 화살 object
	/// </summary>
	public ArrowObject FiredArrow { get; set; }

	/// <summary>
	/// 슛판정 결과 데이터 세팅
	/// </summary>
	/// <param name="shot_key">슛팅키</param>
	/// <param name="data">히트정보 리스트</param>
	/// <param name="shootoff_distance">슛팅오프 거리</param>
	/// <param name="is_extend">엑스텐드 여부</param>
	public void AddShotData(ushort shot_key, List<HitInfo> data, ushort shootoff_distance, bool is_extend)		// 슛팅오프 관련 항목 추가(마지막 화살의 타겟위치와 현재 게임의 타겟위치와의 거리)
	{
		// The first result for a key wins and duplicates from the server are ignored. The shootoff
		// distance is updated only on that first add.
		if (m_dicShotResultData.ContainsKey(shot_key))
			return;

		ShotResultData result_data = new ShotResultData(data, shootoff_distance, is_extend);
		m_dicShotResultData.Add(shot_key, result_data);
		m_lastShootoffDistance = shootoff_distance;
	}

	/// <summary>
	/// 슛팅판정 결과 가져오기
	/// </summary>
	/// <param name="shot_key"></param>
	/// <returns></returns>
	public ShotResultData GetShotData(ushort shot_key)
	{
		if (m_dicShotResultData.ContainsKey(shot_key) == false)
			return null;

		return m_dicShotResultData[shot_key];
	}

	/// <summary>
	/// 슛팅키 갱신시도
	/// </summary>
	/// <param name="shot_key"></param>
	/// <returns>슛팅키 갱신 유무</returns>
	public bool UpdateShotKey(ushort shot_key)
	{
		// A key already seen in this game is refused, and the list is cleared only by
		// ClearPlayInfos. This stops a repeated server result from being processed twice.
		if (m_listShotKeys.Contains(shot_key))
			return false;

		m_listShotKeys.Add(shot_key);
		m_processingShotKey = shot_key;

		return true;
	}
	
	/// <summary>
	/// 슛판정 진행 클리어
	/// </summary>
	public void ClearShotProcess()
	{
		// Zero means no shot is in progress, so a shot key of 0 can never be reported as pending
		// by IsGetShotResult.
		m_processingShotKey = 0;
	}

	/// <summary>
	/// 판정 데이타 수신 여부
	/// </summary>
	/// <returns></returns>
	public bool IsGetShotResult()
	{
		return m_processingShotKey != 0;
	}

	/// <summary>
	/// 현재 성공 샷 체크 처리를 위한 샷키(처리후 클리어됨)
	/// </summary>
	/// <returns></returns>
	public ushort GetActivatedShotKey()
	{
		return m_processingShotKey;
	}

	/// <summary>
	/// 슛판정 데이타 삭제
	/// </summary>
	/// <param name="shot_key">슛팅키(생략시 전체)</param>
	public void ClearShotData(ushort shot_key = ushort.MaxValue)
	{
		// ushort.MaxValue means clear all, so it cannot also be used as a real shot key here.
		if (shot_key == ushort.MaxValue)
			m_dicShotResultData.Clear();
		else
			m_dicShotResultData.Remove(shot_key);

		FiredArrow = null;
	}

	/// <summary>
	/// 현재 샷 이전에 판정이 이루어진 샷 키리스트
	/// </summary>
	/// <param name="curr_shot_key">현재 샷 키</param>
	/// <returns></returns>
	public List<ushort> GetPrevShotKey(ushort curr_shot_key)
	{
		m_listPrevShotKeys.Clear();
		if (m_dicShotResultData.Count == 0)
			return m_listPrevShotKeys;

		Dictionary<ushort, ShotResultData>.Enumerator shot_result = m_dicShotResultData.GetEnumerator();
		while (shot_result.MoveNext())
		{
			ushort shot_key = shot_result.Current.Key;
			// This yields keys strictly below the current one. The returned list is a reused field
			// and is cleared on the next call, so callers must not keep it.
			if (shot_key >= curr_shot_key)
				continue;

			m_listPrevShotKeys.Add(shot_key);
		}

		return m_listPrevShotKeys;
	}

	/// <summary>
	/// 타워 미사용 히트 정보 모두 로딩
	/// </summary>
	/// <param name="shot_key">슈팅키(서버로 부터 추출된 슈팅키)</param>
	/// <returns></returns>
	public int ExecuteShotScore(ushort shot_key)
	{
		if (m_dicShotResultData.Count == 0)
			return 0;

		int total_score = 0;
		Dictionary<ushort, ShotResultData>.Enumerator result_itr = m_dicShotResultData.GetEnumerator();
		while (result_itr.MoveNext())
		{
			// Keys at or below shot_key are included, so earlier shots whose hit points were never
			// counted get collected here as well.
			if (result_itr.Current.Key > shot_key)
				continue;

			List<HitInfo> tower_list = result_itr.Current.Value.listHitInfos;
			for (int i = 0, max = tower_list.Count; i < max; i++)
			{
				// Each HitInfo counts only once. After its point is added it is marked used, so
				// calling this again for the same key returns 0.
				if (HitInfoCustom.IsDataUsed(tower_list[i]))
					continue;

				total_score += tower_list[i].point;
				HitInfoCustom.ClearUsedData(tower_list[i]);
			}
		}

		return total_score;
	}

	/// <summary>
	/// 저장된 슛판정 객체 가져오기
	/// </summary>
	/// <param name="shot_key">슛팅키</param>
	/// <param name="process_index">처리 인덱스(히트정보는 하나의 샷에 여러개)</param>
	/// <returns></returns>
	public HitInfo GetShotInfo(ushort shot_key, int process_index)
	{
		if (m_dicShotResultData.ContainsKey(shot_key) == false)
			return null;

		ShotResultData result_data = m_dicShotResultData[shot_key];
		if (result_data.listHitInfos.Count <= process_index)
			return null;

		return result_data.listHitInfos[process_index];
	}

	#region fire count 관련 처리
	// '화살수+꽝수'의 총수를 의미하며 저장유무와 상관없이 발사할 때마다 1개씩 증가한다.
	public int GetFireCount() { return m_fireCount; }
	public void IncreaseFireCount() { ++m_fireCount; }
	public void ClearFireCount() { m_fireCount = 0;}
	#endregion

	/// <summary>
	/// 게임이 시작될 때 이전 게임에 대한 정보는 제거한다.
	/// </summary>
	public void ClearPlayInfos()
	{
		m_totalScore = 0;
		m_fireCount = 0;
		SavedShootData = null;
		SummedScore = 0;

		m_listRecord.Clear();
		m_listRandomData.Clear();
		m_listKillTarget.Clear();
		m_dicReservedItemState.Clear();
		ClearShotData();
		ClearComboCount();
		m_listPrevShotKeys.Clear();

		m_listShotKeys.Clear();
		m_processingShotKey = 0;
		// MaxValue means no shootoff distance yet, since 0 means the closest.
		m_lastShootoffDistance = ushort.MaxValue;

		// All effects are dropped, including equipment effects. CalcEquipGameItemEffects has to
		// run again before play for them to return.
		ClearItemEffects(ItemEffectClearType.All);
	}

	/// <summary>
	/// 기록 총점 얻어오기
	/// </summary>
	/// <returns></returns>
	public int GetTotalScore()
	{
		return m_totalScore;
	}

	/// <summary>
	/// 세트 종합 횟수(60/100만들어질 때 까지 발사된 총 횟수 : 꽝&에러제외)
	/// </summary>
	/// <returns></returns>
	public int GetValidTotalCount()
	{
		// Only positive scores count as valid. Blank and error records, stored as zero or
		// negative, count only in GetTotalCount.
		return m_listRecord.FindAll(r => r.Value > 0).Count;
	}

	/// <summary>
	/// 판정된 총 횟수 : 에러가 많이 발생했다거나 스킵된 화살이 있는 경우에 GetValidTotalCount와 결과 차이를 낼 수 있다.  
	/// </summary>
	/// <returns></returns>
	public int GetTotalCount()
	{
		return m_listRecord.Count;
	}

	/// <summary>
	/// 기록 저장
	/// </summary>
	/// <param name="set_index">세트 인덱스</param>
	/// <param name="score">점수</param>
	public void AddRecord(byte set_index, int score)
	{
		m_listRecord.Add(new KeyValuePair<byte, int>(set_index, score));
	}

	/// <summary>
	/// 히든 타겟 킬마크 저장
	/// </summary>
	/// <param name="target_id">타겟 ID</param>
	public void AddKillMark(int target_id)
	{
		m_listKillTarget.Add(target_id);
	}

	/// <summary>
	/// 랜덤 타겟 저장
	/// </summary>
	/// <param name="list"></param>
	public void AddRandomData(List<short> list)
	{
		m_listRandomData.Clear();
		m_listRandomData.AddRange(list);
	}

	public List<short> GetRandomData()
	{
		return m_listRandomData;
	}

	/// <summary>
	/// 세트 점수 얻어오기
	/// </summary>
	/// <param name="set_index">세트 인덱스</param>
	/// <returns></returns>
	public int GetScore(byte set_index)
	{
		int score = 0;

		for (int i = 0, max = m_listRecord.Count; i < max; i++)
		{
			if (m_listRecord[i].Key != set_index)
				continue;
			score += m_listRecord[i].Value;
		}

		return score;
	}

	/// <summary>
	/// 현재 플레이중인 세트 번호 구하기
	/// </summary>
	/// <returns></returns>
	public byte GetLastSetIndex()
	{
		byte set_no = 0;
		for (int i = 0, max = m_listRecord.Count; i < max; i++)
		{
			// Set index 0 is returned both for an empty record and for records that only use set
			// 0.
			if (m_listRecord[i].Key <= set_no)
				continue;
			set_no = m_listRecord[i].Key;
		}

		return set_no;
	}

	/// <summary>
	/// 점수 가져오기
	/// </summary>
	/// <param name="index"></param>
	/// <returns></returns>
	public int GetScoreAt(int index)
	{
		if (m_listRecord.Count <= index)
			return 0;

		return m_listRecord[index].Value;
	}

	/// <summary>
	/// 체크 점수가 이미 얻은 기록인지 확인
	/// </summary>
	public bool IsGained(int score)
	{
		// This matches any record with the same score value, whatever its set.
		int index = m_listRecord.FindIndex(r => r.Value == score);
		return index >= 0;
	}

	/// <summary>
	/// 히트증 기록 총합 먼저 미리 얻은 후 서버 판정
	/// </summary>
	/// <param name="point"></param>
	public void AddToTotalRecord(int point)
	{
		m_totalScore += point;
	}

	/// <summary>
	/// 아이템 장착 유효성 체크
	/// </summary>
	public void ValidateItems()
	{
		// This runs only with fewer than four equipped items. Each missing slot gets the local
		// user's first owned item of that type. If the user owns none, FirstOrDefault gives null,
		// and null is added whenever the list has no null yet.
		if (_equipGameItemList.Count < 4)
		{
			bool isCheckBow = false;
			bool isCheckArrow = false;
			bool isCheckCrosshair = false;
			bool isCheckArm = false;

			for (int i = 0, max = _equipGameItemList.Count; i < max; i++)
			{
				if (_equipGameItemList[i].TableInfo.EquipType == Enum_EquipType.Bow)
					isCheckBow = true;
				else if (_equipGameItemList[i].TableInfo.EquipType == Enum_EquipType.Arrow)
					isCheckArrow = true;
				else if (_equipGameItemList[i].TableInfo.EquipType == Enum_EquipType.Crosshair)
					isCheckCrosshair = true;
				else if (_equipGameItemList[i].TableInfo.EquipType == Enum_EquipType.Arm)
					isCheckArm = true;
			}

			if (isCheckBow == false)
			{
				GameItem item = Singleton<UserManager>.Instance.LocalUser.Items.FirstOrDefault(r => r.TableInfo.EquipType == Enum_EquipType.Bow);
				if (_equipGameItemList.Contains(item) == false)
					_equipGameItemList.Add(item);
			}

			if (isCheckArrow == false)
			{
				GameItem item = Singleton<UserManager>.Instance.LocalUser.Items.FirstOrDefault(r => r.TableInfo.EquipType == Enum_EquipType.Arrow);
				if (_equipGameItemList.Contains(item) == false)
					_equipGameItemList.Add(item);
			}

			if (isCheckCrosshair == false)
			{
				GameItem item = Singleton<UserManager>.Instance.LocalUser.Items.FirstOrDefault(r => r.TableInfo.EquipType == Enum_EquipType.Crosshair);
				if (_equipGameItemList.Contains(item) == false)
					_equipGameItemList.Add(item);
			}

			if (isCheckArm == false)
			{
				GameItem item = Singleton<UserManager>.Instance.LocalUser.Items.FirstOrDefault(r => r.TableInfo.EquipType == Enum_EquipType.Arm);
				if (_equipGameItemList.Contains(item) == false)
					_equipGameItemList.Add(item);
			}
		}
	}

	/// <summary>
	/// 장착 아이템 변경
	/// </summary>
	/// <param name="data"></param>
	public void ChangeEquipItem(TableHeader_ItemBase data)
	{
		for (int i = 0, max = _equipGameItemList.Count; i < max; i++)
		{
			if (_equipGameItemList[i].TableInfo.EquipType == data.EquipType)
			{
				// The list is changed during a forward loop, and max is fixed. With one match per
				// type, the replacement is appended at the end and the loop goes on to the shifted
				// next element.
				_equipGameItemList.Remove(_equipGameItemList[i]);

				GameItem item = Singleton<UserManager>.Instance.LocalUser.Items.Find(r => r.TableID == data.ID);
				_equipGameItemList.Add(item);

				m_isChagneItem = true;
			}
		}
	}

	/// <summary>
	/// 플레이 유저의 장착 아이템 변경 유무 체크
	/// </summary>
	/// <returns></returns>
	public bool IsChangeItem()
	{
		return m_isChagneItem;
	}

	public List<int> GetEquipGameItemIds()
	{
		List<int> list = new List<int>();
		for (int i = 0, max = _equipGameItemList.Count; i < max; i++)
		{
			list.Add(_equipGameItemList[i].TableID);
		}

		return list;
	}

	/// <summary>
	/// 장착 아이템 전체 효과값 계산(Zoom은 최대값, 나머지는 합산)
	/// </summary>
	/// <param name="type"></param>
	/// <returns></returns>
	private float GetItemEffectValue(Enum_EffectType type)
	{
		float total_effect_value = 0;

		// An effect type past the end of the 9-slot array, or a slot never filled by
		// GetItemsFromEffects, yields 0 instead of throwing.
		if (m_listAppliedItemEffects.Length <= (int)type)
			return total_effect_value;

		List<KeyValuePair<int, TableHeader_ItemEffect>> list = m_listAppliedItemEffects[(int)type];
		if (list == null)
			return total_effect_value;

		int max_value = 0;
		// Zoom takes the largest value among applied effects, and every other type takes the sum.
		// For example, two Power effects of 10 and 5 give 15, while two Zoom effects of 40 and 60
		// give 60. Values are integers, so the float return is a whole number.
		if (type == Enum_EffectType.Zoom)
		{
			for (int i = 0, max = list.Count; i < max; i++)
			{
				max_value = Mathf.Max(max_value, list[i].Value.Value);
			}
		}
		else
		{
			for (int i = 0, max = list.Count; i < max; i++)
			{
				max_value += list[i].Value.Value;
			}
		}

		return max_value;
	}

	/// <summary>
	/// 장착 아이템중 해당 효과의 아이템 존재 여부 확인
	/// </summary>
	/// <param name="type"></param>
	/// <returns></returns>
	private bool ExistItemEffect(Enum_EffectType type)
	{
		// Unlike GetItemEffectValue, there is no length check here, so a type index of 9 or more
		// throws.
		List<KeyValuePair<int, TableHeader_ItemEffect>> list = m_listAppliedItemEffects[(int)type];
		if (list == null)
			return false;

		return list.Count > 0;
	}
	#region EAN_1231 응시자의 총 파워업 %
	// 총 파워업율
	public float ArrowSpeedUpRate
	{
		// A percent value turns into a multiplier, so a total Power of 20 gives 1.2. ArrowSpeed
		// then gives 72 * 1.2 = 86.4.
		get { float value = GetItemEffectValue(Enum_EffectType.Power); return (1f + value * 0.01f); }
	}
	#endregion
	#region EAN_1271 최종 획득 점수 보너스 %
	// 최종 획득 점수 보너스 %
	public float BonusPrizeRate
	{
		get { return GetItemEffectValue(Enum_EffectType.WinnerBonus); }
	}
	#endregion
	#region EAN_1236 응원게이지 집중력 증가 보너스
	// 응원게이지 집중력 증가 보너스 %
	public float BonusCheerUpRate
	{
		get
		{ 
			return GetItemEffectValue(Enum_EffectType.CheerUpBonus);
		}
	}
	#endregion
	#region EAN_1234 바람의 세기를 경감하는 사용자의 능력
	// 바람의 세기를 경감하는 사용자의 능력
	public float WindPowerRate
	{
	    get
		{ 
			// WindBreak takes priority over ReduceWind and sets the wind factor to 0. Otherwise a
			// ReduceWind of 30 gives 1 - 0.3 = 0.7.
			bool isWindBreak = ExistItemEffect(Enum_EffectType.WindBreak);
	        if (isWindBreak)
	            return 0;

			float value = GetItemEffectValue(Enum_EffectType.ReduceWind);
			return (1.0f - value * 0.01f);
		}
	}
	public bool WindBreak { get { return ExistItemEffect(Enum_EffectType.WindBreak); } }
	#endregion
	#region EAN_1242 타겟 거리를 좁히는 사용자의 능력
	// 타겟 거리를 좁히는 사용자의 능력
	public float TargetCloseDistanceRate
	{
		get
		{
			bool isTargetClose = ExistItemEffect(Enum_EffectType.BringTargetClose);
			if (!isTargetClose)
				return 0;
			
			float value = GetItemEffectValue(Enum_EffectType.BringTargetClose);
			return (value * 0.01f);
		}
	}
	#endregion
	#region EAN_1244 화면 확대
	// 화면 확대 Rate //Field of View(Degree) : 시야각(세로기준) 
	public float ZoomValue
	{
		get
		{
			// With no Zoom effect the default is 38 (field of view in degrees). With one, the
			// effect percent is scaled by 0.01, so a value of 3000 would be needed to give 30.
			bool extract = ExistItemEffect(Enum_EffectType.Zoom);
			if (!extract)
				return 38.0f;

			float value = GetItemEffectValue(Enum_EffectType.Zoom);
			return (value * 0.01f);
		}
	}
	#endregion
	#region EAN_1246 에이밍 속도
	// 에이밍 속도 Rate // 1.2f : 기본에이밍속도
	public float AimingSpeed
	{
		get
		{
			// The default is 1.2. An effect value of 150 returns 1.5, which replaces the default
			// rather than scaling it.
			bool find = ExistItemEffect(Enum_EffectType.AimingSpeed);
			if (!find)
				return 1.2f;

			float value = GetItemEffectValue(Enum_EffectType.AimingSpeed);
			return (value * 0.01f);
		}
	}
	#endregion
	/// <summary>
	/// 슛판정 결과 데이터(히트정보, 슛팅오프 거리, 엑스텐드 여부)
	/// </summary>
	public class ShotResultData
	{
		public List<HitInfo> listHitInfos;
		public ushort shootoffDistance;
		public bool is_extend;

		public ShotResultData(List<HitInfo> list, ushort distance, bool is_extended)
		{
			// The hit list is copied, so later changes to the caller's list do not affect stored
			// results. HitInfo objects are still shared.
			listHitInfos = new List<HitInfo>(list);
			shootoffDistance = distance;
			is_extend = is_extended;
		}
	}

	#region 아이템 관련 항목

	/// <summary>
	/// 장착된 게임 아이템
	/// </summary>
	private List<GameItem> _equipGameItemList = new List<GameItem>();

	/// <summary>
	/// 장착 아이템 열거
	/// </summary>
	/// <returns></returns>
	public IEnumerable<GameItem> GetEquipGameItemEnumerable()
	{
		return _equipGameItemList;
	}

	/// <summary>
	/// 장착 타입별 장착 아이템 가져오기(잘못된 장착 정보면 기본 아이템으로 재설정)
	/// </summary>
	/// <param name="type"></param>
	/// <returns></returns>
	public GameItem GetEquipGameItem(Enum_EquipType type)
	{
		if (_equipGameItemList.Count <= 0)
			return null;

		// A null first entry is taken as broken equipment. The list is rebuilt from
		// account-creation rewards, and this call returns null while later calls see the defaults.
		if (_equipGameItemList[0] == null)
		{
			_equipGameItemList.Clear();
			SetDefaultGameItem();
			return null;
		}

		return _equipGameItemList.Find(p => p.TableInfo.EquipType == type);
	}

	/// <summary>
	/// 장착 아이디 리스트로 보유 아이템에서 장착 리스트 구성
	/// </summary>
	/// <param name="ownedItems"></param>
	public void MakeEquipGameList(IEnumerable<GameItem> ownedItems)
	{
		_equipGameItemList.Clear();

		foreach (int id in _equipIdList)
		{
			GameItem item = ownedItems.FirstOrDefault(p => p.TableID == id);
			// An equipped id the player does not own is treated as a hard error, and the list is
			// left partly built.
			if (item == null)
				throw new NullReferenceException();

			_equipGameItemList.Add(item);
		}
	}

	/// <summary>
	/// 장착 아이디 리스트로 보유 아이템에서 장착 리스트 구성
	/// </summary>
	/// <param name="ownedItems"></param>
	public void MakeEquipGameList(IEnumerable<KeyValuePair<int, GameItem>> ownedItems)
	{
		_equipGameItemList.Clear();

		foreach (int id in _equipIdList)
		{
			GameItem item = ownedItems.FirstOrDefault(p => p.Value.TableID == id).Value;
			// A missing match gives a default pair whose Value is null. An item ID of 0 is also
			// rejected as not really owned.
			if (item == null || item.ID == 0)
				throw new NullReferenceException();

			_equipGameItemList.Add(item);
		}
	}

	/// <summary>
	/// 장착 아이템의 리소스 이름 목록
	/// </summary>
	/// <returns></returns>
	public List<KeyValuePair<ResourceManager.ObjType, string>> GetEquipResources()
	{
		List<KeyValuePair<ResourceManager.ObjType, string>> list = new List<KeyValuePair<ResourceManager.ObjType, string>>();

		// Each lookup assumes the slot is filled, because a null from GetEquipGameItem throws
		// here.
		int table_id = GetEquipGameItem(Enum_EquipType.Bow).TableID;
		TableHeader_BowResource bow = Singleton<TableManager>.Instance.GetItemShapeData<TableHeader_BowResource>(table_id);
		if (bow != null)
			list.Add(new KeyValuePair<ResourceManager.ObjType, string>(ResourceManager.ObjType.Bow, bow.ResourceName));

		table_id = GetEquipGameItem(Enum_EquipType.Arrow).TableID;
		TableHeader_ArrowResource arrow = Singleton<TableManager>.Instance.GetItemShapeData<TableHeader_ArrowResource>(table_id);
		if (arrow != null)
			list.Add(new KeyValuePair<ResourceManager.ObjType, string>(ResourceManager.ObjType.Arrow, arrow.ResourceName));

		table_id = GetEquipGameItem(Enum_EquipType.Crosshair).TableID;
		TableHeader_CrosshairResource crosshair = Singleton<TableManager>.Instance.GetItemShapeData<TableHeader_CrosshairResource>(table_id);
		if (crosshair != null)
			list.Add(new KeyValuePair<ResourceManager.ObjType, string>(ResourceManager.ObjType.Crosshair, crosshair.ResourceName));

		table_id = GetEquipGameItem(Enum_EquipType.Arm).TableID;
		TableHeader_ArmResource arm = Singleton<TableManager>.Instance.GetItemShapeData<TableHeader_ArmResource>(table_id);
		if (arm != null)
			list.Add(new KeyValuePair<ResourceManager.ObjType, string>(ResourceManager.ObjType.Arm, arm.ResourceName));

		return list;
	}

	/// <summary>
	/// 장착 아이템 내구도 소진(화살은 3개 이하) 여부
	/// </summary>
	/// <param name="type"></param>
	/// <returns></returns>
	public bool GetDurableEquipItem(Enum_EquipType type)
	{
		GameItem item = GetEquipGameItem(type);
		if (item == null)
			return false;

		if (type == Enum_EquipType.Arrow)
		{
			// Arrows count as worn out at 3 or fewer, other items only at 0. Items with
			// DefaultDurability 0 never wear out.
			if (item.TableInfo.DefaultDurability > 0 && item.DurablePoint <= 3)
				return true;
		}
		else if (item.TableInfo.DefaultDurability > 0 && item.DurablePoint <= 0)
			return true;

		return false;
	}

	/// <summary>
	/// 상점 노출 순서 기준으로 해당 등급의 기본 아이템 아이디 구하기
	/// </summary>
	/// <param name="type"></param>
	/// <param name="detail"></param>
	/// <returns></returns>
	public int GetDefaultGameItem(Enum_EquipType type, Enum_EquipClass detail)
	{
		IEnumerable<KeyValuePair<int, TableHeader_Store>> enumerable = Singleton<TableDataManager>.Instance.GetEnumerable<int, TableHeader_Store>();
		List<TableHeader_Store> store_list = new List<TableHeader_Store>();

		IEnumerator<KeyValuePair<int, TableHeader_Store>> itr = enumerable.GetEnumerator();
		while (itr.MoveNext())
		{
			if (itr.Current.Value.DisplayOption == 0)
				continue;

			TableHeader_Store store = itr.Current.Value;
			TableHeader_ItemBase item_base = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader_ItemBase>(store.ItemTableID);
			if (item_base.EquipClass == detail)
				store_list.Add(store);

			// The sort sits inside the loop and runs after every store row. Hidden rows
			// (DisplayOption 0) are skipped before it.
			store_list.Sort((left, right) => left.DisplayOption.CompareTo(right.DisplayOption));
		}

		List<TableHeader_ItemBase> item_list = new List<TableHeader_ItemBase>();
		for (int i = 0, max = store_list.Count; i < max; i++)
		{
			item_list.Add(Singleton<TableManager>.Instance.GetItemDetailData<TableHeader_ItemBase>(store_list[i].ItemTableID));
		}

		TableHeader_ItemBase default_item = item_list.FirstOrDefault(r => r.EquipType == type);
		// If no shown store item matches the type, default_item is null and this throws.
		return default_item.ID;
	}

	/// <summary>
	/// 계정 생성 보상 아이템으로 기본 장착 설정
	/// </summary>
	public void SetDefaultGameItem()
	{
		IEnumerable<KeyValuePair<int, TableHeader_AccountCreateReward>> enumerable = Singleton<TableDataManager>.Instance.GetEnumerable<int, TableHeader_AccountCreateReward>();
		if (enumerable == null)
			return;

		IEnumerator<KeyValuePair<int, TableHeader_AccountCreateReward>> itr = enumerable.GetEnumerator();
		while (itr.MoveNext())
		{
			TableHeader_AccountCreateReward reward = itr.Current.Value;

			// For each reward row, four dummy items are appended, so several rows would add more
			// than one item per slot.
			GameItem bow = new GameItem();
			bow.MakeCompetitorDummy(reward.BowItemID);
			_equipGameItemList.Add(bow);

			GameItem arrow = new GameItem();
			arrow.MakeCompetitorDummy(reward.ArrowItemID);
			_equipGameItemList.Add(arrow);

			GameItem crosshair = new GameItem();
			crosshair.MakeCompetitorDummy(reward.CrosshairItemID);
			_equipGameItemList.Add(crosshair);

			GameItem arm = new GameItem();
			arm.MakeCompetitorDummy(reward.ArmItemID);
			_equipGameItemList.Add(arm);
		}
	}

	#region Item Effect Related
	/// <summary>
	/// 현재 적용된 아이템 효과 객체
	/// </summary>
	private List<KeyValuePair<int, TableHeader_ItemEffect>>[] m_listAppliedItemEffects = new List<KeyValuePair<int, TableHeader_ItemEffect>>[9];
	public enum ItemEffectClearType
	{
		All,
		DurationTurn,
		EquipItems
	}
	private bool m_isChagneItem = false;

	/// <summary>
	/// 아이템 효과를 계산해서 객체들 업데이트
	/// </summary>
	public void CalcEquipGameItemEffects() 
	{
		ClearItemEffects(ItemEffectClearType.EquipItems);

		foreach (GameItem item in GetEquipGameItemEnumerable())
		{
			// Effects apply only to items with durability left or with no durability
			// (DefaultDurability 0). Equipment effects are cleared first, so calling this again
			// does not stack them.
			if (item.DurablePoint > 0 || item.TableInfo.DefaultDurability == 0)
				SetItemEffect(item, true);
		}
	}

	/// <summary>
	/// 현재 적용된 아이템 효과 객체들 모두 비우기, Refresh의 경우 어떤 게임에서 진행 중이라도 Turn에 의한 효과는 모두 제거한다.
	/// </summary>
	public void ClearItemEffects(ItemEffectClearType type = ItemEffectClearType.All)
	{
		switch (type)
		{
			case ItemEffectClearType.All:
				for (int i = 0, max = m_listAppliedItemEffects.Length; i < max; i++)
				{
					if (m_listAppliedItemEffects[i] == null)
						continue;

					m_listAppliedItemEffects[i].Clear();
				}
				break;

			case ItemEffectClearType.DurationTurn:
				for (int i = 0, max = m_listAppliedItemEffects.Length; i < max; i++)
				{
					if (m_listAppliedItemEffects[i] == null)
						continue;

					// Removing an entry invalidates the list enumerator, so the loop restarts from
					// the beginning after each removal. Every pass rescans entries already kept,
					// making the cost quadratic in list length.
					List<KeyValuePair<int, TableHeader_ItemEffect>>.Enumerator itr = m_listAppliedItemEffects[i].GetEnumerator();
					while (itr.MoveNext())
					{
						if (itr.Current.Value.EffectDuration != Enum_EffectDuration.Turn)
							continue;
						m_listAppliedItemEffects[i].Remove(itr.Current);

						itr = m_listAppliedItemEffects[i].GetEnumerator();
					}
				}
				break;
			case ItemEffectClearType.EquipItems:
				for (int i = 0, max = m_listAppliedItemEffects.Length; i < max; i++)
				{
					if (m_listAppliedItemEffects[i] == null)
						continue;

					// Same restart-after-remove pattern as the Turn case. Entries whose table id
					// has no ItemBase row are kept, and only Equipment effects are removed, so
					// effects from consumables stay.
					List<KeyValuePair<int, TableHeader_ItemEffect>>.Enumerator itr = m_listAppliedItemEffects[i].GetEnumerator();
					while (itr.MoveNext())
					{
						TableHeader_ItemBase base_item = TableManager.GetData<TableHeader_ItemBase>(TableManager.TableType.ItemBase, itr.Current.Key);
						if (base_item == null)
							continue;

						if (base_item.ItemType != Enum_ItemType.Equipment)
							continue;

						m_listAppliedItemEffects[i].Remove(itr.Current);

						itr = m_listAppliedItemEffects[i].GetEnumerator();
					}
				}
				break;
		}
	}

	/// <summary>
	/// 특정 아이템에 해당하는 효과 추가 또는 제거
	/// </summary>
	/// <param name="item"></param>
	/// <param name="is_add"></param>
	private void SetItemEffect(GameItem item, bool is_add)
	{
		foreach (TableHeader_ItemEffect effect_data in item.Effects)
		{
			List<KeyValuePair<int, TableHeader_ItemEffect>> list = GetItemsFromEffects(effect_data.EffectType);
			if (list == null)
				continue;

			if (is_add)
				list.Add(new KeyValuePair<int, TableHeader_ItemEffect>(item.TableID, effect_data));
			else
			{
				// Only the first effect carrying this item's table id is removed per effect entry
				// of the item. If an item has two effects of the same type, two calls remove both,
				// one each.
				List<KeyValuePair<int, TableHeader_ItemEffect>>.Enumerator itr = list.GetEnumerator();
				while (itr.MoveNext())
				{
					if (itr.Current.Key != item.TableID)
						continue;
					list.Remove(itr.Current);
					break;
				}
			}
		}
	}

	private List<KeyValuePair<int, TableHeader_ItemEffect>> GetItemsFromEffects(Enum_EffectType type)
	{
		if (m_listAppliedItemEffects.Length <= (int)type)
			return null;

		if (m_listAppliedItemEffects[(int)type] == null)
			m_listAppliedItemEffects[(int)type] = new List<KeyValuePair<int, TableHeader_ItemEffect>>();

		return m_listAppliedItemEffects[(int)type];
	}
	#endregion

	#region ETC
	public void SetDisplayChip(int value) { m_reduceDisplayChip = value; }
	public void ClearDisplayChip() { m_reduceDisplayChip = 0; }
	/// <summary>
	/// The shown chip count lags the real one by a pending deduction, for example 1000 owned minus
	/// 1 reserved shows 999.
	/// </summary>
	public int GetDisplayChipValue() { return _chip - m_reduceDisplayChip; }

	public string GetDisplayChip()
	{
		// At or below MaximumChip the exact count is shown, and above it the capped value with
		// '+'. With a max of 9999 and 12000 chips, "9,999+" is shown.
		TableHeader_CommonConfig config = TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "MaximumChip");		// MaximumChip 이상일 경우 숫자 뒤에 '+'를 붙혀준다(ex. 9,999+), MaximumChip의 Value1의 값을 가져온다.
		long max = long.Parse(config.Value1);
		int chip = GetDisplayChipValue();
		if (chip > max)
			return string.Format("{0:#,0}+", max);

		return string.Format("{0:#,0}", chip);
	}

	/// <summary>
	/// DisplayCash를 리턴
	/// </summary>
	/// <returns></returns>
	public string GetDisplayCash()
	{
		TableHeader_CommonConfig config = TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "MaximumCash");		// stamina와 chip처럼 맥스조건 적용
		int max = int.Parse(config.Value1);

		if(Cash > max)
			return string.Format("{0:#,0}+", max);
		
		return string.Format("{0:#,0}", Cash);
	}

	public string GetDisplayStamina()
	{
		TableHeader_CommonConfig config = TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "MaximumStamina");
		int max = int.Parse(config.Value1);

		if(Stamina > max)
			return string.Format("{0:#,0}+", max);

		return string.Format("{0:#,0}", Stamina);
	}

	public void SetDisplayUIArrowCount(int value) { m_reduceDisplayUIArrowCount = value; }
	public void ClearDisplayUIArrowCount() { m_reduceDisplayUIArrowCount = 0; }
	public int GetDisplayUIArrowCount()
	{
		GameItem item = GetEquipGameItem(Enum_EquipType.Arrow);
		// When arrows are at 0 the reduction is not applied, so the display never goes below zero
		// from this path.
		return item.DurablePoint == 0 ? item.DurablePoint : item.DurablePoint - m_reduceDisplayUIArrowCount;
	}

	/// <summary>
	/// 사용중인 아이템 내구도 차감
	/// </summary>
	public void ReduceDurability()
	{
		foreach (GameItem item in GetEquipGameItemEnumerable()) 
		{
			// When an item's durability runs out, its effects are dropped right away, without
			// waiting for CalcEquipGameItemEffects.
			bool is_cleared = item.ReduceDurablility();
			if (is_cleared)
				SetItemEffect(item, false);
		}
	}

	public int GetConsumeItemDurablePoint(Enum_EffectType type)
	{
		IEnumerable<KeyValuePair<int, TableHeader_ItemBase>> enumerable = Singleton<TableDataManager>.Instance.GetEnumerable<int, TableHeader_ItemBase>();
		if (enumerable != null)
		{
			IEnumerator<KeyValuePair<int, TableHeader_ItemBase>> _itembase = enumerable.GetEnumerator();

			while (_itembase.MoveNext())
			{
				if (_itembase.Current.Value.ItemType == Enum_ItemType.ConsumableItem)
				{
					TableHeader_ItemEffect effect = TableManager.GetData<TableHeader_ItemEffect>(TableManager.TableType.ItemEffect, _itembase.Current.Value.EffectID);
					// This returns the durability of the first consumable with this effect type
					// that the user owns, or 0 when there is none.
					if (effect.EffectType == type)
					{
						GameItem temp_item = Singleton<UserManager>.Instance.LocalUser.Items.Find(r => r.TableID == _itembase.Current.Value.ID);
						if (temp_item != null)
							return temp_item.DurablePoint;
					}
				}
			}
		}

		return 0;
	}

	public string GetEquipmentItems()
	{
		string str_equipment_items_info = string.Empty;

		List<GameItem> items = Singleton<UserManager>.Instance.LocalUser.Items;
		for (int i = 0, max = items.Count; i < max; i++)
		{
			if (items[i].TableInfo.ItemType != Enum_ItemType.Equipment)
				continue;

			if (string.IsNullOrEmpty(str_equipment_items_info) == false)
				str_equipment_items_info += ",";
			// The output is flat pairs of table id and durability separated by commas, for example
			// "101,5,102,0".
			str_equipment_items_info += items[i].TableID + "," + items[i].DurablePoint;
		}

		return str_equipment_items_info;
	}

	/// <summary>
	/// 구매 처리중인 아이템 정보 저장
	/// </summary>
	/// <param name="table_item_id"></param>
	/// <param name="state"></param>
	public void SetConsumeItemState(int table_item_id, Enum_ConsumeItemState state)
	{
		// Setting None removes the entry, so GetConsumeItemState falls back to None for unknown
		// ids.
		if (state == Enum_ConsumeItemState.None)
			m_dicReservedItemState.Remove(table_item_id);
		else
		{
			if (m_dicReservedItemState.ContainsKey(table_item_id) == false)
				m_dicReservedItemState.Add(table_item_id, state);
			else
				m_dicReservedItemState[table_item_id] = state;
		}
	}

	/// <summary>
	/// 구매 처리중인 아이템 정보 가져오기(구매)
	/// </summary>
	/// <param name="table_item_id"></param>
	/// <returns></returns>
	public Enum_ConsumeItemState GetConsumeItemState(int table_item_id)
	{
		if (m_dicReservedItemState.ContainsKey(table_item_id) == false)
			return Enum_ConsumeItemState.None;

		return m_dicReservedItemState[table_item_id];
	}

	/// <summary>
	/// 소모 아이템 사용
	/// </summary>
	/// <param name="item"></param>
	public void UseItem(GameItem item)
	{
		SetItemEffect(item, true);
	}
	#endregion
	#endregion

	#region Stamina

	[IsSimpleLayer]
	protected int _stamina;
	public int Stamina {get {return _stamina;} }

	[IsSimpleLayer]
	protected DateTime _staminaTime;
	public DateTime StaminaTime { get { return _staminaTime; } }

	public bool NeedStaminaUpdate()
	{
		String time = PlayerPrefs.GetString("NeedStaminaUpdate");
		if (!string.IsNullOrEmpty(time))
		{
			TableHeader_CommonConfig updateRequestTime = TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "UpdateRequestTime");
			// The last request time is kept in PlayerPrefs as UTC ticks. Until UpdateRequestTime
			// has passed since then, this returns false without checking stamina at all.
			long limitDate = long.Parse(time) + StaticUtil.StringToTimeSpan(updateRequestTime.Value1).Ticks;
			if (limitDate > DateTime.UtcNow.Ticks)
			{
				return false;
			}
		}
		// The timestamp is written before the stamina conditions are tested, so a call that
		// returns false still starts a new throttle window.
		PlayerPrefs.SetString("NeedStaminaUpdate", DateTime.UtcNow.Ticks.ToString());

		TableHeader_CommonConfig staminaCycleTime = TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "Stamina_Cycle_Time");
		TableHeader_CommonConfig staminaMax = TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "Stamina_Max");
		TimeSpan staminaTime = StaticUtil.StringToTimeSpan(staminaCycleTime.Value1);

		// All four must hold: no request already pending, a known stamina time, stamina below
		// Stamina_Max, and server time at least one Stamina_Cycle_Time past _staminaTime. A zero
		// _staminaTime never triggers a request.
		if (Singleton<GlobalData>.Instance.request_stamina == false
			&& _staminaTime.Ticks > 0 && Stamina < int.Parse(staminaMax.Value1) &&
			Singleton<GlobalData>.Instance.GetServerTime().Ticks >= _staminaTime.Ticks + staminaTime.Ticks)
		{
			// Setting the global flag makes every later call return false until other code clears
			// it, so only one request is asked for at a time.
			Singleton<GlobalData>.Instance.request_stamina = true;
			return true;
		}
		return false;
	}

	#endregion

	#region 콤보
	/// <summary>
	/// 연속 콤보 횟수
	/// </summary>
	private int m_comboCount;

	public void IncreaseComboCount() { ++m_comboCount; }
	public void ClearComboCount() { m_comboCount = 0; }
	public int GetComboCount() { return m_comboCount; }
	#endregion

	#region 계정 정보
	[IsDefaultLayer]
	protected long _sessionID;

	[IsSimpleLayer]
	protected sbyte _accountLevel;

	[IsSimpleLayer]
	protected string _country;

	[IsSimpleLayer]
	protected string _dbNickName;

	[IsSimpleLayer]
	protected int _level;

	[IsSimpleLayer]
	protected int _exp;

	[IsSimpleLayer]
	protected int _chip;

	[IsSimpleLayer]
	protected int _cash;

	[IsSimpleLayer]
	protected List<int> _equipIdList = new List<int>();

	[IsDetailLayer]
	protected int _aiLevel;

	[IsDetailLayer]
	protected int _teamIndex;

	[IsDetailLayer]
	protected string _fbUserId;

	/// <summary>
	/// 표시용 닉네임(DB 닉네임이 없으면 세션 아이디)
	/// </summary>
	private string _nickName = string.Empty;

	/// <summary>
	/// The session id is read atomically because it is a 64-bit field.
	/// </summary>
	public long SessionID { get { return System.Threading.Interlocked.Read(ref _sessionID); } }
	public string Country { get { return _country; } }

	public string NickName
	{
		get
		{
			// When the DB nickname is empty, _nickName becomes the session ID string, which never
			// equals the empty DB name, so this branch reruns and rebuilds that string on every
			// read.
			if (string.IsNullOrEmpty(_nickName) || _nickName != _dbNickName)
				_nickName = string.IsNullOrEmpty(_dbNickName) ? Convert.ToString(_sessionID) : _dbNickName;

			return _nickName;
		}
	}

	public int Level { get { return _level; } }
	public int Exp { get { return _exp; } }
	public int Chip { get { return _chip; } }
	public int Cash { get { return _cash; } }
	public IEnumerable<int> EquipIdList { get { return _equipIdList; } }
	public int AILevel { get { return _aiLevel; } set { _aiLevel = value; } }
	public int TeamIndex { get { return _teamIndex; } set { _teamIndex = value; } }
	public CommonDefines.AccountLevel AccountLevel { get { return (CommonDefines.AccountLevel)_accountLevel; } }
	public string FBUserID { get { return _fbUserId; } }
	#endregion

}
