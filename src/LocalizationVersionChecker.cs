/*
 * Compares the local VersionInfo term with a number fetched from UrlData's version URL, and
 * reimports the first I2 language source from Google when the remote number is higher. The object
 * survives scene loads and destroys itself once the check ends, whatever the outcome.
 */
using System;
using System.Collections;
using UnityEngine;

public class LocalizationVersionChecker : VolatileMonoSingleton<LocalizationVersionChecker>
{
	protected override void OnAwaken()
	{
		base.OnAwaken();
		UnityEngine.Object.DontDestroyOnLoad(this);
	}

	public void CheckLocalizationVersion()
	{
		// Starts at 0, so a missing or non-numeric VersionInfo term makes any positive remote
		// version trigger an import.
		int num = 0;
		string termTranslation = I2.Loc.LocalizationManager.GetTermTranslation("VersionInfo");
		int num2;
		if (!string.IsNullOrEmpty(termTranslation) && int.TryParse(termTranslation, out num2) && num2 > num)
		{
			num = num2;
		}
		base.StartCoroutine("CheckLocalization", num);
	}

	private IEnumerator CheckLocalization(int curr_version)
	{
		// A random query value makes each request URL unique, so a cached old version is not
		// returned.
		string _path = string.Format("{0}?t={1}", UrlData.GetLocalVersionUrl(), new System.Random().Next());
		using (WWW _www = new WWW(_path))
		{
			while (_www != null && !_www.isDone)
			{
				yield return null;
			}
			int _version_info;
			if (string.IsNullOrEmpty(_www.error) && int.TryParse(_www.text, out _version_info) && curr_version < _version_info)
			{
				I2.Loc.LocalizationManager.Sources[0].Import_Google(true);
			}
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
