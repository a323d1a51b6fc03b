/*
 * Fills paired title and description labels with the localized name and description of the
 * item-effect table rows whose equip type matches the requested type, after blanking every label.
 */
using TableHeader;
using UnityEngine;

public class ObjectEquipmentInfo : MonoBehaviour
{
    [SerializeField]
    UILabel[] labelTitle = null;

    [SerializeField]
    UILabel[] labelDesc = null;

    /// <summary>
    /// Matches are kept in the table's enumeration order, and label i gets the i-th match. Matches
    /// beyond the label count are dropped, and labels past the last match stay empty from Clear.
    /// </summary>
    public void SetData(Enum_EquipType type)
    {
        Clear();

        System.Collections.Generic.List<TableHeader_ItemEffectDesc> list = new System.Collections.Generic.List<TableHeader_ItemEffectDesc>();
        var enumerable = Singleton<TableDataManager>.Instance.GetEnumerable<int, TableHeader_ItemEffectDesc>();
        if (enumerable != null)
        {
            foreach (var data in enumerable)
            {
                var itemData = data.Value as TableHeader_ItemEffectDesc;
                if (itemData.EquipType == type)
                    list.Add(itemData);
            }
        }
        // labelDesc is indexed with labelTitle's count, so both arrays must be at least that long.
        for (int i = 0, cnt = labelTitle.Length; i < cnt; ++i)
        {
            if (i < list.Count && list[i] != null)
            {
                labelTitle[i].text = I2.Loc.LocalizationManager.GetTermTranslation(list[i].OptionName);
                labelDesc[i].text = I2.Loc.LocalizationManager.GetTermTranslation(list[i].OptionDesc);
            }
        }
    }

    void Clear()
    {
        for (int i = 0, cnt = labelTitle.Length; i < cnt; ++i)
        {
            labelTitle[i].text = string.Empty;
            labelDesc[i].text = string.Empty;
        }
    }
}
