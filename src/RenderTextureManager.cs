using UnityEngine;

/// <summary>
/// 3D preview of an item for the equipment and roulette screens: loads the item's model and keeps
/// it under this object while it is shown. The render to texture itself is the engine's part and is
/// not rebuilt here, so nothing is drawn.
/// </summary>
public class RenderTextureManager : VolatileMonoSingleton<RenderTextureManager>
{
    private AssetLoader m_loader = new AssetLoader();
    private GameObject m_model;

    // Loads the model of the item's bow, arrow, crosshair or arm resource; other items show none.
    public void Activate(TableHeader.TableHeader_ItemBase item)
    {
        Clear();

        string name = null;
        ResourceManager.ObjType type = ResourceManager.ObjType.None;
        switch (item.EquipType)
        {
        case TableHeader.Enum_EquipType.Bow:
            type = ResourceManager.ObjType.Bow;
            name = Singleton<TableManager>.Instance.GetItemShapeData<TableHeader.TableHeader_BowResource>(item.ID)?.ResourceName;
            break;
        case TableHeader.Enum_EquipType.Arrow:
            type = ResourceManager.ObjType.Arrow;
            name = Singleton<TableManager>.Instance.GetItemShapeData<TableHeader.TableHeader_ArrowResource>(item.ID)?.ResourceName;
            break;
        case TableHeader.Enum_EquipType.Crosshair:
            type = ResourceManager.ObjType.Crosshair;
            name = Singleton<TableManager>.Instance.GetItemShapeData<TableHeader.TableHeader_CrosshairResource>(item.ID)?.ResourceName;
            break;
        case TableHeader.Enum_EquipType.Arm:
            type = ResourceManager.ObjType.Arm;
            name = Singleton<TableManager>.Instance.GetItemShapeData<TableHeader.TableHeader_ArmResource>(item.ID)?.ResourceName;
            break;
        }

        if (string.IsNullOrEmpty(name)) return;
        m_loader.GetData(type, name, OnModelLoaded, 1);
    }

    public void Clear()
    {
        m_loader.Clear();
        SetModel(null);
    }

    // The type's default model comes first, then the loaded one replaces it.
    private void OnModelLoaded(bool is_default, GameObject obj)
    {
        SetModel(obj);
    }

    private void SetModel(GameObject obj)
    {
        if (m_model != null)
        {
            Destroy(m_model);
        }

        m_model = obj;
        if (m_model != null)
        {
            Transform trans = m_model.transform;
            trans.parent = transform;
            trans.localPosition = Vector3.zero;
            trans.localRotation = Quaternion.identity;
        }
    }
}
