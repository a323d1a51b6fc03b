// 아틀라스 로딩.
public class AssetLoaderAtlas {
	private string m_filename;
	
	private delegateAtlasLoading m_callbackObject;
	
	#region Data 
	/// <summary>
	/// Clear runs first, so only the latest atlas request is pending and can be cancelled with the
	/// stored name and callback.
	/// </summary>
	public void GetData(string name, delegateAtlasLoading callback, int save_type = 0) {
		Clear();
		
		m_filename = name;
		m_callbackObject = callback;
		MonoSingleton<ResourceManager>.Instance.LoadAtlas(name, save_type, m_callbackObject, false);
	}
	
	public void Clear() {
		if (string.IsNullOrEmpty(m_filename))	return;
		
		MonoSingleton<ResourceManager>.Instance.CancelReserve<delegateAtlasLoading>(m_filename, m_callbackObject);
		m_filename = null;
	}
	#endregion
}
