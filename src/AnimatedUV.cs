/*
 * Scrolls a UITexture's UV rectangle vertically every frame by m_speed per second, starting from
 * its initial rect.
 */
using UnityEngine;

public class AnimatedUV : MonoBehaviour 
{
	[SerializeField] UITexture m_uiTex;

    private Rect m_uvRect;

	[SerializeField] float m_speed	= -1;

	void Start()
	{
		m_uvRect = m_uiTex.uvRect;
	}

	void Update()
	{
		m_uvRect.y += Time.deltaTime * m_speed;
		m_uiTex.uvRect = m_uvRect;
	}
}
