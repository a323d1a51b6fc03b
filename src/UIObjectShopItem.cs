/*
 * Shows one store entry and handles its buy button. Activate fills the icon, name, amount (with or
 * without a bonus) and price from the store row and its item table row. A buy click first checks
 * the owned-amount cap. It then either opens the shop tab for a currency the player can't afford,
 * or stores the row and starts an in-app or in-game purchase. Activate must run before a click,
 * because the click path reads the cached store and item rows that Clear sets to null.
 */
using UnityEngine;

public class UIObjectShopItem : MonoBehaviour
{
	#region Member Variables

	[SerializeField]
	private AssetImageLoader			loaderImage;
	[SerializeField]
	private GameObject					btnBuy;
	[SerializeField]
	private UILabel						labelName;
	[SerializeField]
	private UISprite					sprMoneyType;
	[SerializeField]
	private UILabel						labelPrice;

	[SerializeField]
	private BonusData					bonusData;
	[SerializeField]
	private NoneBonusData				noneBonusData;

	private TableHeader.TableHeader_Store		m_storeData;
	private TableHeader.TableHeader_ItemBase	m_targetData;

	#endregion


	#region Unity events/methods

	void Awake()
	{
		// Registers the click handler once at wake; assigning onClick replaces any earlier handler
		// on the button.
		UIEventListener.Get( btnBuy ).onClick = this.OnClickBtn;
	}

	private static string GetIconImgName(string name)
	{
		// Every occurrence of "ShopIcon#" becomes "ShopIconNew#"; names without it come back
		// unchanged.
		if (name.Contains("ShopIcon#"))
		{
			name = name.Replace("ShopIcon#", "ShopIconNew#");
		}

		return name;
	}

	#endregion


	#region Client event handleres

	public void Activate( TableHeader.TableHeader_Store data, string icon_img_name = null )
	{
		this.Clear();

		m_storeData	= data;
		
		var _data	= Singleton<TableManager>.Instance.GetItemDetailData<TableHeader.TableHeader_ItemBase>( m_storeData.ItemTableID );
		m_targetData = _data;

		// An explicit icon name overrides the item's own icon and is used as given, without the
		// renaming.
		if( icon_img_name != null )
		{
			this.loaderImage.SetUIImage( ResourceManager.ObjType.ItemIcons, icon_img_name );
		}
		else
		{
			icon_img_name = GetIconImgName(_data.IconID);
			this.loaderImage.SetUIImage( ResourceManager.ObjType.ItemIcons, icon_img_name );
		}


		if( this.labelName != null ) this.labelName.text = I2.Loc.LocalizationManager.GetTermTranslation(_data.ItemDisplayName);

		// Exactly one of the two amount displays is shown: the plain amount when there is no
		// promotion, otherwise the bonus display.
		if (data.PromotionType == TableHeader.Enum_PromotionType.none)
		{
			bonusData.Clear();
			noneBonusData.SetData(data.Amount);
		}
		else
		{
			noneBonusData.Clear();
			bonusData.SetData(data.PromotionType, data.Amount, data.PromotionRate);
		}

		// Price source in priority order: in-app product (store price text, no currency sprite),
		// then Cash, then Chip. When none applies, the sprite and label keep whatever they showed
		// before.
		if (NetworkCommon.StaticUtil.IsIAP(m_storeData.ID))
		{
			if (this.sprMoneyType != null) this.sprMoneyType.gameObject.SetActive(false);
			if (this.labelPrice != null) this.labelPrice.text = TableManager.GetIAPValue(m_storeData);
		}
		else if (m_storeData.Cash > 0)
		{
			if (this.sprMoneyType != null)
			{
				this.sprMoneyType.gameObject.SetActive(true);
				this.sprMoneyType.spriteName = CommonDefines.GetDefaultItemIconName(TableHeader.Enum_ItemType.Cash, TableHeader.Enum_EquipType.none);
			}
			// {0:#,0} adds group separators, for example 12500 shows as "12,500" under an
			// English-style culture.
			if (this.labelPrice != null) this.labelPrice.text = string.Format("{0:#,0}", m_storeData.Cash);
		}
		else if (m_storeData.Chip > 0)
		{
			if (this.sprMoneyType != null)
			{
				this.sprMoneyType.gameObject.SetActive(true);
				this.sprMoneyType.spriteName = CommonDefines.GetDefaultItemIconName(TableHeader.Enum_ItemType.Chip, TableHeader.Enum_EquipType.none);
			}
			if (this.labelPrice != null) this.labelPrice.text = string.Format("{0:#,0}", m_storeData.Chip);
		}
	}
	
	public virtual void Clear()
	{
		m_storeData = null;
		m_targetData = null;

		this.loaderImage.Clear();
	}

	#endregion


	#region Event handlers

	private void OnClickBtn( GameObject obj )
	{
		if( obj == this.btnBuy )
		{
			if( this.ValidPurchaseItem() == true )
			{
				this.OnCallbackBuyOk();
			} 

			return;
		}
	}

	#endregion


	#region Private methods


