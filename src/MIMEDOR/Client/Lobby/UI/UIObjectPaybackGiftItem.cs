/*
 * Fills one payback-gift row from a PaybackInfo. The item's icon, localized name and give count
 * come from the ItemBase table. A chip result part is shown only when paybackCount is positive.
 * Clear empties the labels and hides both icons. Activate does not reset any part it skips, so
 * call Clear first when reusing a row.
 */
using I2.Loc;
using UnityEngine;

namespace MIMEDOR.Client.Lobby.UI
{
	public class UIObjectPaybackGiftItem : MonoBehaviour
	{
		[SerializeField]
		private UISprite sprIcon;

		[SerializeField]
		private UILabel labelData;

		[SerializeField]
		private UILabel labelCount;

		[SerializeField]
		private UISprite sprIconResult;

		[SerializeField]
		private UILabel labelResultData;

		[SerializeField]
		private GameObject objPaybackRoot;

		public void Clear()
		{
			this.labelData.text = string.Empty;
			this.labelResultData.text = string.Empty;
			this.labelCount.text = string.Empty;
			this.sprIcon.gameObject.SetActive(false);
			this.sprIconResult.gameObject.SetActive(false);
		}

		public void Activate(NetworkCommon.PaybackInfo data)
		{
			if (this.objPaybackRoot != null)
			{
				// objPaybackRoot is optional; when it is assigned, it follows the same
				// paybackCount > 0 test as the result icon below.
				this.objPaybackRoot.SetActive(data.paybackCount > 0);
			}
			TableHeader.TableHeader_ItemBase data2 = TableManager.GetData<TableHeader.TableHeader_ItemBase>(TableManager.TableType.ItemBase, data.itemID);
			if (data2 != null)
			{
				this.sprIcon.gameObject.SetActive(true);
				this.sprIcon.spriteName = TableManager.GetItemSprIcon(data2.ItemType, data.itemID, true);
				this.sprIcon.MakePixelPerfect();
				this.labelData.text = LocalizationManager.GetTermTranslation(data2.ItemDisplayName, true);
				if (data.giveCount > 0)
				{
					// For example, a giveCount of 3 shows "x3"; a count of zero or less leaves the
					// label empty.
					this.labelCount.text = string.Format("x{0}", data.giveCount);
				}
				else
				{
					this.labelCount.text = string.Empty;
				}
			}
			if (data.paybackCount > 0)
			{
				this.sprIconResult.gameObject.SetActive(true);
				this.sprIconResult.spriteName = CommonDefines.GetDefaultItemSmallIconName(TableHeader.Enum_ItemType.Chip, TableHeader.Enum_EquipType.none);
				// Grouped format, so 12345 chips shows as "12,345".
				this.labelResultData.text = string.Format("{0:#,0}", data.paybackChip);
			}
		}
	}
}
