// object 로딩. 
public class AssetLoaderSound {
	private string m_filename;
	
	private delegateSoundLoading m_callbackObject;
	
	#region Data 
	/// <summary>
	/// Clear runs first, so one loader tracks one sound request, cancelled later using the stored
	/// name and callback.
	/// </summary>
	public void GetData(string name, delegateSoundLoading callback, int save_type = 0) {
		Clear();
		
		m_filename = name;
		m_callbackObject = callback;
		MonoSingleton<ResourceManager>.Instance.LoadSound(name, save_type, m_callbackObject);
	}
	
	public void Clear() {
		if (string.IsNullOrEmpty(m_filename))	return;
		
		MonoSingleton<ResourceManager>.Instance.CancelReserve<delegateSoundLoading>(m_filename, m_callbackObject);
		m_filename = null;
	}
	#endregion
}
