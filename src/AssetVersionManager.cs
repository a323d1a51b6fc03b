/*
 * Builds the version file for one platform and revision, and reads such files back.
 * MakeAssetVersionData reads the asset list and loads the previous version file through Load. It
 * carries over entries that are not newer, creates the rest, writes them all sorted by revision,
 * and returns the created names through patchlist.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class AssetVersionManager 
{
	#region CONSTANTS

	public static string FILE_EXTENTION = ".av";
	public const string ASSETLIST_FILENAME = "asset_list.txt";
	#endregion

	public enum PlatformType
	{
		AOS,
		IOS,
		
		MAX
	}

	/// <summary>
	/// Returns null only for null input. Otherwise, lines that GetData rejects are skipped, and for
	/// a repeated filename the first line wins.
	/// </summary>
	public static Dictionary<string, AssetVersionData> Load(byte[] data)
	{
		if ( data == null )
			return null;
		
		Dictionary<string, AssetVersionData> retDic = null;
		
		using( MemoryStream stream = new MemoryStream(data) )
		{
			using( StreamReader reader = new StreamReader(stream) )
			{
				retDic = new Dictionary<string, AssetVersionData>();

				while ( true )
				{
					string str = reader.ReadLine();
					if ( str == null )
						break;

					AssetVersionData version = AssetVersionData.GetData(str);
					if ( version == null )
						continue;

					if ( retDic.ContainsKey(version.filename) == true )
						continue;

					retDic.Add(version.filename, version);
				}
			}
		}
		
		return retDic;
	}

	/// <summary>
	/// Each line is name,revision, and a line without a comma gets -1. A missing file gives an
	/// empty dictionary, which makes MakeAssetVersionData return false. A repeated name or a
	/// non-numeric revision throws.
	/// </summary>
	private static Dictionary<string, int> LoadRevisionFromAssetList(string file_path)
	{
		Dictionary<string, int> retDic = new Dictionary<string, int>();
		
		if ( !File.Exists(file_path) ) 
		{
			return retDic;
		}

		using (FileStream fileStream = new FileStream(file_path, FileMode.Open))
		{
			using( StreamReader streamReader = new StreamReader(fileStream) ) 
			{
				while( true )
				{
					string line = streamReader.ReadLine();
					if ( line == null )
					   break;

					string[] obiguity = line.Split(','); 
					if ( obiguity.Length > 1 )
						 retDic.Add( obiguity[0] , int.Parse( obiguity[1] ) );
					else
						 retDic.Add( obiguity[0], -1);
				}
			}
		}
		
		return retDic;
	}

	public static bool MakeAssetVersionData(int platform_type, string source_path, string output_path, int target_revision, string prevVersionFullPath, ref string[] patchlist)
	{
		Dictionary<string, int> dicRevision = LoadRevisionFromAssetList(Path.Combine(source_path, ASSETLIST_FILENAME));
		if ( dicRevision.Count == 0 )
		{
			return false;
		}
		Dictionary<string, AssetVersionData> dicPrevVersions = null;
		if ( File.Exists(prevVersionFullPath) ) {
			using( FileStream stream = new FileStream(prevVersionFullPath, FileMode.Open) )
			{
				byte[] tmpData = new byte[stream.Length];
				stream.Read(tmpData, 0, tmpData.Length);
				dicPrevVersions = Load(tmpData);			
			}
		}

		AssetVersionData newvData;

		string filePath = string.Empty;
		switch( platform_type )
		{
			// Formats in two passes: "{0}" is passed in as text, so a placeholder survives for the
			// file name. For example, revision 12 gives Asset/AOS/12/{0}, which later becomes
			// Asset/AOS/12/hero.bundle. Any other platform value leaves the path empty and the
			// method returns false.
			case (int)PlatformType.AOS: filePath = string.Format("Asset/AOS/{0}/{1}"    , target_revision, "{0}"); break;
			case (int)PlatformType.IOS: filePath = string.Format("Asset/IOS/{0}/{1}"   , target_revision, "{0}"); break;
		}

		if ( string.IsNullOrEmpty(filePath) )
			return false;


		List<AssetVersionData> newVersions = new List<AssetVersionData>();
		List<string> updatedFilenames = new List<string>();

		foreach (KeyValuePair<string,int> kvp in dicRevision) 
		{
			string itemKey = kvp.Key;
			int itemValue = kvp.Value;

			string filename = Path.GetFileName(itemKey);
			// Previous entries are matched by file name without extension. A listed revision at or
			// below the previous one (5 against 5) reuses the old entry and stays out of
			// patchlist, while 6 against 5 is rebuilt.
			if ( dicPrevVersions != null && dicPrevVersions.ContainsKey( Path.GetFileNameWithoutExtension(itemKey)) ) 
			{
				AssetVersionData prevVersion = dicPrevVersions[Path.GetFileNameWithoutExtension(itemKey)];
				if ( itemValue <= prevVersion.revision ) 
				{
					newVersions.Add(prevVersion);
					continue;
				}
			}

			newvData = AssetVersionData.GetData(itemKey, string.Format(filePath, filename), itemValue);

			newVersions.Add(newvData);
			updatedFilenames.Add(itemKey.Replace("\\","/"));
		}

		newVersions.Sort((AssetVersionData left, AssetVersionData right) => {
			return left.revision.CompareTo(right.revision);
		});

		try 
		{
			string filefullPath = Path.GetFullPath(Path.Combine(output_path, string.Format("{0}{1}", target_revision, FILE_EXTENTION)));
			using( FileStream fileStream = new FileStream(filefullPath, FileMode.Create ) )
			{
				using( StreamWriter streamWriter = new StreamWriter(fileStream) )
				{
					int cnt = newVersions.Count;
					for ( int i = 0; i < cnt; ++ i)
					{
						string strLine = AssetVersionData.Serialize( newVersions[i] );
						streamWriter.WriteLine(strLine);
					}
				}
				
			}

			// Assigned only after the whole file is written, so on a write failure patchlist keeps
			// its old value.
			patchlist = updatedFilenames.ToArray();
		}
		catch
		{
			return false;
		}


		return true;
	}



}
