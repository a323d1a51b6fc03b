using System.IO;

/// <summary>
/// One line of the asset list (.av): "filename,revision,localpath,downloadpath". filename is the
/// bundle name the game asks for, localpath is under StreamingAssets, downloadpath under the asset
/// URL.
/// </summary>
public class AssetVersionData
{
	public string	filename;
	public int		revision;
	public string	localpath;
	public string	downloadpath;

	/// <summary>
	/// Returns null for a line that is not four comma-separated fields with a numeric revision.
	/// </summary>
	public static AssetVersionData GetData(string line) {
		string[] cells = line.Split(',');
		int revision;
		if (cells.Length != 4 || !int.TryParse(cells[1], out revision)) {
			return null;
		}
		return new AssetVersionData { filename = cells[0].Trim(), revision = revision, localpath = cells[2].Trim(), downloadpath = cells[3].Trim() };
	}

	/// <summary>
	/// From an asset_list.txt entry: the bundle name is the key's file name without extension.
	/// </summary>
	public static AssetVersionData GetData(string key, string path, int revision) {
		string localpath = key.Replace("\\", "/");
		return new AssetVersionData { filename = Path.GetFileNameWithoutExtension(localpath), revision = revision, localpath = localpath, downloadpath = path };
	}

	public static string Serialize(AssetVersionData data) {
		return string.Format("{0},{1},{2},{3}", data.filename, data.revision, data.localpath, data.downloadpath);
	}
}
