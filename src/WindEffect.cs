/*
 * Every frame, sets the x velocity of each live particle in the child particle systems to twice
 * the x of the current wind vector, and leaves y and z as emitted.
 */
using UnityEngine;
using System.Collections;

public class WindEffect : MonoBehaviour 
{
	const float REV_WIND_FORCE = 2.0f;

	private ParticleSystem[] windParticles;

	private void Awake()
	{
		// Get Child
		windParticles = transform.gameObject.GetComponentsInChildren<ParticleSystem>();
	}

	private void Start()
	{
		StartCoroutine("coEffectOnWind");
	}

	IEnumerator coEffectOnWind()
	{
		Vector3 tVelocity = Vector3.zero;
		Vector3 windForce = Vector3.zero;
		int windParticlesCount = windParticles.Length;

		while (true)
		{
			yield return null;

			windForce = Singleton<WindManager>.Instance.GetActivatedWind(VolatileMonoSingleton<InGameManager>.Instance_noneCreate.GetEnvWindRate());

			// Apply Particles
			int i = 0;
			while (i < windParticlesCount)
			{
				ParticleSystem windParticle = windParticles[i];

				// A new array sized to the current count is allocated for each system every frame.
				// SetParticles writes back only as many particles as GetParticles filled.
				ParticleSystem.Particle[] particles = new ParticleSystem.Particle[windParticle.particleCount];
				int particleCount = windParticle.GetParticles(particles);

				int iCnt = 0;
				while (iCnt < particleCount)
				{
					tVelocity = particles[iCnt].velocity;
					// Example: a wind x of 1.5 gives each particle an x velocity of 3, replacing
					// its own x rather than adding to it.
					tVelocity.x = windForce.x * REV_WIND_FORCE;
					particles[iCnt].velocity = tVelocity;
					iCnt++;
				}

				windParticle.SetParticles(particles, particleCount);

				i++;
			}
		}
	}
}
