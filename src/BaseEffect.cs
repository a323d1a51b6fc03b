/*
 * Pooled visual effect. Init files it under the shared root set by SetRoot and hides it, Play
 * shows it at a position or on a target, and Clear hides it again under the root. A play at a
 * position with a positive lifetime schedules IvkLifeEnd, which hands the instance to
 * EffectManager.Free. Subclasses add their own start through OnPlay.
 */
using UnityEngine;

public class BaseEffect : MonoBehaviour
{
	EffectManager.Type m_type;
	GameObject m_objSelf;
	Transform m_trans;

	float m_fLifeTime;
	string m_filename;

	static Transform s_transRoot;

	public static void SetRoot(Transform trans) { s_transRoot = trans; }

	//property
	public EffectManager.Type Type{get { return m_type; }}
	public string Name { get { return m_filename; } }

	public virtual void Init(EffectManager.Type type, float life_time)
	{
		m_type = type;

		m_objSelf = gameObject;
		m_trans = transform;

		m_fLifeTime = life_time;
		m_filename = null;

		// SetRoot must run before Init; with no root set, the effect is parented to the scene
		// root.
		m_trans.parent = s_transRoot;

		m_objSelf.SetActive(false);
	}

	public virtual void Init(string filename, float life_time)
	{
		// Effects made from a file name carry Type.Max as their type, and effects made from a type
		// have a null Name.
		m_type = EffectManager.Type.Max;

		m_objSelf = gameObject;
		m_trans = transform;

		m_fLifeTime = life_time;
		m_filename = filename;

		m_trans.parent = s_transRoot;

		m_objSelf.SetActive(false);
	}

	public virtual void Clear() 
	{
		CancelInvoke("IvkLifeEnd");

		//@ parent에 부모가 있다면 바로 앞으로 빼준다.
		//@ setactive false를 먼저 하고 하면, 문제가 생긴다.
		if(s_transRoot != m_trans.parent)
			m_trans.parent = s_transRoot;
		m_objSelf.SetActive(false);	
	}

	/// <summary>
	/// effect 위치에서 effect play한다.
	/// </summary>
	/// <param name="pos"></param>
	public virtual void Play(Vector3 pos) 
	{ 
		m_objSelf.SetActive(true);
		m_trans.position = pos;

		OnPlay();

		if (m_fLifeTime > 0f)
		{
			// A lifetime of zero or less starts no timer, so the effect is never released by this
			// path.
			Invoke("IvkLifeEnd", m_fLifeTime);
		}
	}

	void IvkLifeEnd()
	{
		if(VolatileMonoSingleton<EffectManager>.Instance_noneCreate != null)
			VolatileMonoSingleton<EffectManager>.Instance_noneCreate.Free(this);
	}

	/// <summary>
	/// TransTarget에 부착하여 effect play한다. 
	/// </summary>
	/// <param name="transTarget"></param>
	public virtual void Play(Transform transTarget) 
	{ 
		m_objSelf.SetActive(true); 
		m_trans.parent = transTarget;
		m_trans.localPosition = Vector3.zero;
		m_trans.localRotation = Quaternion.identity;

		// A play attached to a target never starts the lifetime timer, so only an explicit Clear
		// or release ends it.
		OnPlay();
	}

	protected virtual void OnPlay() {}
}
