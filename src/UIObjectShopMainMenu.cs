/*
 * A shop category button. SetData stores a callback and a category row, sets a localized caption
 * by category type and hides the sale marker. Clicking calls the callback with the stored row. The
 * Special category keeps its caption but hides the button, and category types not in the switch
 * get an empty caption.
 */
using UnityEngine;
using System;

public class UIObjectShopMainMenu : MonoBehaviour
{
	#region Member variables

	[SerializeField]
	private GameObject objButton;
	[SerializeField]
	private UILabel	labelMenu;
	[SerializeField]
	private GameObject	objSale;
	[SerializeField]
	private UILabel labelTime;

	private Action<TableHeader.TableHeader_StoreCategory> m_callback;
	private TableHeader.TableHeader_StoreCategory			m_data;

	#endregion

	#region Unity events/methods

	void Awake()
	{
		UIEventListener.Get( this.objButton ).onClick 	= this.OnClickBtn;
	}

	#endregion

	#region Private methods	

	public void SetData( Action<TableHeader.TableHeader_StoreCategory> callback, TableHeader.TableHeader_StoreCategory data )
	{
		// Re-enabled on every call because both the Special case and Clear hide it.
		objButton.SetActive( true );

		m_callback	= callback;

		var _label = string.Empty;
		switch( data.ShopCategoryType )
		{
		case TableHeader.Enum_ShopCategoryType.Special: 
			_label = I2.Loc.LocalizationManager.GetTermTranslation("CategorySpecial"); 
			objButton.SetActive( false );
			break;
		case TableHeader.Enum_ShopCategoryType.Equipment: 
				_label = I2.Loc.LocalizationManager.GetTermTranslation("CategoryEquipment"); 
				break;
		case TableHeader.Enum_ShopCategoryType.Cash: 		_label = I2.Loc.LocalizationManager.GetTermTranslation("CategoryCash"); break;
		case TableHeader.Enum_ShopCategoryType.Chip: 		_label = I2.Loc.LocalizationManager.GetTermTranslation("CategoryChip"); break;
		case TableHeader.Enum_ShopCategoryType.Item: 		_label = I2.Loc.LocalizationManager.GetTermTranslation("CategoryItem"); break;
		case TableHeader.Enum_ShopCategoryType.Stamina: 	_label = I2.Loc.LocalizationManager.GetTermTranslation("CategoryTicket"); break;
		}
		this.labelMenu.text = _label;

		m_data = data;

		this.objSale.SetActive( false );
	}

	public void Clear()
	{
		objButton.SetActive( false );
	}

	#endregion

	#region Events handers

	private void OnClickBtn( GameObject obj )
	{
		if( obj == objButton )
		{
			// Passes the row from the most recent SetData; before any SetData both the callback
			// and the row are null.
			Utility.SafeInvoke( m_callback, m_data );
		}
	}
	#endregion
}
