/// <summary>
/// A bundle waiting in ResourceManager's download queue.
/// </summary>
public class DownloadData
{
	public string	bundleName;
	public string	bundlePath;
	public int		order;
	public int		saveFlag;
	public int		revision;

	public static DownloadData GetEmpty(string bundle_name, string bundle_path, int order, int save_type, int revision) {
		return new DownloadData { bundleName = bundle_name, bundlePath = bundle_path, order = order, saveFlag = save_type, revision = revision };
	}
}
