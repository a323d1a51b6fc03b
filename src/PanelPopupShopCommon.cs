/*
 * Base for the shop category panels: LoadData does nothing unless overridden, and GetItemType
 * reads an item's type from the item table by ID.
 */
using NetworkCommon;
using TableHeader;

public class PanelPopupShopCommon : UINetPopupPanel
{
    public virtual void LoadData(bool reflesh = false)
    {
    }


    protected TableHeader.Enum_ItemType GetItemType(int ID)
    {
        var item = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader_ItemBase>(ID);
        return item.ItemType;
    }



    protected override void OnIn(bool IsFirstCall)
    {
        base.OnIn(IsFirstCall);
    }

    protected override void OnOut()
    {
        base.OnOut();
    }
}
