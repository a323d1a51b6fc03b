/*
 * A front camera for a shot. On places it near the shooter and flies it along a curve toward a
 * randomly offset point by the destination while it looks at the target. When the shot ends a set
 * or the game, it may also ask the Timer for slow motion. On a hit it first keeps looking at the
 * arrow head; after half a second it follows the head at an offset captured at impact. OnModeSet
 * picks that offset's scale and the added flight distance for the current game mode.
 */
using UnityEngine;
using System.Collections;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// 정면 카메라
/// </summary>
public class HuntingCamera : IGameCamera
{
	[SerializeField] private float	m_startPosOffset		= -3.0f;
	[SerializeField] private float	m_distanceRate			= 0.9f;
	[SerializeField] private float	m_startAddHeight		= 2.0f;
	[SerializeField] private float	m_startSideRange		= 7.0f;
	[SerializeField] private float	m_destAddHeight			= -0.5f;
	[SerializeField] private float	m_destSideRange			= 2.0f;

	
	private Vector3		m_startPos;
	private Vector3		m_targetPos;
	private Transform	m_trans;
	private Transform	m_targetTrans; 
	private Camera		m_camera;
	/// <summary>
	/// Last point the flight looked at; the collision smoothing starts from here.
	/// </summary>
	private Vector3		m_lastLookAtPos;
	private Vector3		m_direction;
	private float		m_moveTime;
	private float		m_distance;
	private MotionBlur	m_sMotionBlur;
	private ArrowObject	m_currArrow;

	private Vector3		m_arrowDelta;
	/// <summary>
	/// Extra distance added to the shot length before the flight time is worked out; OnModeSet sets
	/// 40 for Stage and 50 otherwise.
	/// </summary>
	private float		m_distanceOffset = 50.0f;
	private float		m_arrowDeltaRate = 1.0f;

	//------------------------------------------------------------------
	void Awake()
	{
		m_trans = transform;
		m_camera = GetComponent<Camera>();
		m_sMotionBlur = GetComponent<MotionBlur>();
	}

	//------------------------------------------------------------------
	public override void OnCollision(TargetObject target, ArrowObject arrow)
	{
		m_sMotionBlur.enabled = false;

		m_currArrow = arrow;

		// 활 위치를 기준으로 떨어지는 거리 만큼 유지시킨다.
		m_arrowDelta = (m_trans.position - m_currArrow.HeadTrans.position) * m_arrowDeltaRate;
		
		StopCoroutine("coMoveUpdate");
		StartCoroutine("coUpdateCollision");
	}

	public override void OnModeSet()
	{
		// This must run before On and OnCollision for the mode values to apply; the default branch
		// restores the field initialisers.
		CommonDefines.GameMode mode = Singleton<GlobalData>.Instance.game_mode;
		switch( mode ) {
		case CommonDefines.GameMode.Stage:
			m_distanceOffset = 40.0f;
			m_arrowDeltaRate = 0.5f;
			break;
		default:
			m_distanceOffset = 50.0f;
			m_arrowDeltaRate = 1.0f;
			break;
		}
	}

	//------------------------------------------------------------------
	override public void On(long id, CommonDefines.FireType fireType, float fVelocity, Transform targetTrans, Vector3 startPos, Vector3 destPos, Vector3 nearTargetPos, bool use_slow_cam, bool is_enough_far)
	{
		m_camera.enabled = true;
		m_sMotionBlur.enabled = true;
		m_trans.position = startPos;
		m_targetTrans = targetTrans;

		// Example: destination 100 units away in Stage mode gives a distance of 140; with
		// fVelocity 56 the flight lasts 140 / 56 = 2.5 s.
		m_distance = (destPos - startPos).magnitude + m_distanceOffset;

		float lastdist = (nearTargetPos - startPos).magnitude;
		m_distanceRate = lastdist / m_distance * 0.1f;

		m_direction = (destPos - startPos).normalized;

		float startDist = (destPos - startPos).magnitude;
		float endDist = startDist * m_distanceRate;

		m_startPos = startPos + (m_direction * m_startPosOffset);
		m_targetPos = startPos + (m_direction * endDist);

		// These assignments replace the two above, so the flight runs from the raw start to the
		// raw destination. The height offsets and random x jitter below are then added.
		m_startPos = startPos;
		m_targetPos = destPos;

		m_startPos.y += m_startAddHeight;
		m_startPos.x += UnityEngine.Random.Range(-m_startSideRange, m_startSideRange);

		m_targetPos.y += m_destAddHeight;
		m_targetPos.x += UnityEngine.Random.Range(-m_destSideRange, m_destSideRange);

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
			// coUpdateMiss ends at once, so on timeout the camera stays at startPos without motion
			// blur.
			m_sMotionBlur.enabled = false;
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

		m_currArrow = null;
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
		// The flight is stopped and the camera is left in place.
		m_trans.LookAt(null);

		StopCoroutine("coMoveUpdate");
		StartCoroutine("coUpdateMiss");

		m_currArrow = null;
	}


	//------------------------------------------------------------------
	IEnumerator coMoveUpdate()
	{
		float _start_time = Time.time;
		m_trans.position = m_startPos;
		float _time_value = 1.0f / m_moveTime;

		// Both control points are the end point, so the curve runs from m_startPos to m_targetPos.
		Bezier _bezier = new Bezier(m_startPos, m_targetPos, m_targetPos);
		while( true ) {
			yield return null;

			float _diff = Time.time - _start_time;
			Vector3 newPos = _bezier.GetPointAtTime(_diff * _time_value);

			// Keeps the camera at or above the ground height set through GroundMaxHeight.
			newPos.y = Mathf.Max(m_fGroundMaxHeight, newPos.y);

			m_trans.localPosition = newPos;

			// If the target is gone, the flight stops at the current position and the look
			// direction is not updated.
			if( null == m_targetTrans ) {
				yield break;
			}
			m_trans.LookAt(m_targetTrans);
			m_lastLookAtPos = m_targetTrans.position;
		
			// Ends after m_moveTime seconds of Time.time. Slow motion from the Timer therefore
			// stretches the flight in real time.
			if( _diff >= m_moveTime ) {
				yield break;
			}
		}
	}

	//------------------------------------------------------------------
	IEnumerator coUpdateMiss()
	{
		yield break;
	}

	//------------------------------------------------------------------
	IEnumerator coUpdateCollision()
	{
		float time = 0.5f;

		Vector3 velocity = new Vector3(0.05f, 0.05f, 0.05f);
		Vector3 velocity2 = new Vector3(0.05f, 0.05f, 0.05f);

		while( true ) {
			yield return null;

			if( m_currArrow == null ) {
				yield break;
			}
			if( m_currArrow.HeadTrans == null ) {
				yield break;
			}

			// The look point eases toward the arrow head with a 0.1 s smoothing time, starting
			// from the last point the flight looked at.
			m_lastLookAtPos = Vector3.SmoothDamp(m_lastLookAtPos, m_currArrow.HeadTrans.position, ref velocity, 0.1f);
			m_trans.LookAt(m_lastLookAtPos);

			time -= Time.deltaTime;

			// 카메라 회전
			if( time < 0 ) {
				Vector3 newPos = Vector3.SmoothDamp(m_trans.position, m_currArrow.HeadTrans.position + m_arrowDelta, ref velocity2, 0.5f);
				newPos.y = Mathf.Max(m_fGroundMaxHeight, newPos.y);
				m_trans.position = newPos;
			}
		}
	}


}
