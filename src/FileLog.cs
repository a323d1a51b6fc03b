using System.IO;
using UnityEngine;

/// <summary>
/// Appends lines to a log file in the app's persistent data folder.
/// </summary>
public class FileLog
{
    public void WriteLog(string log)
    {
        File.AppendAllText(Path.Combine(Application.persistentDataPath, "log.txt"), log + "\n");
    }
};
