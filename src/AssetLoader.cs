// object 로딩. 
public class AssetLoader {
	private string m_filename;
	
	private delegateGameObjectLoading m_callbackObject;
	
	#region Data 
	/// <summary>
	/// Clear runs first, so one loader tracks one pending request; name and callback are kept so
	/// that cancelling uses the same pair.
	/// </summary>
	public void GetData(ResourceManager.ObjType type, string name, delegateGameObjectLoading callback, int save_type = 0, int arg = 0) {
		Clear();
		
		m_filename = name;
		m_callbackObject = callback;
		MonoSingleton<ResourceManager>.Instance.GetGameObject(type, name, m_callbackObject, save_type, arg);
	}
	
	public void Clear() {
		if (string.IsNullOrEmpty(m_filename))	return;
		
		MonoSingleton<ResourceManager>.Instance.CancelReserve<delegateGameObjectLoading>(m_filename, m_callbackObject);
		m_filename = null;
	}
	#endregion
}
