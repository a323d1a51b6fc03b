/*
 * Follows an arrow shot. On flies the camera along a curve from a jittered point above the shooter
 * to one near the destination while it looks at the target. The flight ends early if the target is
 * deactivated. After a hit, the camera waits 0.2 s, then eases to a point behind the arrow head,
 * opposite the flight direction. On timeout it swings its view toward m_nearTargetPos and backs 10
 * units off it. After one second it raises EndMissPlay with the shot id. m_lastLookAtPos,
 * m_direction and m_nearTargetPos are shared by these coroutines.
 */
using UnityEngine;
using System.Collections;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// 이동 카메라
/// </summary>
public class MoveCamera : IGameCamera
{
	[SerializeField] private float	m_startPosOffset			= -3.0f;
	[SerializeField] private float	m_distanceRate				= 0.9f;
	[SerializeField] private float	m_startAddHeight			= 2.0f;
	[SerializeField] private float	m_startSideRange			= 7.0f;
	[SerializeField] private float	m_destAddHeight				= -0.5f;
	[SerializeField] private float	m_destSideRange				= 2.0f;
	
	private Vector3		m_startPos;
	private Vector3		m_targetPos;
	private Transform	m_trans;
	private Transform	m_targetTrans; 
	private Camera		m_camera;
	private Vector3		m_lastLookAtPos;
	/// <summary>
	/// Point near the target used by the miss and hit moves; OnCollision replaces it with the
	/// target's centre when a target is given.
	/// </summary>
	private Vector3		m_nearTargetPos;
	private Vector3		m_direction;
	private float		m_targetLength;
	private float		m_moveTime;
	private float		m_distance;
	/// <summary>
	/// Shot id passed to EventManager when the miss sequence ends.
	/// </summary>
	private long		m_id;

	private MotionBlur	m_sMotionBlur;
	/// <summary>
	/// Arrow head that the post-collision move follows.
	/// </summary>
	private Transform	m_currTargetTrans;

	//------------------------------------------------------------------
	void Awake()
	{
		m_trans = transform;
		m_camera = GetComponent<Camera>();
		m_sMotionBlur = GetComponent<MotionBlur>();
	}

	//------------------------------------------------------------------
	override public void OnCollision(TargetObject target, ArrowObject arrow)
	{
		StopCoroutine("coMoveUpdate");
		
		m_sMotionBlur.enabled = false;

		m_currTargetTrans = arrow.HeadTrans;
		// With a null target, the near-target point from On is kept.
		if (target != null)
		{
			m_nearTargetPos = target.transCenter.position;
		}

		// Stopping first restarts the sequence from scratch if a second collision arrives.
		StopCoroutine("coUpdateCollisionMoveTarget");
		StartCoroutine("coUpdateCollisionMoveTarget");
	}

