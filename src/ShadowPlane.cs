/*
 * When Initialize is called, finds the ground with a downward raycast and places a shadow-plane
 * prefab on it. Each frame after that, the plane follows the animated child, or the object itself,
 * horizontally while staying at the ground height sampled at that time.
 */
using UnityEngine;

public class ShadowPlane : MonoBehaviour {

	RaycastHit m_rayhit;
	GameObject m_obShadow = null;
	Transform m_obTransform = null;
	
	void Awake()
	{
	}
	
	// Use this for initialization
	void Start ()
	{
	}
	
	public void Initialize()
	{
		// The ray starts 100 units above and 4 units forward of the object, so it reaches the
		// ground from above even when the object stands on it.
		Ray ray = new Ray(transform.position + Vector3.up*100.0f + Vector3.forward*4, Vector3.down);
		if (Physics.Raycast(ray, out m_rayhit, 10000))
		{
			//Create Shadowplane
			m_obShadow = Instantiate(Resources.Load("Prefab/ShadowPlane")) as GameObject;
			if( m_obShadow != null )
			{
				m_obTransform = transform;
				var animation = gameObject.GetComponentInChildren<Animation>();
				if(animation != null)
				{
					m_obTransform = animation.transform;
				}

				m_obShadow.transform.parent = m_obTransform.transform;
				m_obShadow.transform.position = m_rayhit.point + Vector3.up * 0.01f;
				m_obShadow.name = "ShadowPlane";
			}
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if( m_obShadow != null )
		{
			Vector3 position = m_obTransform.position;
			// The height comes from the single hit taken in Initialize and is never sampled again;
			// 0.02 lifts the plane just above that surface.
			position.y = m_rayhit.point.y + 0.02f;
			m_obShadow.transform.position = position;
		}
	}
}
