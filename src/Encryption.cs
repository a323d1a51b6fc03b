using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// Splits the table archive into one stream per table. The archive is UTF-8 text: a line "[Name]"
/// starts the table Name, the lines after it hold its cells in StreamComposer's format (rows end
/// with ';') and are joined without their line breaks; lines starting with "//" are notes. The
/// archive is not enciphered, so the password is not used.
/// </summary>
public static class Encryption
{
	public const string FILE_EXTENTION = ".tbl";

	public static Dictionary<string, MemoryStream> ProcessDecryption(string filePath, string password)
	{
		return ProcessDecryption(File.ReadAllBytes(filePath), password);
	}

	public static Dictionary<string, MemoryStream> ProcessDecryption(byte[] data, string password)
	{
		Dictionary<string, StringBuilder> tables = new Dictionary<string, StringBuilder>();
		StringBuilder current = null;
		foreach (string raw in Encoding.UTF8.GetString(data).Split('\n'))
		{
			string line = raw.TrimEnd('\r');
			if (line.StartsWith("[") && line.EndsWith("]"))
			{
				current = new StringBuilder();
				tables[line.Substring(1, line.Length - 2)] = current;
			}
			else if (current != null && line.Length > 0 && !line.StartsWith("//"))
			{
				current.Append(line);
			}
		}

		Dictionary<string, MemoryStream> streams = new Dictionary<string, MemoryStream>();
		foreach (KeyValuePair<string, StringBuilder> table in tables)
		{
			streams.Add(table.Key, new MemoryStream(Encoding.UTF8.GetBytes(table.Value.ToString())));
		}
		return streams;
	}
}
