/*
 * Loads game assets from asset bundles through two queues and hands them to callbacks, with
 * Resources defaults and an object pool around that. A request name is split into bundle, resource
 * and optional base bundle. ProcessLoad queues the bundle for download, and DownloadAssetbundle
 * fetches one bundle at a time and keeps it according to its save flag. AddLoadData then passes
 * the bundle to LoadAssets, which extracts the requested resources one bundle at a time and runs
 * the registered callbacks. Bundles with a nonzero save flag stay in memory, so GetLoadedData can
 * serve later requests synchronously, and bit 2 of that flag also copies each loaded resource into
 * the pool. AddDownloadList only queues bundles whose revision is known, so LoadAssetList must
 * supply the version lists before Initialize for the preload to take effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ResourceManager : MonoSingleton<ResourceManager>
{
	/// <summary>
	/// Selects which default asset GetDefaultObjectName maps to and, in GetImage, whether loading
	/// is synchronous; most members, Max included, have no case there and so resolve to no default.
	/// </summary>
	public enum ObjType
	{
		None = 0,

		Background,
		BgIcon,

		Target,
		TargetAnimation,
		TargetIcon,

		Bow,
		BowSkin,
		Crosshair,
		CrosshairSkin,
		Arm,
		ArmSkin,
		Arrow,
		ArrowSkin,

		ItemIcons,
		EnvSound,
		EnvParticle,
		CtrlAni,
		EffSound,
		EffObject,

		EmoticonSound,
		
		NationalFlag,
		Profile,

		ArrowAlternative,

		Max,
	}

	/// <summary>
	/// Tells LoadDefault whether a default name is loaded as a Texture2D or a GameObject; None
	/// means the type has no default and nothing is loaded.
	/// </summary>
	private enum DefaultDataType
	{
		None = 0,
		Texture,
		GameObject,
	}
	
	/// <summary>
	/// Cached transform of the manager; FreeObject parents idle pool instances under it, so they
	/// persist with the manager across scene loads.
	/// </summary>
	private Transform							m_trans = null;
	

	#region asset bundle
	
	/// <summary>
	/// The bundle DownloadAssetbundle is fetching; while it is non-null SetNextDownload starts
	/// nothing, so only one download runs at a time.
	/// </summary>
	private DownloadData							m_activatedDownloadData = null;
	/// <summary>
	/// The request whose resources LoadAssetbundle is extracting; LoadAssets sets it and resets it
	/// to null when the load queue drains, and CancelReserve also clears it.
	/// </summary>
	private ProcessData								m_activatedLoadData = null;
	/// <summary>
	/// Version list from LoadAssetList(false), keyed by bundle name; once present it alone supplies
	/// every bundle's current revision, overriding the attached list.
	/// </summary>
	private Dictionary<string, AssetVersionData>	m_dicAssetData = null;
	/// <summary>
	/// Version list for bundles shipped in streaming assets; a bundle is read locally only when its
	/// revision here equals the current revision.
	/// </summary>
	private Dictionary<string, AssetVersionData>	m_dicAttachedAssetData = null;
	
	// 呼び出していないが読み込まれたアセットバンドルリスト
	private Dictionary<string, AssetbundleData>	m_dicLoadedAssetBundles = new Dictionary<string, AssetbundleData>();

	// 参照アセットバンドルに対するデータ管理用
	private Dictionary<string, SourceAssetbundleData> m_dicSourceAssetBundles = new Dictionary<string, SourceAssetbundleData>();
	
	/// <summary>
	/// FIFO of bundles awaiting download, deduplicated by bundle name in AddDownloadList; a failed
	/// download is appended again at the back.
	/// </summary>
	private List<DownloadData>						m_listBundlesToDownload = new List<DownloadData>();
	/// <summary>
	/// Per-bundle requests holding callbacks and resource names to extract; an entry goes when
	/// LoadAssetbundle finishes that bundle or CancelReserve drops its last callback.
	/// </summary>
	private Dictionary<string, ProcessData>			m_dicCallbackData = new Dictionary<string, ProcessData>();
	/// <summary>
	/// Requests whose bundle is in memory and waiting for LoadAssets to extract its resources.
	/// </summary>
	private List<ProcessData>						m_listBundlesToLoad = new List<ProcessData>();

	#endregion asset bundle
	
	#region default data

	/// <summary>
	/// ReserveObject loads this for every reserved target; GetBundleNames splits it at '#' into
	/// bundle "etc2" and resource "X".
	/// </summary>
	public static string						TEAMEFFECT_RES_NAME = "Etc2#X";

	/// <summary>
	/// Textures loaded from Resources by LoadDefault, keyed by Resources path such as
	/// "Default/none"; GetImage returns these when a bundle asset is not in memory yet.
	/// </summary>
	private Dictionary<string, Texture2D>		m_dicDefaultDataTex = new Dictionary<string, Texture2D>();
	/// <summary>
	/// Default prefabs keyed the same way; GetDefaultObject hands out instances of them, never the
	/// stored prefab.
	/// </summary>
	private Dictionary<string, GameObject>		m_dicDefaultDataGameObject = new Dictionary<string, GameObject>();

	#endregion default data

	#region pool object

	/// <summary>
	/// Source assets copied in by AddPoolObject when a bundle loads with save bit 2; keys are the
	/// resource name only, so equal names from different bundles share an entry and the first one
	/// stored stays.
	/// </summary>
	private Dictionary<string, GameObject>		m_dicDataObj = new Dictionary<string, GameObject>();
	private Dictionary<string, AnimationClip>	m_dicDataAni = new Dictionary<string, AnimationClip>();
	private Dictionary<string, AudioClip>		m_dicDataSnd = new Dictionary<string, AudioClip>();
	private Dictionary<string, Texture2D>		m_dicDataTex = new Dictionary<string, Texture2D>();
	
	/// <summary>
	/// Idle GameObject instances returned through FreeObject, per resource name; a queue exists
	/// only after GetPoolObject has been called for that name.
	/// </summary>
	private Dictionary<string, Queue<GameObject>> m_dicPoolObj = new Dictionary<string, Queue<GameObject>>();

	#endregion pool object


	// ========================================================================
	// interfaces.

	protected override void OnAwake() {
		// DontDestroyOnLoad on the component keeps its GameObject, and the pooled instances
		// parented under it, alive across scene changes.
		base.OnAwake();
		DontDestroyOnLoad(this);

		// transのキャッシュ
		m_trans = transform;
	}

	/// <summary>
	/// Sets the cache limits, loads the Resources defaults and queues the preload list; LoadDefault
	/// uses Dictionary.Add, so running this twice without Clear in between throws on the first
	/// repeated name.
	/// </summary>
	public void Initialize() {
		InitDownloadEnvs();

		LoadDefaultData();

		PreloadAssetData();
	}

	/// <summary>
	/// Dropping both version lists means later requests find no revision and queue nothing until
	/// LoadAssetList runs again. ClearIngameAssets runs before ClearAssets so bit-2 bundles and
	/// base bundles go first, then ClearAssets stops the coroutines and clears the rest; the pools
	/// are left as they are.
	/// </summary>
	public void Clear() {
		if (m_dicAttachedAssetData != null) {
			m_dicAttachedAssetData.Clear();
			m_dicAttachedAssetData = null;
		}
		if (m_dicAssetData != null) {
			m_dicAssetData.Clear();
			m_dicAssetData = null;
		}

		ClearDefaultData();

		ClearIngameAssets();
		ClearAssets();
	}

	/// <summary>
	/// Queues every bundle a field needs with save type 2 and no callback, so each bundle stays in
	/// memory until ClearIngameAssets and each resource lands in the pool for GetPoolObject.
	/// Returns the field shape's ResourceName, or null when the shape row is missing, in which case
	/// no environment assets are queued.
	/// </summary>
	public string	ReserveIngameObjects(int seed, TableHeader.TableHeader_FieldData data, bool use_async = true) {
		//--ランダムジェネレーター(生成時用)
		RandomGenerator gen = new RandomGenerator();
		gen.Init(seed, 5);
		
		List<TableHeader.TableHeader_RoundFactorGroup> data_group = Singleton<TableManager>.Instance.GetRoundsFactors(data.RoundFactorGroupID);
		if (data_group != null) {
			for (int i0 = 0, i1 = data_group.Count; i0 < i1; ++i0) {
				// The seeded generator and the group index go into each GetTargetIDs call; a group
				// that yields no ids is skipped.
				List<int> target_ids = Singleton<TableManager>.Instance.GetTargetIDs(data_group[i0].TargetGroupID, gen, i0);
				if (target_ids == null) {
					continue;
				}

				for (int j0 = 0, j1 = target_ids.Count; j0 < j1; ++j0) {
					TableHeader.TableHeader_TargetData target = TableManager.GetData<TableHeader.TableHeader_TargetData>(TableManager.TableType.TargetData, target_ids[j0]);
					if (target == null) {
						continue;
					}
					ReserveObject(target, use_async);
				}
			}
		}

		TableHeader.TableHeader_FieldShapeData shape_data = TableManager.GetData<TableHeader.TableHeader_FieldShapeData>(TableManager.TableType.FieldShapeData, data.FieldShapeID);
		if (shape_data != null) {
			// 環境オブジェクト
			if (CommonDefines.IsEmptyString(shape_data.EnvParticleName) == false) {
				// Comma-separated, e.g. "fogA,rainB" queues two bundles; an empty entry from a
				// trailing comma fails GetBundleNames and is skipped there.
				string[] particle_name = shape_data.EnvParticleName.Split(','); 
				if (particle_name != null && particle_name.Length > 0) {
					for (int i0 = 0, i1 = particle_name.Length; i0 < i1; ++i0) {
						LoadGameObject(particle_name[i0], 2, null, use_async);
					}
				}
			}
			// 環境音
			if (CommonDefines.IsEmptyString(shape_data.EnvSoundName) == false) {
				// Unlike target sounds, EnvSoundName is passed whole and not split on commas.
				LoadSound(shape_data.EnvSoundName, 2, null);
			}

			return shape_data.ResourceName;
		}
		return null;
	}
	/// <summary>
	/// Queues one target's control animation, effect prefabs, effect sounds, the shared team effect
	/// and the shape prefab, all with save type 2; a missing effect or shape row only skips its own
	/// part.
	/// </summary>
	private void			ReserveObject(TableHeader.TableHeader_TargetData data, bool use_async) {
		// 制御用アニメーション
		// 的の色指定ロジック等で使用するので、基本的には指定ファイルは入っている
		if (CommonDefines.IsEmptyString(data.CtrlAniFileName) == false) {
			LoadAni(data.CtrlAniFileName, 2, null);
		}

		// 的の演出
		TableHeader.TableHeader_TargetEffectData effect = TableManager.GetData<TableHeader.TableHeader_TargetEffectData>(TableManager.TableType.TargetEffectData, data.TargetEffectID);
		if (effect != null) {
			if (CommonDefines.IsEmptyString(effect.ActivateEffName) == false) {
				LoadGameObject(effect.ActivateEffName, 2, null, use_async); 
			}
			
			if (CommonDefines.IsEmptyString(effect.DeathEffName) == false) {
				LoadGameObject(effect.DeathEffName, 2, null, use_async); 
			}
			
			if (CommonDefines.IsEmptyString(effect.HitEffName) == false) {
				LoadGameObject(effect.HitEffName, 2, null, use_async); 
			}

			ReserveSoundData(effect.ActivateSoundName);
			ReserveSoundData(effect.DeathSoundName);
			ReserveSoundData(effect.HitBaseSoundName);
			ReserveSoundData(effect.HitSoundName);
		}
		
		// Repeat calls for later targets find this bundle already queued or loaded and do not
		// start a second download.
		LoadGameObject(TEAMEFFECT_RES_NAME, 2, null, use_async);
		
		// 的の形状
		TableHeader.TableHeader_TargetShapeData shape = TableManager.GetData<TableHeader.TableHeader_TargetShapeData>(TableManager.TableType.TargetShapeData, data.ShapeID);
		if (shape != null) {
			LoadGameObject(shape.ResourceName, 2, null, use_async);
		}
	}
	/// <summary>
	/// Queues each non-blank name of a comma-separated sound list with save type 2; null or empty
	/// input queues nothing.
	/// </summary>
	private void		ReserveSoundData(string data) {
		if (string.IsNullOrEmpty(data)) {
			return;
		}
		
		string[] target_param = data.Split(',');
		for (int i0 = 0, i1 = target_param.Length; i0 < i1; ++i0) {
			if (CommonDefines.IsEmptyString(target_param[i0])) {
				continue;
			}
			LoadSound(target_param[i0], 2, null);
		}
	}
	
	/// <summary>
	/// "Spain" gives "flag#spain", which GetBundleNames splits into bundle "flag" and resource
	/// "spain".
	/// </summary>
	public static string	GetFlagResName(string country_name) {
		// "flag#" + 国名 : 国別旗アイコンのアトラス名取得
		string res_name = string.Format("flag#{0}", country_name);
		return res_name.ToLower();
	}

	/// <summary>
	/// GetBundleNames turns this into bundle "emoticon" and resource "Emoticon".
	/// </summary>
	public static string GetEmoticonAtlasName() {
		return "Emoticon#Emoticon";
	}

	/// <summary>
	/// Not lowercased here, but GetBundleNames lowercases the bundle part, giving bundle
	/// "targettype" with the target name as resource.
	/// </summary>
	public static string	GetTargetTypeIconName(string target_name) {
		return string.Format("TargetType#{0}", target_name);
	}
	

	#region download env.

	//キャッシュの基本設定
	private void InitDownloadEnvs() {
		Caching.compressionEnabled = true;
		Caching.maximumAvailableDiskSpace = 200 * 1024 * 1024;
	}

	#endregion download env.



	#region defualt data

	/// <summary>
	/// GetDefaultObjectName casts the ItemIcons arguments to Enum_EquipType and the Profile
	/// arguments to DefaultProfileType to pick each Resources path.
	/// </summary>
	private void LoadDefaultData() {
		LoadDefault(ObjType.Bow);
		LoadDefault(ObjType.Arrow);
		LoadDefault(ObjType.Arm);
		LoadDefault(ObjType.Crosshair);
		LoadDefault(ObjType.ArrowAlternative);
		LoadDefault(ObjType.NationalFlag);

		LoadDefault(ObjType.ItemIcons, 1);
		LoadDefault(ObjType.ItemIcons, 2);
		LoadDefault(ObjType.ItemIcons, 3);
		LoadDefault(ObjType.ItemIcons, 4);
		LoadDefault(ObjType.Profile, 0);
		LoadDefault(ObjType.Profile, 1);
		LoadDefault(ObjType.Profile, 2);
	}
	
	private void ClearDefaultData() {
		m_dicDefaultDataGameObject.Clear();
		m_dicDefaultDataTex.Clear();
	}

	/// <summary>
	/// A Resources entry that fails to load is skipped, so later lookups for that default return
	/// null; a name already stored makes Add throw.
	/// </summary>
	private void LoadDefault(ObjType type, int arg = 0) {
		string name;
		DefaultDataType dat_type = GetDefaultObjectName(type, arg, out name);
		switch (dat_type)
		{
		case DefaultDataType.GameObject:
			GameObject obj = Resources.Load<GameObject>(name);
			if (obj == null) {
				break;
			}
			m_dicDefaultDataGameObject.Add(name, obj);
			break;

		case DefaultDataType.Texture:
			Texture2D tex = Resources.Load<Texture2D>(name);
			if (tex == null) {
				break;
			}
			m_dicDefaultDataTex.Add(name, tex);
			break;
		}
	}

	/// <summary>
	/// For an AI player the table image name X is looked up as "Default/X" among the textures
	/// already loaded as defaults. A miss, or any non-AI player, falls back to Profile argument 0.
	/// </summary>
	public Texture2D GetDefaultProfileImg(string name, bool is_ai) {
		if (is_ai) {
			string img_name = Singleton<TableManager>.Instance.GetAIProfileImgName(name);
			if (!string.IsNullOrEmpty(img_name)) {
				img_name = string.Format("Default/{0}", img_name);
				if (m_dicDefaultDataTex.ContainsKey(img_name)) {
					return m_dicDefaultDataTex[img_name];
				}
			}
		}
		return GetDefaultImage(ObjType.Profile, 0);
	}

	/// <summary>
	/// Returns the shared stored texture; null when the type has no texture default or it failed to
	/// load.
	/// </summary>
	public Texture2D GetDefaultImage(ObjType type, int arg) {
		string name;
		GetDefaultObjectName(type, arg, out name);
		if (string.IsNullOrEmpty(name)) {
			return null;
		}
		if (!m_dicDefaultDataTex.ContainsKey(name)) {
			return null;
		}
		return m_dicDefaultDataTex[name];
	}

	/// <summary>
	/// Each call instantiates a fresh copy the caller owns; null when the type has no prefab
	/// default.
	/// </summary>
	public GameObject GetDefaultObject(ObjType type, int arg) {
		string name;
		GetDefaultObjectName(type, arg, out name);
		if (string.IsNullOrEmpty(name)) {
			return null;
		}
		if (!m_dicDefaultDataGameObject.ContainsKey(name)) {
			return null;
		}

		GameObject obj = GameObject.Instantiate(m_dicDefaultDataGameObject[name]) as GameObject;
		return obj;
	}

	#endregion defualt data



	#region Asset Data


	// アセットデータ読み込み処理
	public void LoadAssetList(bool is_attached, byte[] data) {
		// Each call replaces the whole list for that side, so entries from an earlier call on the
		// same side are gone.
		if (is_attached) {
			m_dicAttachedAssetData = AssetVersionManager.Load(data);
		}
		else {
			m_dicAssetData = AssetVersionManager.Load(data);
		}
	}
	// パスが添付用(ローカル)かどうか
	private bool	IsLoadFromAttached(string bundle_name) {
		// A bundle listed in the attached list at an older revision than the current one is
		// fetched remotely instead.
		int cur_version = GetAssetRevision(bundle_name);
		if ((m_dicAttachedAssetData != null) &&
		    (m_dicAttachedAssetData.ContainsKey(bundle_name)) &&
		    (m_dicAttachedAssetData[bundle_name].revision == cur_version)) {
			return true;
		}
		return false;
	}
	// アセットのバージョンを取得
	private int		GetAssetRevision(string bundle_name) {
		// -1 marks an unknown bundle; once the downloaded list exists it is the only one
		// consulted, even for names only the attached list has.
		int ver = -1;
		Dictionary<string, AssetVersionData> dic = (m_dicAssetData != null) ? m_dicAssetData : m_dicAttachedAssetData;
		if (dic != null && dic.ContainsKey(bundle_name)) {
			ver = dic[bundle_name].revision;
		}
		return ver;
	}
	/// <summary>
	/// アセットの情報を取得
	/// </summary>
	/// <returns>情報アリ：AssetDataInfo / 情報ナシ：null</returns>
	private AssetVersionData	GetVersionData(string bundle_name) {
		// Chooses its list the same way as GetAssetRevision, so the row returned belongs to the
		// revision used for the download.
		int ver = GetAssetRevision(bundle_name);
		if (ver < 0) {
			return null;
		}
		Dictionary<string, AssetVersionData> dic = (m_dicAssetData != null) ? m_dicAssetData : m_dicAttachedAssetData;
		if (dic != null && dic.ContainsKey(bundle_name)) {
			return dic[bundle_name];
		}
		return null;
	}
	
	#endregion Asset Data

	/// <summary>
	/// Queues each comma-separated name from the Resources text asset with save type 1 and no base
	/// bundle, so these bundles survive ClearIngameAssets; the names skip GetBundleNames and are
	/// used exactly as written, without lowercasing.
	/// </summary>
	private void PreloadAssetData() {
		TextAsset asset = Resources.Load("preloadasset") as TextAsset;
		if (asset != null) {
			string[] asset_names = asset.text.Split(',');
			for (int i0 = 0, i1 = asset_names.Length; i0 < i1; ++i0) {
				ProcessLoad(asset_names[i0], null, 1);
			}
		}
	}
	
	/// <summary>
	/// Clears bit 2 of each kept bundle's save flag and releases those left at 0, so a bundle saved
	/// with 3 survives with 1 while one saved with 2 goes. After each removal the enumerator is
	/// taken afresh, because a Dictionary enumerator throws once its dictionary changes;
	/// re-clearing the bit on entries already visited changes nothing. Every base bundle is then
	/// cleared whatever its reference count.
	/// </summary>
	public void ClearIngameAssets() {
		//--参照アセットバンドルをキャッシュデータから剥がし、使われていないアセットバンドルがあれば破棄
		var data = m_dicLoadedAssetBundles.GetEnumerator();
		while (data.MoveNext()) {
			AssetbundleData bundle_data = data.Current.Value;
			//--ビットを反転、該当フラグを削除
			bundle_data.saveFlag &= ~2;
			
			if(bundle_data.saveFlag == 0) {
				bundle_data.Clear(false);
				
				m_dicLoadedAssetBundles.Remove(data.Current.Key);
				//--エラーになるので、変更のあったイテレータを取り直し
				data = m_dicLoadedAssetBundles.GetEnumerator();
			}
		}

		foreach (var src_data in m_dicSourceAssetBundles) {
			src_data.Value.Clear(false);
		}
		m_dicSourceAssetBundles.Clear();
	}

	/// <summary>
	/// Stopping by name works because these coroutines are started with the string overload.
	/// ClearBundle runs on each request still queued or active before the lists are emptied, then
	/// Clear(false) runs on every kept bundle.
	/// </summary>
	public void ClearAssets() {
		//--ダウンロード停止
		StopCoroutine("DownloadAssetbundle");
		m_listBundlesToDownload.Clear();
		m_activatedDownloadData = null;

		//--ロード停止
		StopCoroutine("LoadAssets");
		StopCoroutine("LoadAssetbundle");
		foreach (var data_pair in m_dicCallbackData) {
			// Only requests still waiting in the load queue match here; the active one is handled
			// just below.
			ProcessData data = m_listBundlesToLoad.Find(r => r == data_pair.Value);
			if (data != null) {
				data.ClearBundle();
			}
		}
		m_dicCallbackData.Clear();
		m_listBundlesToLoad.Clear();
		if (m_activatedLoadData != null) {
			m_activatedLoadData.ClearBundle();
			m_activatedLoadData = null;
		}

		foreach (var data in m_dicLoadedAssetBundles) {
			data.Value.Clear(false);
		}
		m_dicLoadedAssetBundles.Clear();
	}

	/// <summary>
	/// Unmatched types give None with a null name; an unmatched argument for ItemIcons or Profile
	/// gives Texture with a null name, which the Get methods treat as no default.
	/// </summary>
	private DefaultDataType GetDefaultObjectName(ObjType type, int arg, out string name) {
		DefaultDataType result = DefaultDataType.None;
		name = null;

		switch (type) {
		case ObjType.NationalFlag:
		{
			name = "Default/none";
			result = DefaultDataType.Texture;
			break;
		}
			
		case ObjType.ItemIcons:
		{
			result = DefaultDataType.Texture;
			switch ((TableHeader.Enum_EquipType)arg) {
			case TableHeader.Enum_EquipType.Arm:
				name = "Default/IconArmBig";
				break;
				
			case TableHeader.Enum_EquipType.Arrow:
				name = "Default/IconArrowBig";
				break;
				
			case TableHeader.Enum_EquipType.Bow:
				name = "Default/IconBowBig";
				break;
				
			case TableHeader.Enum_EquipType.Crosshair:
				name = "Default/IconScopeBig";
				break;

			}
			break;
		}

		case ObjType.Arm:
		{
			result = DefaultDataType.GameObject;
			name = "Default/arm";
			break;
		}
			
		case ObjType.Arrow:
		{
			result = DefaultDataType.GameObject;
			name = "Default/arrow";
			break;
		}
			
		case ObjType.Bow:
		{
			result = DefaultDataType.GameObject;
			name = "Default/bow";
			break;
		}
			
		case ObjType.Crosshair:
		{
			result = DefaultDataType.GameObject;
			name = "Default/aim";
			break;
		}

		case ObjType.ArrowAlternative:
		{
			result = DefaultDataType.GameObject;
			name = "Default/Change_arrow";
			break;
		}
			
		case ObjType.Profile:
		{
			result = DefaultDataType.Texture;
			switch ((CommonDefines.DefaultProfileType)arg) {
			case CommonDefines.DefaultProfileType.Normal:
				name = "Default/ProfileDefault";
				break;

			case CommonDefines.DefaultProfileType.Facebook_Man:
				name = "Default/tem_00";
				break;
				
			case CommonDefines.DefaultProfileType.Facebook_Woman:
				name = "Default/tem_01";
				break;
				
			}
			break;
		}
		}
		return result;
	}

	
	/// <summary>
	/// A request entry is made only with a callback or with bit 2 of save_type, because only then
	/// must resources be pulled out after download; otherwise the bundle is just downloaded and
	/// kept or dropped by its flag. EqualityComparer is used because T is an unconstrained delegate
	/// type.
	/// </summary>
	private void AddToDownload<T>(T callback, string file_name, int save_type, bool use_async_load) {
		// 読み込みデータチェック
		string bundle_name;
		string res_name;
		string base_bundle_name;
		bool result = GetBundleNames(file_name, out bundle_name, out res_name, out base_bundle_name);
		if (!result) {
			return;
		}

		//--制御用データ作成
		if (!EqualityComparer<T>.Default.Equals(default(T), callback) ||	// callback ??
		    ((save_type & 0x0002) > 0)) { // bool save ?
			if (m_dicCallbackData.ContainsKey(bundle_name) == false) {
				m_dicCallbackData.Add(bundle_name, ProcessData.GetEmpty(bundle_name, base_bundle_name, file_name, use_async_load));
			}
			//--コールバック追加
			m_dicCallbackData[bundle_name].AddCallback(callback, res_name);
		}

		//--ロード処理
		ProcessLoad(bundle_name, base_bundle_name, save_type);
	}
	/// <summary>
	/// The base bundle is handled first, so it enters the download queue ahead of the bundle that
	/// depends on it; a base entry at a revision other than the current one is cleared and fetched
	/// again. A kept bundle at the current revision skips the download and goes straight to
	/// loading; one at an older revision is removed from the list and downloaded again.
	/// </summary>
	private void	ProcessLoad(string bundle_name, string base_bundle_name, int save_type) {
		if (string.IsNullOrEmpty(bundle_name)) {
			return;
		}

		//--参照アセットバンドルの登録処理
		if (string.IsNullOrEmpty(base_bundle_name) == false) {
			int src_ver = GetAssetRevision(base_bundle_name);
			if (m_dicSourceAssetBundles.ContainsKey(base_bundle_name) &&
			    src_ver != m_dicSourceAssetBundles[base_bundle_name].revision) {
				m_dicSourceAssetBundles[base_bundle_name].Clear(true);
				m_dicSourceAssetBundles.Remove(base_bundle_name);
			}

			bool listed = false;
			if (!m_dicSourceAssetBundles.ContainsKey(base_bundle_name) || m_dicSourceAssetBundles[base_bundle_name].bundle == null) {
				listed = AddDownloadList(base_bundle_name, 0);
			}
			// The base entry is recorded only when a download was newly queued; its bundle stays
			// null until SaveAssetbundle fills it.
			if (listed && !m_dicSourceAssetBundles.ContainsKey(base_bundle_name)) {
				m_dicSourceAssetBundles.Add(base_bundle_name, new SourceAssetbundleData {
					referenceCount = 0,
					revision = src_ver,
					bundle = null,
				});
			}
		}

		//--DL
		if (m_dicLoadedAssetBundles.ContainsKey(bundle_name)) {
			// キャッシュデータと最新のリビジョンが違っていたら、キャッシュのデータは使わない
			int ver = GetAssetRevision(bundle_name);
			if ( ver == m_dicLoadedAssetBundles[bundle_name].revision ) {
				AddLoadData( m_dicLoadedAssetBundles[bundle_name].bundle, bundle_name );
				return;
			}
			else {
				m_dicLoadedAssetBundles.Remove( bundle_name );
			}
		}
		
		AddDownloadList(bundle_name, save_type);
		SetNextDownload();
	}
	/// <summary>
	/// Returns true only when a new entry is queued. A bundle already queued or downloading only
	/// gains the extra save bits: queued with 1 and then requested with 2, it ends with 3. A bundle
	/// already in the load stage is not fetched again, and an unknown path or revision also returns
	/// false.
	/// </summary>
	private bool	AddDownloadList(string bundle_name, int save_type) {
		//--キューになければDLリストに追加
		DownloadData data = m_listBundlesToDownload.Find(r => r.bundleName == bundle_name);
		if (data != null) {
			data.saveFlag |= save_type;
			return false;
		}

		if (m_activatedLoadData != null && m_activatedLoadData.bundleName == bundle_name) {
			// 読み込もうとしてるファイルと同じならDLしない
			return false;
		}

		if (m_listBundlesToLoad.Exists(r => r.bundleName == bundle_name)) {
			// DL直後の読み込もうとしてるファイルと同じならDLしない
			return false;
		}

		if (m_activatedDownloadData != null && m_activatedDownloadData.bundleName == bundle_name) {
			// 今落としている物と同一だったらDLを中止
			m_activatedDownloadData.saveFlag |= save_type;
			return false;
		}

		//--データチェック
		string bundle_path = GetBundlePath(bundle_name);
		if (string.IsNullOrEmpty(bundle_path)) {
			return false;
		}
		int ver = GetAssetRevision(bundle_name);
		if (ver < 0) {
			return false;
		}
		
		//--登録
		data = DownloadData.GetEmpty(bundle_name, bundle_path, m_listBundlesToDownload.Count + 1, save_type, ver);
		m_listBundlesToDownload.Add(data);
		return true;
	}
	private string	GetBundlePath(string bundle_name) {
		AssetVersionData data = GetVersionData(bundle_name);
		if (data == null) {
            return null;
		}
				
		string path;
		// A local path appends the file path directly to the streaming-assets folder; a remote
		// path joins the asset URL and download path with a slash.
		if (IsLoadFromAttached(bundle_name)) {
			path = string.Format("{0}{1}", CommonDefines.GetStreamingAssetResourceFolder(),
			                     data.localpath);
		}
		else {
			path = string.Format("{0}/{1}", Singleton<VersionManager>.Instance.GetAssetURL(),
			                     data.downloadpath);
		}
		return path;
	}
	/// <summary>
	/// With '@' the whole lowercased name is the bundle and the part before '@' the base bundle:
	/// "Base@Icon" gives bundle "base@icon", base "base" and resource "Icon". With '#' only the
	/// part before it is the bundle, so "Bow#Red" gives bundle "bow" and resource "Red". Otherwise
	/// the name is both, lowercased for the bundle. Resource names keep their case, and the method
	/// returns false when either part is empty, as with "Bow#".
	/// </summary>
	private bool	GetBundleNames(string name, out string bundle_name, out string res_name, out string base_bundle_name) {
		base_bundle_name = null;
		
		if (name.Contains("@")) {
			string[] dat = name.Split('@');
			bundle_name = name.ToLower();
			base_bundle_name = dat[0].ToLower();
			res_name = dat[1];
		} else if (name.Contains("#")) {
			string[] dat = name.Split('#');
			bundle_name = dat[0].ToLower();
			res_name = dat[1];
		} else {
			bundle_name = name.ToLower();
			res_name = name;
		}

		if (string.IsNullOrEmpty(bundle_name) || string.IsNullOrEmpty(res_name)) {
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// DownloadAssetbundle calls back here when it ends, so the queue drains one bundle at a time
	/// in FIFO order.
	/// </summary>
	private void	SetNextDownload() {
		//--うちにない or キューに積まれているものがないので、次を取得しない
		if (m_activatedDownloadData != null) {
			return;
		}
		if (m_listBundlesToDownload.Count == 0) {
			return;
		}

		m_activatedDownloadData = m_listBundlesToDownload[0];
		m_listBundlesToDownload.RemoveAt(0);
		StartCoroutine("DownloadAssetbundle");
	}
	
	/// <summary>
	/// When a request exists, the bundle is attached to it and queued for extraction unless the
	/// request is already active or queued. Without a request, the bundle is unloaded unless it is
	/// kept as a loaded or base bundle.
	/// </summary>
	private void	AddLoadData(AssetBundle bundle, string bundle_name) {
		//--bundleの読み込み処理があるなら、ロード停止
		//--ESC抜けすると、_dicCallbackData[bundle_name]が無し
		if (m_dicCallbackData.ContainsKey(bundle_name)) {
			ProcessData data = m_dicCallbackData[bundle_name];
			if (m_activatedLoadData != data && !m_listBundlesToLoad.Contains(data)) {
				//--breakするので、dataの登録は後
				data.SetData(bundle);
				//--ロードバンドルチェック
				m_listBundlesToLoad.Add(data);
			}
		} else if (m_dicLoadedAssetBundles.ContainsKey(bundle_name) == false && m_dicSourceAssetBundles.ContainsKey(bundle_name) == false && bundle != null) {
			// キャッシュになくて、書き込み予定もない場合の破棄
			bundle.Unload(false);
		}
		
		SetNextLoad();
	}
	
	/// <summary>
	/// StartCoroutine runs LoadAssets up to its first yield at once, so m_activatedLoadData is
	/// already set when this returns and a second call starts nothing.
	/// </summary>
	private void	SetNextLoad() {
		//--破棄や、使うものはDLキューに積まれているので、キューに新たなバンドルがない限り処理をしない
		if (m_activatedLoadData != null) {
			return;
		}
		if (m_listBundlesToLoad.Count == 0) {
			return;
		}
		
		//--コルーチンは高々一つ
		StartCoroutine("LoadAssets");
	}
	/// <summary>
	/// Type 0, used for base bundles, keeps nothing in the loaded list; for an existing entry the
	/// flag is replaced, not merged. A waiting base-bundle entry with no bundle yet receives this
	/// one.
	/// </summary>
	private void	SaveAssetbundle(int type, string bundle_name, AssetBundle ab, int ver) {
		// 保存方法決定
		if (type > 0) {
			if (m_dicLoadedAssetBundles.ContainsKey(bundle_name) == false) {
				AssetbundleData add_data = new AssetbundleData {
					bundle = ab,
					revision = ver,
					saveFlag = type,
				};
				m_dicLoadedAssetBundles.Add(bundle_name, add_data);
			}
			else {
				// 同名のバンドルが入っている場合はフラグのみ差し替え
				m_dicLoadedAssetBundles[bundle_name].saveFlag = type;
			}
		}

		// 参照アセットバンドルの登録
		SourceAssetbundleData data;
		if (m_dicSourceAssetBundles.TryGetValue(bundle_name, out data) && data.bundle == null) {
			data.bundle = ab;
		}
	}

	/// <summary>
	/// The revision serves as the cache version, so a new revision forces a fresh download while
	/// the same revision is read from the local cache. On success the bundle is saved before
	/// AddLoadData so that AddLoadData sees it as kept; on error the entry goes to the back of the
	/// queue and is retried after the rest.
	/// </summary>
	private IEnumerator DownloadAssetbundle() {
		// 最初にキャッシュシステムの準備が整っていることを確かめる
		while(!Caching.ready) {
			yield return null;
		}

		using(WWW www = WWW.LoadFromCacheOrDownload(m_activatedDownloadData.bundlePath,
		                                            m_activatedDownloadData.revision)) {
			www.threadPriority = ThreadPriority.High;
			
			while(!www.isDone) {
				yield return null;
			}
			
			// DLエラーチェック
			if(string.IsNullOrEmpty(www.error)) {
				Caching.MarkAsUsed(m_activatedDownloadData.bundlePath, m_activatedDownloadData.revision);

				string bundle_name = m_activatedDownloadData.bundleName;
				//--メモリ解放優先で保存(キャッシュデータに入っているため、メモリに乗る)
				SaveAssetbundle(m_activatedDownloadData.saveFlag, bundle_name, www.assetBundle, m_activatedDownloadData.revision);
				
				AddLoadData(www.assetBundle, bundle_name);
			} else {
				m_listBundlesToDownload.Add(m_activatedDownloadData);
			}

			m_activatedDownloadData = null;
			SetNextDownload();
		}
	}
 
	/// <summary>
	/// Waits for each LoadAssetbundle to finish before taking the next request; requests added
	/// meanwhile are picked up by the same loop.
	/// </summary>
	private IEnumerator LoadAssets() {
		while (m_listBundlesToLoad.Count > 0) {
			m_activatedLoadData = m_listBundlesToLoad[0];
			m_listBundlesToLoad.RemoveAt(0);

			yield return StartCoroutine("LoadAssetbundle");
		}
		m_activatedLoadData = null;
	}

	/// <summary>
	/// A bundle missing from the kept list is cleared once its resources are out. The request entry
	/// is removed at the end, so a later request for the same bundle starts a new entry.
	/// </summary>
	private IEnumerator LoadAssetbundle() {
		AssetBundle _target = m_activatedLoadData.assetBundle;
		if (_target != null) {
			//--参照アセットバンドルの参照カウントアップ
			if (string.IsNullOrEmpty(m_activatedLoadData.sourceBundleName) == false &&
			    m_dicSourceAssetBundles.ContainsKey(m_activatedLoadData.sourceBundleName)) {
				SourceAssetbundleData _src_data = m_dicSourceAssetBundles[m_activatedLoadData.sourceBundleName];
				if (_src_data.bundle != null) {
					_src_data.referenceCount ++;
				}
			}

			if (m_activatedLoadData.IsSceneAsset() == false) {
				// With no kept entry, _flag stays 0 and _unload stays true.
				int _flag = 0;
				bool _unload = true;
				if (m_dicLoadedAssetBundles.ContainsKey(m_activatedLoadData.bundleName)) {
					_flag = m_dicLoadedAssetBundles[m_activatedLoadData.bundleName].saveFlag;
					_unload = false;
				}

				// Count is re-read on every pass, so resource names added to this request during
				// an async wait are loaded too.
				for (int _exec_count = 0; m_activatedLoadData.listResNames.Count > _exec_count; ++_exec_count) {
					var _target_data = m_activatedLoadData.listResNames[_exec_count];
					string _res_name = _target_data.Key;
					Type _target_type = _target_data.Value;
					string _res_file_name = _res_name;
					// Atlases are stored as prefabs, so "Emoticon" is requested as
					// "Emoticon.prefab" of type GameObject, while callbacks still get the original
					// name.
					if(_target_type == typeof(UIAtlas)) {
						_res_file_name = string.Format("{0}.prefab", _res_name);
						_target_type = typeof(GameObject);
					}
					UnityEngine.Object _loaded = null;
					if (m_activatedLoadData.useAsyncLoad) {
						var _req = _target.LoadAssetAsync(_res_file_name, _target_type);
						yield return new WaitWhile( () => !_req.isDone );
						
						_loaded = _req.asset;
					}
					else {
						_loaded = _target.LoadAsset(_res_file_name, _target_type);
					}
					// No callback runs for a resource the bundle does not contain.
					if (_loaded == null) {
						//	リソースなし。
						continue;
					}

					//	ロード完了時呼び出し
					m_activatedLoadData.Execute(_res_name, _loaded);
					// With bit 2 the loaded asset is also stored so that GetPoolObject can serve
					// it.
					if ((_flag & 2) > 0) {
						AddPoolObject(_res_name, _loaded);
					}
				}
								
				//--平行ロードさせへんで
				if (_unload) {
					m_activatedLoadData.ClearBundle();
				}
			} else {
				// シーンの読み込みはAssetBundle.LoadAssetでは行ず、Application.LoadLevelで行う。
				string[] _scenes = _target.GetAllScenePaths();
				// Only the first scene in the bundle is loaded, additively, by its file name
				// without extension.
				string _scene_name = Path.GetFileNameWithoutExtension(_scenes[0]);
				if (m_activatedLoadData.useAsyncLoad) {
					var _sync = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(_scene_name, UnityEngine.SceneManagement.LoadSceneMode.Additive);
					while (_sync.isDone == false) {
						yield return null;
					}
					yield return null;
				}
				else {
					UnityEngine.SceneManagement.SceneManager.LoadScene(_scene_name, UnityEngine.SceneManagement.LoadSceneMode.Additive);
					yield return null;
				}
				// Scene callbacks receive an empty name and no object.
				m_activatedLoadData.Execute(string.Empty, null);
			}

			m_dicCallbackData.Remove(m_activatedLoadData.bundleName);
		}
	}

	/// <summary>
	/// Looks only in kept bundles and returns null when the bundle is not kept or a named base
	/// bundle has no entry, so the caller falls back to queuing. A kept entry with a null bundle is
	/// removed; the revision is not checked here.
	/// </summary>
	private UnityEngine.Object GetLoadedData(string img_name) {
		// 読み込みデータチェック
		string bundle_name;
		string res_name;
		string base_bundle_name;
		bool result = GetBundleNames(img_name, out bundle_name, out res_name, out base_bundle_name);
		if (!result) {
			return null;
		}

		// 事前に参照アセットバンドルの読み込み処理
		if (string.IsNullOrEmpty(base_bundle_name) == false &&
		    m_dicSourceAssetBundles.ContainsKey(base_bundle_name) == false) {
            return null;
		}
		if (m_dicLoadedAssetBundles.ContainsKey(bundle_name) == false) {
			return null;
		}
        if (m_dicLoadedAssetBundles[bundle_name].bundle == null) {
            m_dicLoadedAssetBundles.Remove(bundle_name);
            return null;
        }

		UnityEngine.Object loaded = m_dicLoadedAssetBundles[bundle_name].bundle.LoadAsset(res_name);
		return loaded;
	}
	
	/// <summary>
	/// NGUIのImage系の読み込み
	/// </summary>
	public void GetImage(ObjType type, string img_name, delegateImageLoading callback, int save_type, int arg) {
		Texture2D img = GetLoadedData(img_name) as Texture2D;
		if(img != null) {
			callback(false, img);
			return;
		} else {
			// The callback runs at once with true and the default image, and is also registered to
			// run when the bundle loads; BgIcon and TargetIcon load synchronously from the bundle.
			callback(true, GetDefaultImage(type, arg));
			bool use_async_load = true;
			
			switch(type) {
			case ObjType.BgIcon:
			case ObjType.TargetIcon:
				use_async_load = false;
				break;
			}
			AddToDownload<delegateImageLoading>(callback, img_name, save_type, use_async_load);
		}
	}
	/// <summary>
	/// Unlike GetImage, a miss delivers no default; with a null callback and no bit 2, the bundle
	/// is only downloaded and kept or dropped by its flag.
	/// </summary>
	public void LoadImage(string img_name, int save_type, delegateImageLoading callback = null, bool use_async_load = true) {
		Texture2D img = GetLoadedData(img_name) as Texture2D;
		if(img != null) {
			if(callback != null) {
				callback(false, img);
			}
			return;
		} else {
			AddToDownload<delegateImageLoading>(callback, img_name, save_type, use_async_load);
		}
	}

	/// <summary>
	/// GameObjectの読み込みをキューに積む。コールバックで呼び出し
	/// </summary>
	public void GetGameObject(ObjType type, string name, delegateGameObjectLoading callback, int save_type, int arg) {
		GameObject obj = GetLoadedData(name) as GameObject;
		if(obj != null) {
			//--コルーチンを使用してませんので、instantiateの時間は掛かります
			GameObject instance = GameObject.Instantiate(obj) as GameObject;
			instance.name = name;
			callback(false, instance);
			return;
		} else {
			// The default object is a new instance as well, or null for types without one.
			callback(true, GetDefaultObject(type, arg));
			//--オブジェクト特性により、use_async_loadをfalseにできない
			bool use_async_load = true;
			AddToDownload<delegateGameObjectLoading>(callback, name, save_type, use_async_load);
		}
	}
	/// <summary>
	/// GameObjectの読み込みをキューに積む。コールバックで呼び出し
	///
	/// このメソッドは、読み込み中の画像は、読み込み完了したら呼び出される
	/// </summary>
	public void LoadGameObject(string img_name, int save_type, delegateGameObjectLoading callback = null, bool use_async_load = true) {
		GameObject obj = GetLoadedData(img_name) as GameObject;
		if(obj != null) {
			if(callback != null) {
				//--コルーチンを使用してませんので、instantiateの時間は掛かります
				GameObject instance = GameObject.Instantiate(obj) as GameObject;
				instance.name = img_name;
				callback(false, instance);
			}
			return;
		} else {
			AddToDownload<delegateGameObjectLoading>(callback, img_name, save_type, use_async_load);
		}
	}

	/// <summary>
	/// AudioClipの読み込みをキューに積む
	/// </summary>
	public void LoadSound(string img_name, int save_type, delegateSoundLoading callback = null) {
		// A hit instantiates a copy of the clip; a miss always loads synchronously from the
		// bundle.
		UnityEngine.Object loaded = GetLoadedData(img_name);
		if(loaded != null) {
			if(callback != null) {
				//--コルーチンを使用してませんので、instantiateの時間は掛かります
				UnityEngine.Object instance = GameObject.Instantiate(loaded);
				instance.name = img_name;

				// 一応キャストで判定
				callback(instance as AudioClip);
			}
			return;
		} else {
			AddToDownload<delegateSoundLoading>(callback, img_name, save_type, false);
		}
	}
	
	/// <summary>
	/// AnimationClipの読み込みをキューに積む
	/// </summary>
	public void LoadAni(string img_name, int save_type, delegateAniLoading callback = null) {
		UnityEngine.Object loaded = GetLoadedData(img_name);
		if(loaded != null) {
			if(callback != null) {
				//--コルーチンを使用してませんので、instantiateの時間は掛かります
				UnityEngine.Object instance = GameObject.Instantiate(loaded);
				instance.name = img_name;

				// 一応キャストで判定
				callback(instance as AnimationClip);
			}
			return;
		} else {
			AddToDownload<delegateAniLoading>(callback, img_name, save_type, false);
		}
	}

	/// <summary>
	/// UIAtlas用の読み込み
	/// </summary>
	public void LoadAtlas(string img_name, int save_type, delegateAtlasLoading callback = null, bool use_async_load = true) {
		// The atlas component comes from the kept prefab itself, not from an instance.
		GameObject loaded = GetLoadedData(img_name) as GameObject;
		if(loaded != null) {
			if(callback != null) {
				callback(loaded.GetComponent<UIAtlas>());
			}
			return;
		} else {
			AddToDownload<delegateAtlasLoading>(callback, img_name, save_type, use_async_load);
		}
	}
	
	/// <summary>
	/// ファイルの読み込みをキューに積む。コールバック使用可能
	/// 画面の遷移等を行うのがほとんどだと思われるので、キャッシュには扱わずに破棄する
	/// </summary>
	public void LoadScene(string img_name, delegateSceneLoading callback, bool use_async_load) {
		// 読み込みデータチェック
		string bundle_name;
		string res_name;
		string base_bundle_name;
		bool result = GetBundleNames(img_name, out bundle_name, out res_name, out base_bundle_name);
		if (!result) {
			return;
		}
		
		//--制御用データ作成
		if (callback != null) {
			if (m_dicCallbackData.ContainsKey(bundle_name) == false) {
				m_dicCallbackData.Add(bundle_name, ProcessData.GetEmpty(bundle_name, base_bundle_name, img_name, use_async_load));
			}
			//--コールバック追加
			m_dicCallbackData[bundle_name].AddCallback(callback, res_name);
		}

		//--ロード処理
		ProcessLoad(bundle_name, base_bundle_name, 2);
	}
	
	/// <summary>
	/// 予約取り消し処理
	/// </summary>
	public void CancelReserve<T>(string data_name, T callback) {
		// 読み込みデータチェック
		string bundle_name;
		string res_name;
		string base_bundle_name;
		bool result = GetBundleNames(data_name, out bundle_name, out res_name, out base_bundle_name);
		if (!result) {
			return;
		}
		
		// With no request entry only the queued download is removed. Otherwise the callback is
		// dropped, and only when none remain are the queued download, the request entry and queued
		// loads removed, with an active load stopped and the next started. A download already in
		// progress runs on, and when it ends AddLoadData finds no request and unloads the bundle
		// unless it is kept.
		DownloadData data = m_listBundlesToDownload.Find(r => r.bundleName == bundle_name);

		// ロード予定がない場合は早期break1
		if (!m_dicCallbackData.ContainsKey(bundle_name)) {
			if (data != null) {
				m_listBundlesToDownload.Remove(data);
			}
			return;
		}
		
		// ロード予定がない場合は早期break2
		var _target_data = m_dicCallbackData[bundle_name];
		_target_data.CancelCallback(callback);
		if (_target_data.IsExistDelegate()) {
			return;
		}
		if (data != null) {
			m_listBundlesToDownload.Remove(data);
		}
		m_dicCallbackData.Remove(bundle_name);

		var _rem_list = m_listBundlesToLoad.FindAll(r => r == _target_data);
		for (int _rem_i = 0, _rem_max = _rem_list.Count; _rem_i < _rem_max; ++_rem_i) {
			_rem_list[_rem_i].ClearBundle();
			m_listBundlesToLoad.Remove(_rem_list[_rem_i]);
		}
		// 不明な破棄はしない
		
		//	キャンセルしたら、オブジェクトフラグチェックする
		if (_target_data == m_activatedLoadData) {
			m_activatedLoadData.ClearBundle();
			StopCoroutine("LoadAssetbundle");
			StopCoroutine("LoadAssets");
			m_activatedLoadData = null;
			SetNextLoad();
		}
	}

	#region pool

	/// <summary>
	/// Destroys only idle pooled instances; instances handed out by GetPoolObject and not returned
	/// stay with their users.
	/// </summary>
	public void ClearPoolObject() {
		m_dicDataAni.Clear();
		m_dicDataSnd.Clear();
		m_dicDataTex.Clear();
		m_dicDataObj.Clear();

		foreach(var pair in m_dicPoolObj) {
			Queue<GameObject> obj = pair.Value;
			while(obj.Count > 0) {
				Destroy(obj.Dequeue());
			}
		}
		m_dicPoolObj.Clear();
	}

	/// <summary>
	/// Sorts by exact runtime type; anything other than an animation, audio clip or texture goes to
	/// the object table, where the as cast turns a non-GameObject into null. The first asset stored
	/// under a name is kept.
	/// </summary>
	private void AddPoolObject(string name, UnityEngine.Object obj) {

		Type t = obj.GetType();
		if(t == typeof(AnimationClip)) {
			if (m_dicDataAni.ContainsKey(name) == false) {
				m_dicDataAni.Add(name, obj as AnimationClip);
			}
		} else if(t == typeof(AudioClip)) {
			if (m_dicDataSnd.ContainsKey(name) == false) {
				m_dicDataSnd.Add(name, obj as AudioClip);
			}
		} else if(t == typeof(Texture2D)) {
			if (m_dicDataTex.ContainsKey(name) == false) {
				m_dicDataTex.Add(name, obj as Texture2D);
			}
		} else {
			if (m_dicDataObj.ContainsKey(name) == false) {
				m_dicDataObj.Add(name, obj as GameObject);
			}
		}
	}

	/// <summary>
	/// Keys on the text after the last '@' or '#', so "Base@Icon" and "Icon" hit the same entry.
	/// Clips are copied on each call and textures are shared. A GameObject is reused from the idle
	/// queue with its local position and rotation reset to the source asset's, or else newly
	/// instantiated. Creating the queue here is what later lets FreeObject accept instances of that
	/// name.
	/// </summary>
	public T GetPoolObject<T>(string name) where T : UnityEngine.Object {
		string[] names = name.Split(new char[] {'@', '#'});
		name = names[names.Length - 1];

		Type t = typeof(T);
		if(t == typeof(AnimationClip)) {
			if(m_dicDataAni.ContainsKey(name) == false) {
				return null;
			}
			AnimationClip clip = GameObject.Instantiate(m_dicDataAni[name]) as AnimationClip;
			clip.name = name;
			return clip as T;
		} else if(t == typeof(AudioClip)) {
			if(m_dicDataSnd.ContainsKey(name) == false) {
				return null;
			}
			AudioClip clip = GameObject.Instantiate(m_dicDataSnd[name]) as AudioClip;
			clip.name = name;
			return clip as T;
		} else if(t == typeof(Texture2D)) {
			if(m_dicDataTex.ContainsKey(name) == false) {
				return null;
			}
			return m_dicDataTex[name] as T;
		} else {
			if(m_dicDataObj.ContainsKey(name) == false) {
				return null;
			}
			if(m_dicPoolObj.ContainsKey(name) == false) {
				m_dicPoolObj.Add(name, new Queue<GameObject>());
			}
			if(m_dicPoolObj[name].Count > 0) {
				GameObject instance = m_dicPoolObj[name].Dequeue();
				instance.SetActive(true);

				Transform tmp = m_dicDataObj[name].transform;
				Transform trans = instance.transform;
				trans.localPosition = tmp.localPosition;
				trans.localRotation = tmp.localRotation;
				return instance as T;
			} else {
				GameObject instance = GameObject.Instantiate(m_dicDataObj[name]) as GameObject;
				instance.name = m_dicDataObj[name].name;
				return instance as T;
			}
		}
	}

	/// <summary>
	/// Takes an instance only when a queue exists for the name and the object is a GameObject;
	/// otherwise nothing happens and the caller keeps it. A taken instance is deactivated and
	/// reparented under the manager.
	/// </summary>
	public void FreeObject<T>(string name, T obj) where T : UnityEngine.Object {
		string[] names = name.Split(new char[] {'@', '#'});
		name = names[names.Length-1];

		if(m_dicPoolObj.ContainsKey(name) == false) {
			return;
		}

		GameObject instance = obj as GameObject;
		if(instance == null) {
			return;
		}

		instance.SetActive(false);
		instance.transform.parent = m_trans;

		m_dicPoolObj[name].Enqueue(instance);
	}

	#endregion pool
}