	//------------------------------------------------------------------
	override public void On(long id, CommonDefines.FireType fireType, float fVelocity, Transform targetTrans, Vector3 startPos, Vector3 destPos, Vector3 nearTargetPos, bool use_slow_cam, bool is_enough_far)
	{
		m_camera.enabled = true;

		m_trans.position = startPos;
		m_targetTrans = targetTrans;
		m_nearTargetPos = nearTargetPos;

		m_id = id;

		// Example: a destination 100 units away gives a distance of 115; with fVelocity 46 the
		// flight lasts 2.5 s.
		m_distance = (destPos - startPos).magnitude + 15.0f;

		float lastdist = (nearTargetPos - startPos).magnitude;
		m_distanceRate = lastdist / m_distance;

		m_direction = (destPos - startPos).normalized;

		float startDist = (destPos - startPos).magnitude;
		float endDist = startDist * m_distanceRate;

		m_startPos = startPos + (m_direction * m_startPosOffset);
		m_targetPos = startPos + (m_direction * endDist);

		// These replace the two assignments above, so the curve runs between the raw start and
		// destination plus the offsets below.
		m_startPos = startPos;
		m_targetPos = destPos;

		m_startPos.y += m_startAddHeight;
		m_startPos.x += UnityEngine.Random.Range(-m_startSideRange, m_startSideRange);

		m_targetPos.y += m_destAddHeight;
		m_targetPos.x += UnityEngine.Random.Range(-m_destSideRange, m_destSideRange);

		// After a hit the camera aims for a point 3 × 3 = 9 units behind the arrow head.
		m_targetLength = 3.0f;

		m_moveTime = m_distance / fVelocity;

		// 게임 끝나기 전, 슬로우 모션 타고 들어가면서 줌인 해야 하는 경우
		if (fireType == CommonDefines.FireType.SetEnd) {
			StartCoroutine("coMoveUpdate");
			if (use_slow_cam) {
				MonoSingleton<Timer>.Instance.OnStartTimeScale(0.05f, 1.5f, is_enough_far);
			}
		}
		// 게임이 끝나는 경우
		else if (fireType == CommonDefines.FireType.GameEnd) {
			StartCoroutine("coMoveUpdate");
			if (use_slow_cam) {
				MonoSingleton<Timer>.Instance.OnStartTimeScale(0.02f, 1.5f, is_enough_far);
			}
		}
		// TimeOut인 경우
		else if (fireType == CommonDefines.FireType.TimeOut) {
			m_sMotionBlur.enabled = false;
			// On does not reset m_lastLookAtPos, so the miss look starts from the point an earlier
			// flight recorded.
			StartCoroutine("coUpdateMiss");
		}
		// 기타
		else {
			StartCoroutine("coMoveUpdate");
		}
	}

	//------------------------------------------------------------------
	override public void Off()
	{
		m_camera.enabled = false;

		m_sMotionBlur.enabled = false;

		StopCoroutine("coMoveUpdate");
		StopCoroutine("coUpdateMiss");
		StopCoroutine("coUpdateCollision");
		StopCoroutine("coUpdateCollisionMoveTarget");
	}

	//------------------------------------------------------------------
	override public Camera GetCamera()
	{
		return m_camera;
	}

	//------------------------------------------------------------------
	override public void OnMiss()
	{
		m_sMotionBlur.enabled = false;

		m_trans.LookAt(null);

		// Stops the motion coroutines and leaves the camera where it is; no miss sequence is
		// started here.
		StopCoroutine("coMoveUpdate");
		StopCoroutine("coUpdateCollision");
		StopCoroutine("coUpdateCollisionMoveTarget");
	}

	// coroutine
	private IEnumerator coMoveUpdate()
	{
		// 변수 설정
		float _nStartTime = Time.time;
		m_trans.position = m_startPos;
		float _time_value = 1.0f / m_moveTime;

		// 베지어 곡선
		Bezier _bezier = new Bezier(m_startPos, m_targetPos, m_targetPos);

		// 타겟 오브젝트가 비활성화 되었을 경우 종료
		GameObject _sTargetObj = null;
		// With no target, _sTargetObj stays null. The loop then exits on its first frame at the
		// m_targetTrans null check, before _sTargetObj is read.
		if( m_targetTrans != null ) {
			_sTargetObj = m_targetTrans.gameObject;
		}

		while (true)
		{
			yield return null;

			// 카메라 이동
			float _nDiff = Time.time - _nStartTime;
			Vector3 newPos = _bezier.GetPointAtTime(_nDiff * _time_value);

			newPos.y = Mathf.Max(m_fGroundMaxHeight, newPos.y);

			m_trans.localPosition = newPos;

			// 타겟 오브젝트가 비활성화되면 종료
			if( m_targetTrans == null || !_sTargetObj.activeInHierarchy ) {
				yield break;
			}

			m_trans.LookAt(m_targetTrans);
			m_lastLookAtPos = m_targetTrans.position;
		
			// 이동시간이 끝나면 종료
			if( _nDiff >= m_moveTime )
			{
				yield break;
			}
		}
	}

