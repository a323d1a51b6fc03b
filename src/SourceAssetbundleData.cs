using UnityEngine;

/// <summary>
/// A source bundle that "source@res" bundles depend on, with the count of loads that used it.
/// </summary>
public class SourceAssetbundleData
{
	public AssetBundle	bundle;
	public int			revision;
	public int			referenceCount;

	public void Clear(bool unload_all_loaded_objects) {
		if (bundle != null) {
			bundle.Unload(unload_all_loaded_objects);
		}
		bundle = null;
		referenceCount = 0;
	}
}
