// object 로딩. 
public class AssetLoaderAni {
	private string m_filename;
	
	private delegateAniLoading m_callbackObject;
	
	#region Data 
	/// <summary>
	/// Clear runs first, so one loader holds one pending animation request, cancelled later with
	/// the stored name and callback.
	/// </summary>
	public void GetData(string name, delegateAniLoading callback, int save_type = 0) {
		Clear();
		
		m_filename = name;
		m_callbackObject = callback;
		MonoSingleton<ResourceManager>.Instance.LoadAni(name, save_type, m_callbackObject);
	}
	
	public void Clear() {
		if (string.IsNullOrEmpty(m_filename))	return;
		
		MonoSingleton<ResourceManager>.Instance.CancelReserve<delegateAniLoading>(m_filename, m_callbackObject);
		m_filename = null;
	}
	#endregion	
}
