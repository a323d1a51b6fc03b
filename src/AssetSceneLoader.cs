/*
 * Each Load first cancels the previous reservation with ResourceManager and unloads the previous
 * scene, then requests the new one.
 */
using UnityEngine.SceneManagement;

public class AssetSceneLoader 
{
	private string m_filename;
	private delegateSceneLoading m_callbackObject;

	public AssetSceneLoader()
	{}

	public void Load(string name, delegateSceneLoading callback, bool use_async_load = true)
	{
		Clear();
		m_filename = name;
		m_callbackObject = callback;
		MonoSingleton<ResourceManager>.Instance.LoadScene(name, callback, use_async_load);
	}

	public void Clear()
	{
		// A null or empty m_filename means nothing is loaded, so there is nothing to cancel or
		// unload.
		if( string.IsNullOrEmpty(m_filename) ) {
			return;
		}
		MonoSingleton<ResourceManager>.Instance.CancelReserve<delegateSceneLoading>(m_filename, m_callbackObject);
		SceneManager.UnloadScene(m_filename);
		m_callbackObject = null;
		m_filename = null;
	}
}
