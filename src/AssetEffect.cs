/*
 * Drives every ParticleSystem under its GameObject, found once on the first Init. It also makes
 * the base lifetime timer last at least as long as the longest particle start lifetime, so a
 * pooled instance is not freed while it is still emitting.
 */
using UnityEngine;

public class AssetEffect : BaseEffect
{
	bool m_isAwaken = false;
	ParticleSystem [] m_particles;

	/// <summary>
	/// awake는 creat직후 설정 되기전에 뭔가 담기 때문에 별도로 호출 해준다.
	/// </summary>
	void Awaken()
	{
		if(m_isAwaken) return; // 필요 없. 생성시 한번만 체크했지만, 혹시 모를 중복 방지용으로 해둔것

		m_isAwaken = true;

		m_particles = GetComponentsInChildren<ParticleSystem>();
	}

	public override void Init(EffectManager.Type type, float life_time)
	{
		Awaken();
		float lifetime = 0f;
		if(m_particles != null)
		{
			for (int i = 0, max = m_particles.Length; i < max; i++)
			{
				// Example: children with start lifetimes 1.2 and 2.5 and a life_time of 2 give
				// 2.5. With no children the passed value is kept.
				lifetime = Mathf.Max(m_particles [i].startLifetime, lifetime);
			}
		}
		life_time = Mathf.Max(lifetime, life_time);
		base.Init(type, life_time);
	}

	public override void Init(string filename, float life_time)
	{
		Awaken();
		float lifetime = 0f;
		if(m_particles != null)
		{
			for (int i = 0, max = m_particles.Length; i < max; i++)
			{
				lifetime = Mathf.Max(m_particles [i].startLifetime, lifetime);
			}
		}
		life_time = Mathf.Max(lifetime, life_time);
		base.Init(filename, life_time);
	}

	public override void Clear()
	{
		if (m_particles != null)
		{
			for (int i = 0, max = m_particles.Length; i < max; i++)
			{
				m_particles[i].Clear();
			}
		}
		base.Clear();
	}

	protected override void OnPlay()
	{
		if (m_particles != null)
		{
			for (int i = 0, max = m_particles.Length; i < max; i++)
			{
				// Rewinding to zero before Play makes a reused instance start again from its
				// beginning.
				m_particles[i].time = 0;
				m_particles[i].Play();
			}
		}
	}
}
