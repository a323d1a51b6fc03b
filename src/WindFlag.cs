/*
 * Every 0.1 to 0.3 seconds, pushes the cloth with the current wind. External acceleration is the
 * wind scaled by 10, and random acceleration on z is twice that scaled x.
 */
using UnityEngine;
using System.Collections;

public class WindFlag : MonoBehaviour 
{
	public Cloth cloth;

	void Start()
	{
		StartCoroutine(coEffectOnWind());
	}

	IEnumerator coEffectOnWind()
	{
		const float REV_WIND_FORCE = 10.0f;

		Vector3 windForce = Vector3.zero;

		while (true) 
		{
			windForce = Singleton<WindManager>.Instance.GetActivatedWind(VolatileMonoSingleton<InGameManager>.Instance_noneCreate.GetEnvWindRate()) * REV_WIND_FORCE;

			Vector3 externalAcceleration = cloth.externalAcceleration;
			Vector3 randomAcceleration = Vector3.zero;
	
			externalAcceleration = windForce;
			// Example: a wind x of 0.5 gives an external x of 5 and a random z of 10.
			randomAcceleration.z = windForce.x * 2;
            cloth.externalAcceleration = externalAcceleration;
            cloth.randomAcceleration = randomAcceleration;
			yield return new WaitForSeconds(Random.Range(0.1f,0.3f));

		}
	}

}
