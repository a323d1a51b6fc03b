/*
 * Waits about 0.2 seconds of frame time and then loads the Splash scene exactly once. Start
 * initializes haptics, sets a 60 fps target and enables multi-touch.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;

public class GalnevexBiScript : MonoBehaviour {

	[SerializeField]
	private Animation anim;

	private bool m_isChangeScene = false;
	float m_delay = 0.2f;

	// Use this for initialization
	void Start () 
	{
		Singleton<HapticManager>.Instance.Init();
		
		Application.targetFrameRate = 60;
		Input.multiTouchEnabled = true;
	}
	
	// Update is called once per frame
	void LateUpdate ()
	{	
		m_delay -= Time.deltaTime;
		if(0f < m_delay)
		{
			return;
		}
		// The flag stops the scene load from repeating on later frames.
		if ( !m_isChangeScene )
		{
			m_isChangeScene = true;
			NextSplashScene();
		}
	}
	
	void NextSplashScene ()
	{
		SceneManager.LoadScene("Splash");
	}
}