	/// <summary>
	/// Blocks the purchase when the owned amount plus the pack amount would exceed the item's
	/// maximum. For example, owned 8, pack 5 and max 10 shows the max-out popup and returns false.
	/// Items the player doesn't own always pass.
	/// </summary>
	private bool ValidPurchaseItem()
	{
		var _data = Singleton<TableHeader.TableDataManager>.Instance.GetShopDataForRecover( m_targetData.ID );
		
		var _item = Singleton<UserManager>.Instance.LocalUser.Items.Find( r => r.TableID == m_targetData.ID );
		if( _item != null )
		{
			if( _item.DurablePoint + _data.Amount > m_targetData.MaxAmount )
			{
				var _panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>( "PanelPopupMessage" );
				_panel.SetData( CommonDefines.MessageType.OK, string.Format( I2.Loc.LocalizationManager.GetTermTranslation("Noti_ItemMaxOut"), m_targetData.MaxAmount ), (Callback)null );
				
				UIPopupPanelManager.PlayPopup( _panel );

				return false;
			}
		}

		return true;
	}


	private void OnCallbackBuyOk()
    {
        var t_item_type = TableHeader.Enum_ItemType.Max;
        // Finds the first currency the player can't afford, checking Cash before Chip; Max means
        // the price is affordable or zero.
        if (m_storeData.Cash > 0 && m_storeData.Cash > Singleton<UserManager>.Instance.LocalUser.playerData.Cash) t_item_type = TableHeader.Enum_ItemType.Cash;
        else if (m_storeData.Chip > 0 && m_storeData.Chip > Singleton<UserManager>.Instance.LocalUser.playerData.GetDisplayChipValue()) t_item_type = TableHeader.Enum_ItemType.Chip;

        if (t_item_type == TableHeader.Enum_ItemType.Chip)
        {
            var _panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShop>( "PanelShopBack" );
            _panel.Show( TableHeader.Enum_ShopCategoryType.Chip, true );
        }
        else if (t_item_type == TableHeader.Enum_ItemType.Cash)
        {
            var _panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShop>( "PanelShopBack" );
            _panel.Show( TableHeader.Enum_ShopCategoryType.Cash, true );
        }
        else
        {
            // The row is stored globally before either purchase path starts.
            Singleton<GlobalData>.Instance.SetPurchaseStoreData( m_storeData );

            if( NetworkCommon.StaticUtil.IsIAP(m_storeData.ID) )
            {
                Singleton<PopupUI>.Instance.PlayTouchDefence( PopupUI.TOUCH_DEFENCE_TYPE.INAPP );
                InAppManager.Instance.PurchaseItem(m_storeData.ProductID, string.Empty, "lobby");
                GoogleAnalytics.SendEventPurchase(m_storeData.ProductID, m_storeData.Amount);
            }
            else
            {
                Singleton<GameObjectNetworkFrame>.Instance.RequestPurchaseItem( m_storeData.ID, string.Empty );
            }
        }
    }
    #endregion

    /// <summary>
    /// Label group shown for promoted entries; Sale rows show only a percentage, other promotions
    /// show the old amount, the new amount and the bonus.
    /// </summary>
    [System.Serializable]
	class BonusData
	{
		public GameObject objRoot;
		public UILabel		labelPrevAmount;
		public UILabel		labelAmount;
		public UILabel		labelBonus;

		public void Clear()
		{
			objRoot.SetActive(false);
		}

		public void SetData( TableHeader.Enum_PromotionType type, int curr, int rate )
		{
			objRoot.SetActive(true);

			// Sale shows only the rate as "N%" and blanks both amount labels.
			if( type == TableHeader.Enum_PromotionType.Sale )
			{
				labelBonus.text = string.Format("{0}%", rate );
				if( labelPrevAmount != null ) labelPrevAmount.text = string.Empty;
				if( labelAmount != null ) labelAmount.text = string.Empty;

				return;
			}

			labelBonus.text = string.Format("+{0}%", rate );
			if( labelAmount != null ) labelAmount.text = string.Format("{0:#,0}", curr );
			if( labelPrevAmount != null )
			{
				// Recovers the pre-bonus amount; the long cast keeps curr * 100 from overflowing.
				// For example, curr 1200 and rate 20 give 120000 / 120 = 1000.
				int prev = (int)((long)curr * 100 / (100 + rate));
				labelPrevAmount.text = string.Format("{0:#,0}", prev );
			}		
		}
	}


	/// <summary>
	/// Plain amount display for entries without a promotion; every reference is null-checked so
	/// layouts may leave parts out.
	/// </summary>
	[System.Serializable]
	class NoneBonusData
	{
		public GameObject objRoot;
		public UILabel		labelAmount;

		public void Clear()
		{
			if( objRoot != null ) objRoot.SetActive(false);
		}

		public void SetData( int price)
		{
			if( objRoot != null ) objRoot.SetActive(true);
			if( this.labelAmount != null ) this.labelAmount.text = string.Format("{0:#,0}", price );
		}
	}
}