	// coroutine
	private IEnumerator coUpdateMiss()
	{
		float _time = Time.time;
		float move_time = 0.7f;
		float currlerp = 0.0f;

		Vector3 lastPos = m_trans.position;
		// The destination is 10 units back from the near-target point, against the flight
		// direction.
		Vector3 destPos = m_nearTargetPos + -m_direction * 10.0f;

		while (true)
		{
			yield return null;

			float _diff = Time.time - _time;

			currlerp = Ease.CubicOut(1.0f, _diff, move_time, 0.0f);

			// Look
			Vector3 newLookAtPos = Vector3.Lerp(m_lastLookAtPos, m_nearTargetPos, currlerp);
			m_trans.LookAt(newLookAtPos);

			// 이동
			Vector3 newPos = Vector3.Lerp(lastPos, destPos, currlerp);
			newPos.y = Mathf.Max(m_fGroundMaxHeight, newPos.y);
			m_trans.position = newPos;

			// The exit is judged on 1 s of elapsed time, which is separate from the 0.7 move_time
			// passed to the ease.
			if (_diff >= 1.0f)
			{
				// Tells listeners the miss sequence for this shot id has finished.
				EventManager.ExecuteEvent_EndMissPlay(m_id);
				yield break;
			}
		}
	}

	// coroutine
	private IEnumerator coUpdateCollision()
	{
		yield return new WaitForSeconds(0.2f);

		float _time = Time.time;

		float move_time = 1.5f;
		float currlerp = 0.0f;
		float lerpRate = 0.0f;

		Vector3 lastPos = m_trans.position;
		Vector3 destPos = m_nearTargetPos + -m_direction * m_targetLength * 3.0f;

		while (true)
		{
			yield return null;

			float _diff = Time.time - _time;

			// The ease input is elapsed time times a rate that grows with deltaTime, so the start
			// is slow. At about 0.5 s the rate is about 0.5, so the input is about 0.25.
			currlerp = Ease.CubicOut(1.0f, _diff * lerpRate, move_time, 0.0f);
			lerpRate += 1.0f * Time.deltaTime;
			

			// Look
			Vector3 newLookAtPos = Vector3.Lerp(m_lastLookAtPos, m_nearTargetPos, currlerp);
			m_trans.LookAt(newLookAtPos);

			// 이동
			Vector3 newPos = Vector3.Lerp(lastPos, destPos, currlerp);
			newPos.y = Mathf.Max(m_fGroundMaxHeight, newPos.y);
			m_trans.position = newPos;


			if (_diff > 1.0f)
			{
				yield break;
			}
		}
	}

	private IEnumerator coUpdateCollisionMoveTarget()
	{
		// The camera waits 0.2 s after the hit; lastPos is read after the wait, so movement starts
		// from where the camera is then.
		yield return new WaitForSeconds(0.2f);

		float _time = Time.time;

		float move_time = 1.5f;
		float currlerp = 0.0f;
		float lerpRate = 0.0f;

		Vector3 lastPos = m_trans.position;
		Vector3 destPos = m_nearTargetPos + -m_direction * m_targetLength * 3.0f;

		// Without a target there is nothing to track, so the sequence ends before moving.
		if( m_targetTrans == null ) {
			yield break;
		}

		GameObject goTargetTrans = m_targetTrans.gameObject;

		while (true)
		{
			yield return null;

			float _diff = Time.time - _time;

			// As the rate grows with elapsed time, the ease input reaches only about 1.0 at the 1
			// s exit, well below move_time 1.5.
			currlerp = Ease.CubicOut(1.0f, _diff * lerpRate, move_time, 0.0f);
			lerpRate += 1.0f * Time.deltaTime;

			// 타겟 오브젝트가 비활성화되면 종료
			if( null == m_targetTrans || !goTargetTrans.activeInHierarchy ) {
				yield break;
			}

			// Look
			Vector3 newLookAtPos = Vector3.Lerp(m_lastLookAtPos, m_targetTrans.position, currlerp);
			m_trans.LookAt(newLookAtPos);

			// 이동
			destPos = m_currTargetTrans.position + -m_direction * m_targetLength * 3.0f;
			Vector3 newPos = Vector3.Lerp(lastPos, destPos, currlerp);
			newPos.y = Mathf.Max(m_fGroundMaxHeight, newPos.y);
			m_trans.position = newPos;

			if (_diff > 1.0f)
			{
				yield break;
			}
		}
	}
}
