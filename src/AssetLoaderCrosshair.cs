/*
 * Loads a crosshair prefab and, when a skin name is set, a skin texture, then hands the table row
 * and the object to a caller-supplied delegate. A non-default texture that arrives before the
 * prefab is parked and replayed once the prefab is stored in m_loaded. If the base reports the
 * default prefab, the delegate receives the row with DEFAULT_RES_ID.
 */
using UnityEngine;

/// <summary>
/// 조준점 에셋을 만든다.
/// </summary>
public class AssetLoaderCrosshair : AssetLoaderEquip
{
	public delegate void delegateEquipObject(TableHeader.TableHeader_CrosshairResource table, GameObject obj);

	private const int DEFAULT_RES_ID = 1;

	private TableHeader.TableHeader_CrosshairResource m_data;
	private delegateEquipObject m_callback;
	private GameObject m_loaded;
	/// <summary>
	/// Holds a non-default texture that arrived before the prefab.
	/// </summary>
	private Texture2D m_pendingTex;
	private bool m_texPending;

	public void GetData(TableHeader.TableHeader_CrosshairResource data, delegateEquipObject callback, int save_type = 0)
	{
		m_data = data;
		m_callback = callback;
		Load(ResourceManager.ObjType.Crosshair, data.ResourceName, data.SkinName, save_type);
	}

	public void GetDataNoDefault(TableHeader.TableHeader_CrosshairResource data, delegateEquipObject callback, int save_type = 0)
	{
		m_data = data;
		m_callback = callback;
		LoadNoDefault(data.ResourceName, data.SkinName, save_type);
	}

	public override void Clear()
	{
		m_callback = null;
		m_data = null;
		m_pendingTex = null;
		m_texPending = false;
		if( m_loaded != null ) {
			Object.Destroy(m_loaded);
			m_loaded = null;
		}
		base.Clear();
	}

	protected override void OnResCallback(bool is_default, GameObject obj)
	{
		if( is_default ) {
			TableHeader.TableHeader_CrosshairResource data = TableManager.GetData<TableHeader.TableHeader_CrosshairResource>(TableManager.TableType.CrosshairResource, DEFAULT_RES_ID);
			m_callback(data, obj);
		}
		else {
			GetMaterials(obj);

			// skin 파일이 없는 경우
			if( CommonDefines.IsEmptyString(m_skinFileName) ) {
				m_callback(m_data, obj);
			}
			else {
				m_loaded = obj;
				if( m_texPending ) {
					m_texPending = false;
					// The pending slot is emptied before the replay, so the replayed call finds
					// m_loaded set and goes straight to the base.
					Texture2D tex = m_pendingTex;
					m_pendingTex = null;
					OnResTexCallback(false, tex);
				}
			}
		}
	}

	protected override void OnResTexCallback(bool is_default, Texture2D tex)
	{
		// Only non-default textures wait; a default texture arriving early goes to the base at
		// once, with m_loaded still null.
		if( !is_default && m_loaded == null ) {
			m_pendingTex = tex;
			m_texPending = true;
			return;
		}

		base.OnResTexCallback(is_default, tex);

		// skin file이 존재하는 경우만
		if( !is_default ) {
			m_callback(m_data, m_loaded);
		}
	}
}
