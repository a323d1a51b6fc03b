/*
 * Shop item slot for the current hot deal. Activate asks the table manager for a hot deal from the
 * purchased IDs, looks up its store entry, and fills the slot through the base Activate using the
 * hot deal's image ID.
 */
using UnityEngine;

using NetworkCommon;
using TableHeader;
using Nettention.Proud;

public class UIObjectHotdealShopItem : UIObjectShopItem
{
	#region Member Variables

	#endregion

	#region NGUI Methods
	#endregion

	public void Activate(int[] purchased_id = null)
	{
		TableHeader_Hotdeal hotdeal_data = Singleton<TableManager>.Instance.GetHotdealData(purchased_id);

		if(hotdeal_data != null)
		{
			TableHeader_Store store_data = TableManager.GetData<TableHeader_Store>(TableManager.TableType.Store, hotdeal_data.StoreTableID);
			if(store_data !=  null)
			{
				// The slot is active only while the base Activate fills it and ends hidden either
				// way. If no deal or store entry is found, it is cleared instead.
				this.gameObject.SetActive(true);

				Activate( store_data, hotdeal_data.ImgID );

				this.gameObject.SetActive(false);

				return;
			}
		}

		Clear();
		this.gameObject.SetActive(false);
	}
}
