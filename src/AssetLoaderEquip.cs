/*
 * Base for equipment loaders. Load requests a model and, when a skin name is given, an image;
 * LoadNoDefault makes the same pair of requests through the other ResourceManager load calls.
 * Subclasses handle the model in OnResCallback and call GetMaterials, which keeps only
 * MeshRenderer and SkinnedMeshRenderer components. The base OnResTexCallback then sets the texture
 * on each of them. Clear cancels both requests with the same name and callback pairs used to make
 * them.
 */
using UnityEngine;
using System.Collections.Generic;

// 장비 로딩.
public class AssetLoaderEquip {
	protected string m_fileName;
	protected string m_skinFileName;
	
	// 렌더러 리스트를 추가해서 텍스쳐 변경이 가능하도록. 
	protected List<Renderer> m_listRenderders;
	
	protected virtual void OnResCallback(bool is_default, GameObject obj) {
	}

	protected virtual void OnResTexCallback(bool is_default, Texture2D tex) {
		if (m_listRenderders == null) return;	// 스킨을 사용하지 않음.
		if (is_default == true) return;			// 모델링이 기본값 -> 텍스쳐는 신경쓰지 않음.

		for (int i=0, imax=m_listRenderders.Count; i<imax; ++i) {
			// 매 화살마다 마테리얼을 새로 할당시키기 보다는 텍스쳐만 바꿔주자. 
			m_listRenderders[i].material.mainTexture = tex;

		}
	}
	
	protected void Load(ResourceManager.ObjType type, string filename, string skin_filename, int save_type) {
		m_fileName = filename;
		m_skinFileName = skin_filename;
		
		MonoSingleton<ResourceManager>.Instance.GetGameObject(type, filename, OnResCallback, save_type, 0);
		
		if (!CommonDefines.IsEmptyString(skin_filename)) {
			// The image type is taken as the enum value right after the model type.
			ResourceManager.ObjType skin_type = (ResourceManager.ObjType)((int)type + 1);
			MonoSingleton<ResourceManager>.Instance.GetImage(skin_type, skin_filename, OnResTexCallback, save_type, 0);
		}
	}

	protected void LoadNoDefault(string filename, string skin_filename, int save_type) {
		m_fileName = filename;
		m_skinFileName = skin_filename;

		MonoSingleton<ResourceManager>.Instance.LoadGameObject(filename, save_type, OnResCallback, true);

		if (!CommonDefines.IsEmptyString(skin_filename)) {
			MonoSingleton<ResourceManager>.Instance.LoadImage(skin_filename, save_type, OnResTexCallback, true);
		}
	}
	
	// 클리어. 
	public virtual void Clear() {
		if (m_listRenderders != null) {
			m_listRenderders.Clear();
			m_listRenderders = null;
		}

		if (!CommonDefines.IsEmptyString(m_fileName)) {
			// Cancelling uses the same callback that was registered, so the right reservation is
			// removed.
			MonoSingleton<ResourceManager>.Instance.CancelReserve<delegateGameObjectLoading>(m_fileName, OnResCallback);
			m_fileName = null;
		}
		
		if (!CommonDefines.IsEmptyString(m_skinFileName)) {
			MonoSingleton<ResourceManager>.Instance.CancelReserve<delegateImageLoading>(m_skinFileName, OnResTexCallback);
			m_skinFileName = null;
		}
	}

	// 모든 렌더러에게서 마테리얼을 빼서 관리. 
	protected void GetMaterials(GameObject obj) {
		// Renderers are collected only when a skin texture will follow.
		if (CommonDefines.IsEmptyString(m_skinFileName)) return;

		m_listRenderders = new List<Renderer>();
		// true includes renderers on inactive children.
		obj.GetComponentsInChildren<Renderer>(true, m_listRenderders);

		// SkinnedMeshRenderer 나 MeshRenderer 가 아닐 경우 제거해준다. 텍스쳐를 로딩하지 않는다. 
		var itor = m_listRenderders.GetEnumerator();
		while (itor.MoveNext()) {
			System.Type rendererType = itor.Current.GetType();
			if (rendererType == typeof(SkinnedMeshRenderer) ||
				rendererType == typeof(MeshRenderer)) {
				continue;
			}

			// 무시한다. 
			m_listRenderders.Remove(itor.Current);
			// After a removal the enumerator restarts from the top, and kept entries are simply
			// skipped again; for example [Mesh, Line, Skinned] drops Line, then rescans Mesh and
			// Skinned and ends.
			itor = m_listRenderders.GetEnumerator();
		}
	}
}
