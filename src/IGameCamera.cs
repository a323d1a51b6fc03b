/*
 * Base for the shot cameras. A controller calls On at fire time, OnCollision or OnMiss for the
 * outcome, and Off to disable the camera. Subclasses clamp their height to the ground value set
 * through GroundMaxHeight.
 */
using UnityEngine;

public abstract class IGameCamera : MonoBehaviour
{
	protected float m_fGroundMaxHeight;

	public virtual void OnModeSet() {}
	public virtual void SetShootData(ShootData shootData) {}

	public float GroundMaxHeight {
		set {
			m_fGroundMaxHeight = value;
		}
	}

	abstract public void On(long id, CommonDefines.FireType fireType, float fVelocity, Transform targetTrans, Vector3 startPos, Vector3 destPos, Vector3 nearTargetPos, bool use_slow_cam, bool is_enough_far);
	abstract public void Off();
	abstract public void OnMiss();
	abstract public void OnCollision(TargetObject target, ArrowObject arrow);

	abstract public Camera GetCamera();
}
