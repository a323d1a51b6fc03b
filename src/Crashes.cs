/*
 * Writes each stored crash report's time and text to FileLog, then clears them so the next Log
 * call writes only new reports.
 */
using UnityEngine;

public class Crashes : MonoSingleton<Crashes>
{
	public void Log()
	{
		var reports = CrashReport.reports;
		foreach (var r in reports)
		{
			var logMs = string.Format("IOS Crash Time:{0}, \t {1}", r.time, r.text);
			Singleton<FileLog>.Instance.WriteLog(logMs);
		}
		CrashReport.RemoveAll();
	}
};
