/*
 * A shot camera that takes its settings from the game camera and turns toward the target every
 * frame until a hit. After the hit it narrows its field of view until it reaches m_minFov2nd. On
 * does nothing while the intro camera is shown. The coroutines are started and stopped by name, so
 * Off stops both of them.
 */
using UnityEngine;
using System.Collections;

public class FovCamera : IGameCamera
{
	[SerializeField] private float m_decValue2nd		= 30.0f;
	[SerializeField] private float m_dev2Value2nd		= 40.0f;
	[SerializeField] private float m_minFov2nd			= 7.0f;

	private Camera		m_camera;

	private Transform	m_trans;
	private Transform	m_targetTrans;

	//------------------------------------------------------------------
	void Awake()
	{
		m_camera = GetComponent<Camera>();
		m_trans = transform;
	}

	//------------------------------------------------------------------
	override public void On(long id, CommonDefines.FireType fireType, float fVelocity, Transform targetTrans, Vector3 startPos, Vector3 destPos, Vector3 nearTargetPos, bool use_slow_cam, bool is_enough_far)
	{
		if( Singleton<GlobalData>.Instance.show_intro_camera ) {
			return;
		}
		
		m_camera.enabled = true;

		m_targetTrans = targetTrans;

		StartCoroutine("coUpdate");

		// Camera.CopyFrom also copies the game camera's transform, so tracking starts from the
		// game camera's view; coUpdate yields first, so its first LookAt comes after this copy.
		m_camera.CopyFrom(VolatileMonoSingleton<ShooterManager>.Instance_noneCreate.GameCamera);
	}

	//------------------------------------------------------------------
	override public void Off()
	{
		m_camera.enabled = false;

		StopCoroutine("coUpdate");
		StopCoroutine("coUpdate2");
	}

	override public void OnMiss()
	{ 
	}

	//------------------------------------------------------------------
	override public void OnCollision(TargetObject target, ArrowObject arrow)
	{
		// Target tracking stops, so the zoom runs with the camera's direction held fixed.
		StopCoroutine("coUpdate");
		StartCoroutine("coUpdate2");
	}

	//------------------------------------------------------------------
	override public Camera GetCamera()
	{
		return m_camera;
	}

	//------------------------------------------------------------------
	IEnumerator coUpdate()
	{
		while( true ) {
			yield return null;
			m_trans.LookAt(m_targetTrans);
		}
	}

	//------------------------------------------------------------------
	IEnumerator coUpdate2()
	{
		// The zoom speed grows each frame. Example at 60 fps with the defaults: speed becomes 30 +
		// 40 × 0.0167 ≈ 30.67, and the field of view drops by about 0.51 degrees that frame.
		float fov = m_decValue2nd;
		while( true ) {

			yield return null;
			fov += m_dev2Value2nd * Time.deltaTime;
			m_camera.fieldOfView -= fov * Time.deltaTime;
			// Clamps to the minimum and ends, so the field of view never goes below m_minFov2nd.
			if( m_minFov2nd >= m_camera.fieldOfView ) {
				m_camera.fieldOfView = m_minFov2nd;
				break;
			}
		}
	}


}
