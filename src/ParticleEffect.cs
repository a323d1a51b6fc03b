/*
 * Extends the lifetime, clears and restarts particles in the same way as the child-scanning
 * effect. It works only on the ParticleSystem array assigned in the inspector, so systems not
 * listed there are left alone.
 */
using UnityEngine;

public class ParticleEffect : BaseEffect
{
	[SerializeField] ParticleSystem[] particle; 

	public override void Init(EffectManager.Type type, float life_time)
	{
		float lifetime = 0f;
		for (int i = 0, max = particle.Length; i < max; i++)
		{
			// The lifetime becomes the larger of life_time and the longest start lifetime; an
			// empty array leaves life_time as passed.
			lifetime = Mathf.Max(particle[i].startLifetime, lifetime);
		}

		life_time = Mathf.Max(lifetime, life_time);

		base.Init(type, life_time);
	}

	public override void Init(string filename, float life_time)
	{
		float lifetime = 0f;
		for (int i = 0, max = particle.Length; i < max; i++)
		{
			lifetime = Mathf.Max(particle[i].startLifetime, lifetime);
		}

		life_time = Mathf.Max(lifetime, life_time);

		base.Init(filename, life_time);
	}

	public override void Clear()
	{
		for (int i = 0, max = particle.Length; i < max; i++)
		{
			particle[i].Clear();
		}

		base.Clear();
	}

	protected override void OnPlay()
	{
		for (int i = 0, max = particle.Length; i < max; i++)
		{
			particle[i].time = 0;
			particle[i].Play();
		}
	}
}
