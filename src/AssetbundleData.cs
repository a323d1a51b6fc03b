using UnityEngine;

/// <summary>
/// A bundle ResourceManager keeps open; saveFlag bit 1 keeps it for the session (preload), bit 2
/// for the match.
/// </summary>
public class AssetbundleData
{
	public AssetBundle	bundle;
	public int			revision;
	public int			saveFlag;

	public void Clear(bool unload_all_loaded_objects) {
		if (bundle != null) {
			bundle.Unload(unload_all_loaded_objects);
		}
		bundle = null;
	}
}
