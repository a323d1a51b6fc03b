/*
 * Loads a bow model, plus a skin texture when the row names one, and reports it with its table row
 * to one callback. It follows the same sequence as the arrow loader: a texture that arrives before
 * the model is parked and replayed once the model arrives. A default model is reported with the
 * row whose id is DEFAULT_RES_ID, here 2. Clear destroys any held model before cancelling the base
 * requests.
 */
using UnityEngine;

public class AssetLoaderBow : AssetLoaderEquip {
	public delegate void delegateEquipObject(TableHeader.TableHeader_BowResource table, GameObject obj);

	private const int DEFAULT_RES_ID = 2;

	TableHeader.TableHeader_BowResource m_data;
	delegateEquipObject m_callback;

	/// <summary>
	/// Skinned model waiting for its texture; destroyed by Clear if still held.
	/// </summary>
	GameObject m_loaded;

	bool m_resArrived;
	bool m_texPending;
	bool m_pendingTexDefault;
	Texture2D m_pendingTex;

	// 로딩 함수.
	public void GetData(TableHeader.TableHeader_BowResource data, delegateEquipObject callback, int save_type = 0) {
		m_data = data;
		m_callback = callback;
		m_resArrived = false;
		m_texPending = false;
		m_pendingTex = null;
		Load(ResourceManager.ObjType.Bow, data.ResourceName, data.SkinName, save_type);
	}

	public void GetDataNoDefault(TableHeader.TableHeader_BowResource data, delegateEquipObject callback, int save_type = 0) {
		m_data = data;
		m_callback = callback;
		m_resArrived = false;
		m_texPending = false;
		m_pendingTex = null;
		LoadNoDefault(data.ResourceName, data.SkinName, save_type);
	}
	
	public override void Clear() {
		m_callback = null;
		m_data = null;
		m_resArrived = false;
		m_texPending = false;
		m_pendingTex = null;

		if (m_loaded != null) {
			GameObject.Destroy(m_loaded);
			m_loaded = null;
		}
		base.Clear();
	}

	// 모델링 로딩 완료. 
	protected override void OnResCallback(bool is_default, GameObject obj) {
		m_resArrived = true;
		if (is_default) {
			// A fallback model is paired with the default bow row, not the requested one.
			TableHeader.TableHeader_BowResource data = TableManager.GetData<TableHeader.TableHeader_BowResource>(TableManager.TableType.BowResource, DEFAULT_RES_ID);
			m_callback(data, obj);
		}
		else {
			// 스킨이 있을 경우. 
			GetMaterials(obj);
			if (CommonDefines.IsEmptyString(m_skinFileName)) {
				// No skin to wait for, so the callback fires immediately.
				m_callback(m_data, obj);
			}
			else {
				m_loaded = obj;
				if (m_texPending) {
					m_texPending = false;
					// The replay runs after m_resArrived is set, so the texture is applied and the
					// callback fires.
					OnResTexCallback(m_pendingTexDefault, m_pendingTex);
					m_pendingTex = null;
				}
			}
		}
	}

	protected override void OnResTexCallback(bool is_default, Texture2D tex) {
		// A texture that arrives before the model is stored and applied later.
		if (!m_resArrived) {
			m_texPending = true;
			m_pendingTexDefault = is_default;
			m_pendingTex = tex;
			return;
		}
		base.OnResTexCallback(is_default, tex);
		
		// 활이 기본값일 경우는 여기서 처리하지 않는다. 
		if (!is_default) {
			m_callback(m_data, m_loaded);
		}
	}
}
