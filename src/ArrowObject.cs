/*
 * Drives one pooled arrow. Load requests the model, and OnResCallback parents it, copies the head
 * node pose into transHeader, measures the length, takes the Rigidbody and fires the one-shot
 * callback. Shoot stores the ShootData, picks the end material, starts trail and line effects and
 * runs one coroutine: a Bezier path for the local player, or piecewise lerps toward each hit
 * target for others. Each frame ExecuteHitEvent raises hit events for results whose hitTime has
 * passed and score events through CheckHitScoreEvent, and after lifeTime a hit-end event fires.
 * SetStop halts motion and can attach the arrow to its target; Clear resets everything before the
 * arrow returns to the pool.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class ArrowObject : MonoBehaviour {
	// Transform Override.
	[SerializeField]
	private Transform transHeader;
	
	/// <summary>
	/// Cached in Awake; Load, SetDisplayMode, SetParent and Clear all rely on them.
	/// </summary>
	private Transform m_trans;
	private GameObject m_objSelf;
	
	// 화살 데이터.
	private Transform	m_transShapeHeader;
	
	// 상태값.
	private bool	m_bIsAttached;						// 화살이 방어구에 박혔나?
	/// <summary>
	/// Twice the center-to-head node distance, measured in OnResCallback.
	/// </summary>
	private float 	m_fLength;
	private float	m_fVelocity;
	/// <summary>
	/// Game time at which the running move coroutine began; all flight times are measured from it.
	/// </summary>
	private float	m_fFlightStartTime;
	
	private BaseEffect m_effTrail;
	private BaseEffect m_effLine;
	
	private ShootData m_shootData;
	private long m_shooterID;
	/// <summary>
	/// Cursor into the shooter's per-shot hit info entries, advanced by CheckHitScoreEvent; reset
	/// by Shoot and Clear.
	/// </summary>
	private int m_hitSubIndex;
	
	private CommonDefines.EnvMaterials m_hitEndMat;
	
	// 화살 모델링 데이터. 
	private GameObject m_objArrowShape;
	private Animation  m_aniShape;
	private Rigidbody m_rigidBody;
	private AssetLoaderArrow m_loaderGameObject = new AssetLoaderArrow();
	
	private TableHeader.TableHeader_ArrowResource m_resData;
	public delegate void delegateArrowLoading(ArrowObject arrow);
	private delegateArrowLoading m_callbackShape;
	
	// Public Access.
	public Transform HeadTrans		{
		get {
			return transHeader;
		}
	}
	public Rigidbody RigidBody		{
		get {
			return m_rigidBody;
		}
	}
	public float Length				{
		get {
			return m_fLength;
		}
	}
	public long ShooterID			{
		get {
			return m_shooterID;
		}
	}
	public ushort ShotKey			{
		get	{
			// Reads 0 and ignores writes while no shot data is held.
			return m_shootData != null ? m_shootData.shotKey : (ushort)0;
		}
		set {
			if (m_shootData != null) {
				m_shootData.shotKey = value;
			}
		}
	}
	public CommonDefines.EnvMaterials ShootEndMaterial {
		get {
			return m_hitEndMat;
		}
	}
	
	#region 기본.
	private void Awake() {
		m_trans = transform;
		m_objSelf = gameObject;
	}
	
	// 화살 모델을 로딩한다. 
	public void Load(TableHeader.TableHeader_ArrowResource data, delegateArrowLoading callback, bool use_alternative) {
		m_resData = data;
		m_callbackShape = callback;
		
		// GetAlternativeData calls back at once, so OnResCallback can run before the SetActive
		// below.
		if (use_alternative == false) {
			m_loaderGameObject.GetData(data, OnResCallback, 2);
		}
		else {
			m_loaderGameObject.GetAlternativeData(data, OnResCallback, 2);
		}
		
		// Activated right away, even though the model may arrive later.
		m_objSelf.SetActive(true);
	}

	private void OnResCallback(TableHeader.TableHeader_ArrowResource table, GameObject obj) {
		// 동작중이던 애니메이션 이름을 저장. 
		string ani_name = AniUtility.GetPlayingAniClipName(m_aniShape);
		
		ClearShape();
		
		m_objArrowShape = obj;
		if (m_objArrowShape != null) {
			Transform trans = m_objArrowShape.transform;
			trans.parent = m_trans;
			// The model sits DISPLAY_POS (0.9 along local z) in front of the arrow root.
			trans.localPosition = DISPLAY_POS;
			trans.localRotation = Quaternion.identity;
			
			m_objArrowShape.SetActive(true);
			m_aniShape = m_objArrowShape.GetComponent<Animation>();
			
			// 화살 본 노드.
			m_transShapeHeader = Utility.FindChild(trans, table.HeadNodeName);
			
			if (m_transShapeHeader != null) {
				// transHeader is the arrow's own head marker; it follows the model's head node
				// pose as of load time.
				transHeader.position = m_transShapeHeader.position;
				transHeader.rotation = m_transShapeHeader.rotation;
			}
			
			// 저장했던 애니메이션을 다시 플레이.
			if (!string.IsNullOrEmpty(ani_name)) {
				AniUtility.SafePlay(m_aniShape, ani_name);
			}
			
			// 화살 몸체 길이.
			if (m_transShapeHeader != null) {
				// If the center node is 0.4 units from the head, m_fLength becomes 0.8.
				m_fLength = Vector3.Distance(Utility.FindChild(trans, m_resData.CenterNodeName).position, m_transShapeHeader.position);
				m_fLength *= 2;
				// The Rigidbody comes from the head node; ArrowManager.Get matches arrows on it.
				m_rigidBody = m_transShapeHeader.GetComponent<Rigidbody>();
			}
			else {
				// 임시 헤더 노드가 잘못되었다. 
			}
		}
		
		// Fires once per Load, even when the model came back null, and is then dropped.
		if (m_callbackShape != null) {
			m_callbackShape(this);
			m_callbackShape = null;
		}
	}
	
	/// <summary>
	/// Head position in the arrow's local space, or zero while no model is loaded.
	/// </summary>
	public Vector3 GetHeadDiffPosFromCenter() {
		if (m_transShapeHeader == null) return Vector3.zero;
		
		return m_trans.InverseTransformPoint(m_transShapeHeader.position);
	}
	#endregion

	#region 전시용.
	/// <summary>
	/// Yaw of 90 degrees applied when the arrow is shown on a display parent.
	/// </summary>
	public static Vector3 DISPLAY_ROT = new Vector3(0, 90, 0);
	public static Vector3 DISPLAY_POS = new Vector3(0, 0, 0.9f);
	public void SetDisplayMode(Transform parent) {
		if (m_trans == null) return;
		
		SetParent(parent);
		m_trans.localPosition = Vector3.zero;
		m_trans.localRotation = Quaternion.Euler(DISPLAY_ROT);
	}
	#endregion
	
	#region Shoot.
	/// <summary>
	/// Straight-line travel time, for example 30 units at 60 per second gives 0.5; zero velocity
	/// gives float.MaxValue.
	/// </summary>
	public static float GetTotalFlightTime(Vector3 start, Vector3 dest, float velocity) {
		if (velocity == 0) return float.MaxValue;
		
		float distance = (dest - start).magnitude;
		return distance / velocity;
	}
	
	public void Shoot(long shooter_id, ShootData data, float velocity) {
		m_shooterID = shooter_id;
		m_fVelocity = velocity;
		m_shootData = data;
		m_hitSubIndex = 0;
		
		int result_count = data.listResults.Count;
		// If the last result lands within 0.01 of lifeTime, the flight ends on that hit and no
		// environment material applies; for example lifeTime 1.5 with a last hit at 1.495 gives
		// None.
		if (result_count > 0 && Mathf.Abs(data.lifeTime - data.listResults[result_count - 1].hitTime) < .01f ) {
			m_hitEndMat = CommonDefines.EnvMaterials.None;
		}
		else {
			m_hitEndMat = (CommonDefines.EnvMaterials)data.matIndex;
		}
		
		// Faces from firePos toward fireDirectDestPos; the position itself is set by the
		// coroutine.
		m_trans.forward = (data.fireDirectDestPos - data.firePos).normalized;
		m_effTrail = VolatileMonoSingleton<EffectManager>.Instance_noneCreate.Play(EffectManager.Type.Trail, m_trans);
		m_effLine = VolatileMonoSingleton<EffectManager>.Instance_noneCreate.Play(EffectManager.Type.Line, m_trans);
		
		// Coroutines are started by name so that Stop can stop them by the same names.
		if (Singleton<UserManager>.Instance.IsLocalPlayer(shooter_id)) {
			StartCoroutine("UpdateBezierMove");
		}
		else {
			StartCoroutine("UpdateLerpMove");
		}
	}
	
	/// <summary>
	/// Returns the first result in list order whose hitTime is at or after flight_time, or null
	/// once past every hit; the sections built from it treat the list as ordered by hitTime.
	/// </summary>
	private ShootResult GetTargetShootResult(float flight_time) {
		List<ShootResult> list = m_shootData.listResults;
		for (int i=0, imax=list.Count; i<imax; ++i) {
			if (flight_time <= list[i].hitTime) {
				return list[i];
			}
		}
		
		return null;
	}
	
	// 중간에 Hit 이벤트가 껴 있는 지점을 Lerp 로 이동한다. 
	private IEnumerator UpdateLerpMove() {
		AniUtility.SafePlay(m_aniShape, "rotate");
		// firePos is applied as a local position, in the parent's space.
		m_trans.localPosition = m_shootData.firePos;

		List<ShootResult> _list_result = m_shootData.listResults;
		
		// 연산. 
		m_fFlightStartTime = MonoSingleton<Timer>.Instance.GetGameTime();
		
		int _event_index = 0;
		ShootResult _process_result = null;
		Vector3 _startPos = m_shootData.firePos;
		
		// With no results, the single section runs from 0 to lifeTime toward fireDestPos.
		float _section_time = m_shootData.lifeTime;
		float _section_start_time = 0;
		
		while (true) {
			yield return null;
			
			float _curr_time = MonoSingleton<Timer>.Instance.GetGameTime();
			float _flight_time = _curr_time - m_fFlightStartTime;
			
			ShootResult _target_result = GetTargetShootResult(_flight_time);
			// With hits at 0.3 and 0.8 and lifeTime 1.0, a flight time of 0.5 targets the second
			// hit over the section 0.3 to 0.8 (length 0.5). After 0.8 the target is null and the
			// last section runs 0.8 to 1.0 toward fireDestPos.
			if (_process_result != _target_result) {
				if (_target_result != null) {
					int _index = _list_result.IndexOf(_target_result);
					if (_index > 0) {
						_section_start_time = _list_result[_index - 1].hitTime;
					}
					else {
						_section_start_time = 0;
					}
					
					_section_time = _target_result.hitTime - _section_start_time;
				}
				else if (_process_result != null) {
					_section_start_time = _list_result[_list_result.Count - 1].hitTime;
					_section_time = m_shootData.lifeTime - _section_start_time;
				}
				
				_process_result = _target_result;
				// Each section starts from the current position, so a target change never makes
				// the arrow jump.
				_startPos = m_trans.localPosition;
			}
			
			Vector3 _dest_pos;
			if (_process_result != null) {
				// The destination is re-read every frame so the arrow follows a moving target; if
				// the target is gone, the arrow heads for fireDestPos.
				TargetObject _obj = VolatileMonoSingleton<FieldManager>.Instance_noneCreate.FindObject(_process_result.id);
				if (_obj != null) {
					_dest_pos = _obj.GetAttachPos(_process_result.hitLocalPos, true);
				}
				else {
					_dest_pos = m_shootData.fireDestPos;
				}
			}
			else {
				_dest_pos = m_shootData.fireDestPos;
			}
			
			float _rate = 0;
			// A zero-length section keeps rate at 0, and Vector3.Lerp clamps any rate above 1.
			if (_section_time > 0) {
				_rate = Mathf.Max(0, _flight_time - _section_start_time) / _section_time;
			}
			
			m_trans.localPosition = Vector3.Lerp(_startPos, _dest_pos, _rate);
			
			// 이벤트 실행 체크.
			int _count = ExecuteHitEvent(_list_result, _curr_time - m_fFlightStartTime, _event_index);
			_event_index += _count;
			
			// The flight ends on the first frame strictly past lifeTime.
			if (_flight_time > m_shootData.lifeTime) {
				EventManager.Execute_HitEndEvent(this);
				yield break;
			}
		}
	}
	
	// 날아가는 베지어 커브를 갱신시킨다. 
	private IEnumerator UpdateBezierMove() {
		AniUtility.SafePlay(m_aniShape, "rotate");
		m_trans.localPosition = m_shootData.firePos;
		
		float _total_time = GetTotalFlightTime(m_shootData.firePos, m_shootData.fireDirectDestPos, m_fVelocity);
		// For 30 units at velocity 60 the total is 0.5 s, so _time_value is 2 and the rate reaches
		// 0.5 at 0.25 s.
		float _time_value = 1f / _total_time;
		Bezier _bezier = new Bezier(m_shootData.firePos, m_shootData.fireDirectDestPos, m_shootData.fireDestPos);

		List<ShootResult> _list_result = m_shootData.listResults;

		// 연산. 
		m_fFlightStartTime = MonoSingleton<Timer>.Instance.GetGameTime();
		
		int _event_index = 0;
		
		while (true) {
			yield return null;
			float _curr_time = MonoSingleton<Timer>.Instance.GetGameTime();
			float _diff = _curr_time - m_fFlightStartTime;
				
			// Time is capped at lifeTime, so the curve point stops advancing after the flight's
			// end.
			float _rate = Mathf.Min(m_shootData.lifeTime, _diff) * _time_value;
			
			// 점 움직임을 체크. 
			m_trans.localPosition = _bezier.GetPointAtTime(_rate);
			
			// 이벤트 실행 체크.
			int _count = ExecuteHitEvent(_list_result, _diff, _event_index);
			_event_index += _count;
			
			if (_diff > m_shootData.lifeTime) {
				EventManager.Execute_HitEndEvent(this);
				yield break;
			}
		}
	}	// end of UpdateBezierMove.

	#endregion
	
	#region Hit 체크.
	
	// Hit 이벤트 체크 및 실행. 
	private int ExecuteHitEvent(List<ShootResult> list_result, float time, int index) {
		// Returns 0 when every result has already been handled.
		if (index >= list_result.Count) return 0;

		Player _shooter = Singleton<UserManager>.Instance.GetPlayerData(m_shooterID);
		
		int _result = 0;
		for (int i=index, imax=list_result.Count; i<imax; ++i) {
			ShootResult _result_data = list_result[i];
			// Stops at the first result still in the future, so results are consumed strictly in
			// list order.
			if (_result_data.hitTime > time) {
				// 검사할 필요 없이 모두 검사 완료. 
				return _result;
			}
			
			TargetObject _target = VolatileMonoSingleton<FieldManager>.Instance_noneCreate.FindObject(_result_data.id);
			// A hit event needs the target to be found, but the score check and the count below
			// still run without it.
			if (_target != null) {
				Vector3 _attach_pos = _target.GetAttachPos(_result_data.hitLocalPos, true);
				EventManager.Execute_HitEvent(HitData.GetData(this, _target, _result_data.hitScoreIndex, _attach_pos, _target.GetColliderMaterial(_result_data.hitScoreIndex)));
			}
			
			// i + 1 is the number of results reached so far; score info up to that many entries is
			// processed.
			CheckHitScoreEvent(_shooter, i + 1);
			++_result;
		}
		
		return _result;
	}
	
	/// <summary>
	/// Walks the shooter's hit info from m_hitSubIndex up to play_index - 1. Each unused entry is
	/// matched to a result by target id, raises a score event and is marked used; _is_last flags
	/// the final index in the range.
	/// </summary>
	private void CheckHitScoreEvent(Player shooter, int play_index) {
		if (shooter == null) return;
		
		List<ShootResult> _list_result = m_shootData.listResults;
		
		// 이전에 실행했던 Index 가 있을 경우.
		for (int j=m_hitSubIndex; j<play_index; ++j) {
			NetworkCommon.HitInfo _info = shooter.GetShotInfo(m_shootData.shotKey, j);	// 애니메이션이 Ref 로 받은 정보. 
			// break leaves the cursor on this entry, so it is retried on the next call.
			if (_info == null) break;		// 처리하지 않는다. 다음에도 마찬가지.
			if (HitInfoCustom.IsDataUsed(_info) == false)	{
				ShootResult _result = _list_result.Find(r => r.id == _info.targetId);
				// continue also skips the cursor increment below for this entry.
				if (_result == null) continue;		// 잘못된 데이터. Project - Hit 클라에서 막혔을 경우. 
				
				TargetObject _target = VolatileMonoSingleton<FieldManager>.Instance_noneCreate.FindObject(_result.id);
				Vector3 _attach_pos = _target != null ? _target.GetAttachPos(_result.hitLocalPos, true) : m_shootData.fireDestPos;
				
				bool _is_last = (j == play_index - 1);
				HitScoreData _data = HitScoreData.GetData(shooter, _info, _result.hitScoreIndex, _attach_pos, this, _is_last);
				EventManager.Execute_HitScoreEvent(_data);
				
				HitInfoCustom.ClearUsedData(_info);
			}
			
			// 무조건 마지막은 다음 검출에 걸리지 않도록 증가시켜준다. 
			++m_hitSubIndex;
		}
	}
	
	/// <summary>
	/// Returns true only when shotKey is 0; otherwise it flushes the remaining score events and
	/// returns false, including when the shooter is missing or the cursor has passed the result
	/// count.
	/// </summary>
	public bool CheckScoreEvents() {
		Player _shooter = Singleton<UserManager>.Instance.GetPlayerData(m_shooterID);
		if (_shooter == null) return false;
		
		if (m_shootData.shotKey == 0) {	// 쏘는 순간 Online 이 끊겨서 Packet 이 넘어오지 않는다. 
			return true;
		}
		
		List<ShootResult> _list_result = m_shootData.listResults;
		if (_list_result.Count != 0) {
			if (_list_result.Count < m_hitSubIndex) {
				// 여기 들어오면 뭔가 오류이다. 
				// 클라이언트 플레이 시간보다 결과 패킷이 빨리 올 경우. 
				// Shoot 보내기 전 Result 가 날아왔을 경우. 
				return false;
			}
			
			CheckHitScoreEvent(_shooter, _list_result.Count);
		}
		else {
			// No results: a single score event with null info and index -1.
			HitScoreData _data = HitScoreData.GetData(_shooter, null, -1, Vector3.zero, null, false);
			EventManager.Execute_HitScoreEvent(_data);
		}
		
		return false;
	}
	#endregion
	
	#region [Stop].
	public void SetStop(HitData data) {
		// Stopping first keeps the coroutine from overwriting the hit position set below.
		Stop();
		
		AniUtility.SafePlay(m_aniShape, "hit");
		
		if (data.target != null) {
			m_trans.position = data.hitWorldPos;
			
			// 타겟에 Hit 을 적용시킨다. 
			data.target.AttachArrow(this);
			m_bIsAttached = true;
		}
		else {
			m_bIsAttached = false;
		}
	}
	
	/// <summary>
	/// Coroutine names match those given to StartCoroutine. Effects are freed only while the
	/// EffectManager still exists, but both references are dropped either way.
	/// </summary>
	private void Stop() {
		StopCoroutine("UpdateBezierMove");
		StopCoroutine("UpdateLerpMove");
		
		if (m_effTrail != null) {
			if (VolatileMonoSingleton<EffectManager>.Instance_noneCreate != null) {
				VolatileMonoSingleton<EffectManager>.Instance_noneCreate.Free(m_effTrail);
			}
			
			m_effTrail = null;
		}
		if (m_effLine != null) {
			if (VolatileMonoSingleton<EffectManager>.Instance_noneCreate != null) {
				VolatileMonoSingleton<EffectManager>.Instance_noneCreate.Free(m_effLine);
			}
			
			m_effLine = null;
		}
	}
	#endregion
	
	#region Status.
	public bool IsAttached() {
		return m_bIsAttached;
	}
	
	public bool IsValidArrow() {
		if (m_shootData != null) {
			// Valid only after a Shoot whose data holds at least one result.
			return m_shootData.listResults.Count > 0;
		}
		
		return false;
	}
	#endregion
	
	// 클리어. 
	
	private void ClearShape() {
		// Destroys the loaded model and drops the component references taken from it; nothing
		// happens when no model is loaded.
		if (m_objArrowShape == null) return;
		
		AniUtility.SafeStop(m_aniShape);
		m_aniShape = null;
		m_rigidBody = null;
		m_transShapeHeader = null;		
		
		GameObject.Destroy(m_objArrowShape);
		m_objArrowShape = null;
	}
	
	public void Clear(Transform parent) {
		// Order matters: motion and effects stop, then the model is destroyed and pending loads
		// are cancelled, so no late callback finds a half-cleared arrow.
		Stop();
		
		m_bIsAttached = false;
		m_fFlightStartTime = 0;
		
		ClearShape();
		
		m_loaderGameObject.Clear();
		m_resData = null;
		m_callbackShape = null;
		
		SetParent(parent);
		m_trans.localPosition = Vector3.zero;
		m_trans.localRotation = Quaternion.identity;
		
		// Deactivated in the pool until the next Load.
		m_objSelf.SetActive(false);
		
		m_hitEndMat = CommonDefines.EnvMaterials.None;
		
		m_shootData = null;
		m_shooterID = 0;
		m_hitSubIndex = 0;
	}
	
	public void SetParent(Transform parent) {
		// Setting Transform.parent keeps the world pose, so callers reset the local pose
		// afterwards.
		m_trans.parent = parent;
	}
}
