using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A downloaded bundle waiting to be loaded: the resources asked of it, each with its type, and
/// the callbacks that get them. A scene bundle holds delegateSceneLoading callbacks only.
/// </summary>
public class ProcessData
{
	public AssetBundle		assetBundle;
	public string			bundleName;
	public string			sourceBundleName;
	public bool				useAsyncLoad;
	public List<KeyValuePair<string, Type>>	listResNames = new List<KeyValuePair<string, Type>>();

	private List<KeyValuePair<string, Delegate>>	m_listCallbacks = new List<KeyValuePair<string, Delegate>>();
	private bool			m_isScene;

	public static ProcessData GetEmpty(string bundle_name, string source_bundle_name, string file_name, bool use_async_load) {
		return new ProcessData { bundleName = bundle_name, sourceBundleName = source_bundle_name, useAsyncLoad = use_async_load };
	}

	/// <summary>
	/// The callback's type gives the resource's type, also when there is no callback (a pooled load).
	/// </summary>
	public void AddCallback<T>(T callback, string res_name) {
		Type type = typeof(T) == typeof(delegateImageLoading) ? typeof(Texture2D)
			: typeof(T) == typeof(delegateGameObjectLoading) ? typeof(GameObject)
			: typeof(T) == typeof(delegateSoundLoading) ? typeof(AudioClip)
			: typeof(T) == typeof(delegateAniLoading) ? typeof(AnimationClip)
			: typeof(T) == typeof(delegateAtlasLoading) ? typeof(UIAtlas) : null;
		m_isScene |= typeof(T) == typeof(delegateSceneLoading);
		if (type != null && !listResNames.Exists(r => r.Key == res_name && r.Value == type)) {
			listResNames.Add(new KeyValuePair<string, Type>(res_name, type));
		}
		if (callback is Delegate dlg) {
			m_listCallbacks.Add(new KeyValuePair<string, Delegate>(res_name, dlg));
		}
	}

	public void CancelCallback(object callback) {
		m_listCallbacks.RemoveAll(r => r.Value.Equals(callback));
	}

	public bool IsExistDelegate() {
		return m_listCallbacks.Count > 0;
	}

	public bool IsSceneAsset() {
		return m_isScene;
	}

	public void SetData(AssetBundle bundle) {
		assetBundle = bundle;
	}

	/// <summary>
	/// Releases the bundle once its resources are out (or the load is dropped).
	/// </summary>
	public void ClearBundle() {
		if (assetBundle != null) {
			assetBundle.Unload(false);
		}
		assetBundle = null;
	}

	/// <summary>
	/// Hands the loaded resource to the callbacks asked for it, as the cached path of ResourceManager
	/// does: objects, sounds and clips as named instances, textures shared, atlases from their prefab.
	/// A scene runs every callback, with an empty name.
	/// </summary>
	public void Execute(string res_name, UnityEngine.Object loaded) {
		foreach (var pair in m_listCallbacks.ToArray()) {
			if (pair.Key != res_name && !m_isScene) {
				continue;
			}
			switch (pair.Value) {
			case delegateImageLoading image:
				image(false, loaded as Texture2D);
				break;
			case delegateGameObjectLoading obj:
				obj(false, Instance(loaded, res_name) as GameObject);
				break;
			case delegateSoundLoading sound:
				sound(Instance(loaded, res_name) as AudioClip);
				break;
			case delegateAniLoading ani:
				ani(Instance(loaded, res_name) as AnimationClip);
				break;
			case delegateAtlasLoading atlas:
				atlas(loaded is GameObject go ? go.GetComponent<UIAtlas>() : null);
				break;
			case delegateSceneLoading scene:
				scene();
				break;
			}
		}
	}

	private static UnityEngine.Object Instance(UnityEngine.Object loaded, string res_name) {
		if (loaded == null) {
			return null;
		}
		UnityEngine.Object instance = UnityEngine.Object.Instantiate(loaded);
		instance.name = res_name;
		return instance;
	}
}
