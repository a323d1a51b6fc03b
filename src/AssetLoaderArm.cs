/*
 * Loads an arm prefab and, when the row names a skin, a skin texture, then passes the table row
 * and the object to a caller-supplied delegate. The prefab and texture callbacks may arrive in
 * either order, so a texture that comes first is parked in the pending fields and replayed once
 * the prefab is stored in m_loaded. If the base loader reports the default prefab, the delegate
 * receives the row with DEFAULT_RES_ID instead of the requested row.
 */
using UnityEngine;

/// <summary>
/// Arm(Lucky)에셋을 만든다.
/// </summary>
public class AssetLoaderArm : AssetLoaderEquip
{
	/// <summary>
	/// Receives the row that matches the delivered object, which is the default row when the
	/// fallback prefab was loaded.
	/// </summary>
	public delegate void delegateEquipObject(TableHeader.TableHeader_ArmResource table, GameObject obj);

	private const int DEFAULT_RES_ID = 1;

	private TableHeader.TableHeader_ArmResource m_data;
	private delegateEquipObject m_callback;
	private GameObject m_loaded;
	private bool m_texPending;
	/// <summary>
	/// Keeps the is_default flag of a parked texture so the replay passes the same value.
	/// </summary>
	private bool m_texPendingDefault;
	private Texture2D m_texPendingTex;

	public void GetData(TableHeader.TableHeader_ArmResource data, delegateEquipObject callback, int save_type = 0)
	{
		m_data = data;
		m_callback = callback;
		Load(ResourceManager.ObjType.Arm, data.ResourceName, data.SkinName, save_type);
	}

	public void GetDataNoDefault(TableHeader.TableHeader_ArmResource data, delegateEquipObject callback, int save_type = 0)
	{
		m_data = data;
		m_callback = callback;
		LoadNoDefault(data.ResourceName, data.SkinName, save_type);
	}

	public override void Clear()
	{
		m_callback = null;
		m_data = null;
		m_texPending = false;
		m_texPendingTex = null;
		// m_loaded is not reset after the delegate runs, so this also destroys an object that was
		// already handed to the caller on the skin path.
		if( m_loaded != null ) {
			Object.Destroy(m_loaded);
			m_loaded = null;
		}
		base.Clear();
	}

	protected override void OnResCallback(bool is_default, GameObject obj)
	{
		// 기본 프리팹
		if( is_default ) {
			TableHeader.TableHeader_ArmResource data = TableManager.GetData<TableHeader.TableHeader_ArmResource>(TableManager.TableType.ArmResource, DEFAULT_RES_ID);
			m_callback(data, obj);
		}
		// 타겟 프리팹
		else {
			// Runs for the requested prefab before either branch, so it also runs when no skin is
			// expected.
			GetMaterials(obj);

			// skin 파일이 없는 경우
			if( CommonDefines.IsEmptyString(m_skinFileName) ) {
				m_callback(m_data, obj);
			}
			else {
				m_loaded = obj;
				if( m_texPending ) {
					m_texPending = false;
					// Replays a texture that arrived before the prefab, now that m_loaded is set.
					OnResTexCallback(m_texPendingDefault, m_texPendingTex);
					m_texPendingTex = null;
				}
			}
		}
	}

	protected override void OnResTexCallback(bool is_default, Texture2D tex)
	{
		// Any texture, default or not, is parked until the prefab arrives.
		if( m_loaded == null ) {
			m_texPending = true;
			m_texPendingDefault = is_default;
			m_texPendingTex = tex;
			return;
		}

		base.OnResTexCallback(is_default, tex);

		// skin file이 존재하는 경우만
		if( !is_default ) {
			m_callback(m_data, m_loaded);
		}
	}
}
