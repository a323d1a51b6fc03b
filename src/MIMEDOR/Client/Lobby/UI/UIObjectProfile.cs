/*
 * Lobby profile header that extends UIObjectProfileRecord with currency, heart, ticket and
 * experience displays and with shortcuts to the shop or stamina popup. A VisualSet bit mask
 * decides which parts are visible. SetVisualSet stores the mask, reapplies the online or offline
 * state through SetNetMode, then toggles each resource root. SetData fills the labels from
 * UserData and table config, while SetStaminaTimer shows recovery countdowns supplied by the
 * caller. Clicks are ignored after SetBlock(true) until SetBlock(false) or the next SetData.
 */
using System;
using UnityEngine;

namespace MIMEDOR.Client.Lobby.UI
{
	public class UIObjectProfile : UIObjectProfileRecord
	{
		/// <summary>
		/// Bit flags tested with a bitwise AND in IsApplyVisualAttrib; the Set members are unions
		/// of the single bits.
		/// </summary>
		public enum VisualSet
		{
			Profile = 1,
			ProfileShort = 2,
			Stamina = 4,
			Ticket = 8,
			Chip = 16,
			Cash = 32,
			/// <summary>
			/// 49 = 1 + 16 + 32 (Profile, Chip, Cash). TicketSet 58 = 2 + 8 + 16 + 32
			/// (ProfileShort, Ticket, Chip, Cash). StaminaSet 54 = 2 + 4 + 16 + 32 (ProfileShort,
			/// Stamina, Chip, Cash).
			/// </summary>
			DefaultSet = 49,
			TicketSet = 58,
			StaminaSet = 54
		}

		[SerializeField]
		private UILabel labelCash;

		[SerializeField]
		private UILabel labelChip;

		[SerializeField]
		private UILabel labelExp;

		[SerializeField]
		private UISprite sprExpGauge;

		[SerializeField]
		private GameObject btnCash;

		[SerializeField]
		private GameObject btnChip;

		[SerializeField]
		private UILabel labelHeart;

		[SerializeField]
		private UILabel labelHeartRecoverTime;

		[SerializeField]
		private UILabel labelTicket;

		[SerializeField]
		private UILabel labelTicketRecoverTime;

		[SerializeField]
		private GameObject objHeartRecoverTime;

		[SerializeField]
		private GameObject objTicketRecoverTime;

		[SerializeField]
		private GameObject btnHeart;

		[SerializeField]
		private GameObject btnTicket;

		[SerializeField]
		private UIObjectProfileRecord scriptProfileSub;

		[SerializeField]
		private GameObject[] objProfileRoot;

		[SerializeField]
		private GameObject[] objProfileShortRoot;

		[SerializeField]
		private GameObject objStaminaRoot;

		[SerializeField]
		private GameObject objTicketRoot;

		[SerializeField]
		private GameObject objChipRoot;

		[SerializeField]
		private GameObject objCashRoot;

		[SerializeField]
		private GameObject objOffline;

		/// <summary>
		/// Current VisualSet mask; OnAwake sets it to DefaultSet.
		/// </summary>
		private int m_visualSet;

		/// <summary>
		/// When true, OnClickBtn ignores clicks; SetBlock sets it and SetData resets it.
		/// </summary>
		private bool m_block;

		/// <summary>
		/// Last online state given to SetNetMode, reused when SetVisualSet reapplies the layout.
		/// </summary>
		private bool m_isOnline = true;

		protected override void OnAwake()
		{
			base.OnAwake();
			this.m_visualSet = (int)UIObjectProfile.VisualSet.DefaultSet;
			this.m_isOnline = true;
			if (this.btnCash != null)
			{
				UIEventListener.Get(this.btnCash).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
			}
			if (this.btnChip != null)
			{
				UIEventListener.Get(this.btnChip).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
			}
			if (this.btnHeart != null)
			{
				UIEventListener.Get(this.btnHeart).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
			}
			if (this.btnTicket != null)
			{
				UIEventListener.Get(this.btnTicket).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
			}
		}

		/// <summary>
		/// A root array is read at index 0 (online) and index 1 (offline) only when its flag is in
		/// the mask, so in that case it must hold at least two entries.
		/// </summary>
		public void SetNetMode(bool is_online)
		{
			this.m_isOnline = is_online;
			if (this.IsApplyVisualAttrib(UIObjectProfile.VisualSet.ProfileShort))
			{
				this.objProfileShortRoot[0].SetActive(is_online);
				// Slot 1 and objOffline follow slot 0's own active state, so exactly one of the
				// pair is on.
				this.objProfileShortRoot[1].SetActive(!this.objProfileShortRoot[0].activeSelf);
				this.objOffline.SetActive(!this.objProfileShortRoot[0].activeSelf);
			}
			else
			{
				GameObject[] array = this.objProfileShortRoot;
				for (int i = 0; i < array.Length; i++)
				{
					GameObject gameObject = array[i];
					gameObject.SetActive(false);
				}
			}
			// When neither Profile nor ProfileShort is in the mask, objOffline is left as it was.
			if (this.IsApplyVisualAttrib(UIObjectProfile.VisualSet.Profile))
			{
				this.objProfileRoot[0].SetActive(is_online);
				this.objProfileRoot[1].SetActive(!this.objProfileRoot[0].activeSelf);
				this.objOffline.SetActive(!this.objProfileRoot[0].activeSelf);
			}
			else
			{
				GameObject[] array2 = this.objProfileRoot;
				for (int j = 0; j < array2.Length; j++)
				{
					GameObject gameObject2 = array2[j];
					gameObject2.SetActive(false);
				}
			}
			// Offline mode masks chip and cash with a dash; switching back online does not refill
			// them, the next SetData does.
			if (!is_online)
			{
				this.labelChip.text = "-";
				this.labelCash.text = "-";
			}
		}

		public void SetVisualSet(UIObjectProfile.VisualSet type)
		{
			this.m_visualSet = (int)type;
			// SetNetMode runs again with the stored online state so the profile roots are rebuilt
			// for the new mask before the resource roots are toggled.
			this.SetNetMode(this.m_isOnline);
			this.objTicketRoot.SetActive(this.IsApplyVisualAttrib(UIObjectProfile.VisualSet.Ticket));
			this.objStaminaRoot.SetActive(this.IsApplyVisualAttrib(UIObjectProfile.VisualSet.Stamina));
			this.objChipRoot.SetActive(this.IsApplyVisualAttrib(UIObjectProfile.VisualSet.Chip));
			this.objCashRoot.SetActive(this.IsApplyVisualAttrib(UIObjectProfile.VisualSet.Cash));
		}

		/// <summary>
		/// True when any bit of type is in the mask. For example, DefaultSet 49 &amp; Ticket 8 = 0,
		/// so with the default set the ticket root is hidden.
		/// </summary>
		private bool IsApplyVisualAttrib(UIObjectProfile.VisualSet type)
		{
			return (this.m_visualSet & (int)type) > 0;
		}

		public override void SetData(UserData data)
		{
			base.SetData(data);
			// Each refresh lifts any click block set by SetBlock.
			this.m_block = false;
			if (this.scriptProfileSub != null)
			{
				this.scriptProfileSub.SetData(data);
			}
			if (this.labelCash != null)
			{
				this.labelCash.text = data.playerData.GetDisplayCash();
			}
			if (this.labelChip != null)
			{
				this.labelChip.text = data.playerData.GetDisplayChip();
			}
			// Hearts come from local saga data, checked against the ChallengeSaga_Stamina_Max
			// config. With no saga data the label shows that max, and both the refill button and
			// the timer are hidden.
			if (this.labelHeart != null)
			{
				TableHeader.TableHeader_CommonConfig data2 = TableManager.GetData<TableHeader.TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "ChallengeSaga_Stamina_Max");
				JSONSaga sagaDataInLocal = Singleton<GlobalData>.Instance.GetSagaDataInLocal();
				if (sagaDataInLocal != null)
				{
					this.labelHeart.text = string.Format("{0}", sagaDataInLocal.stamina);
					// Zero or fewer hearts shows the refill button. At or above the max the
					// recovery timer is hidden; otherwise its state is left to SetStaminaTimer.
					if (sagaDataInLocal.stamina <= 0)
					{
						this.btnHeart.SetActive(true);
					}
					else
					{
						this.btnHeart.SetActive(false);
						// Value1 is read with int.Parse, so the config entry must hold an integer
						// string.
						if (sagaDataInLocal.stamina >= int.Parse(data2.Value1))
						{
							this.objHeartRecoverTime.SetActive(false);
						}
					}
				}
				else
				{
					this.labelHeart.text = string.Format("{0}", data2.Value1);
					this.objHeartRecoverTime.SetActive(false);
					this.btnHeart.SetActive(false);
				}
			}
			if (this.labelTicket != null)
			{
				TableHeader.TableHeader_CommonConfig data3 = TableManager.GetData<TableHeader.TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "Stamina_Max");
				// Above the max only the value is shown: stamina 7 with max 5 shows "7", while
				// stamina 3 shows "3/5".
				if (data.playerData.Stamina > int.Parse(data3.Value1))
				{
					this.labelTicket.text = string.Format("{0}", data.playerData.GetDisplayStamina());
				}
				else
				{
					this.labelTicket.text = string.Format("{0}/{1}", data.playerData.GetDisplayStamina(), data3.Value1);
				}
				// Unlike the heart timer, the ticket timer is hidden at the max and shown below
				// it.
				if (data.playerData.Stamina >= int.Parse(data3.Value1))
				{
					this.objTicketRecoverTime.SetActive(false);
				}
				else
				{
					this.objTicketRecoverTime.SetActive(true);
				}
			}
			if (this.labelExp != null)
			{
				TableHeader.TableHeader_UserLevel data4 = TableManager.GetData<TableHeader.TableHeader_UserLevel>(TableManager.TableType.UserLevel, data.playerData.Level);
				TableHeader.TableHeader_UserLevel data5 = TableManager.GetData<TableHeader.TableHeader_UserLevel>(TableManager.TableType.UserLevel, data.playerData.Level + 1);
				float num = 0f;
				if (data4 != null && data5 != null)
				{
					// Progress within the current level. For example, Exp 150 with the level
					// needing 100 and the next level 300 gives (150 - 100) / (300 - 100) = 0.25,
					// shown as "25%". If either level row is missing, progress stays 0.
					num = (float)(data.playerData.Exp - data4.RequireExp) / (float)(data5.RequireExp - data4.RequireExp);
				}
				this.labelExp.text = string.Format("{0:#,0.#}%", num * 100f);
				// The gauge is scaled along x, with negative progress clamped to 0.
				this.sprExpGauge.transform.localScale = new Vector3(Mathf.Max(num, 0f), 1f, 1f);
			}
		}

		/// <summary>
		/// Both recovery countdowns receive the same TimeSpan, formatted by
		/// GlobalData.GetEndinTime; passing enabled as false hides them.
		/// </summary>
		public void SetStaminaTimer(bool enabled, TimeSpan staminaTime = default(TimeSpan))
		{
			if (this.objHeartRecoverTime != null)
			{
				this.objHeartRecoverTime.SetActive(enabled);
				if (enabled)
				{
					this.labelHeartRecoverTime.text = Singleton<GlobalData>.Instance.GetEndinTime(staminaTime);
				}
			}
			if (this.objTicketRecoverTime != null)
			{
				this.objTicketRecoverTime.SetActive(enabled);
				if (enabled)
				{
					this.labelTicketRecoverTime.text = Singleton<GlobalData>.Instance.GetEndinTime(staminaTime);
				}
			}
		}

		public override void Clear()
		{
			base.Clear();
			this.scriptProfileSub.Clear();
			if (this.labelCash != null)
			{
				this.labelCash.text = string.Empty;
			}
			if (this.labelChip != null)
			{
				this.labelChip.text = string.Empty;
			}
		}

		/// <summary>
		/// Blocks button clicks until SetBlock(false) or the next SetData.
		/// </summary>
		public void SetBlock(bool enabled)
		{
			this.m_block = enabled;
		}

		private void OnClickBtn(GameObject obj)
		{
			if (this.m_block)
			{
				return;
			}
			// The button sound plays for every unblocked click, before the target panel is chosen.
			MonoSingleton<SoundManager>.Instance.PlayBtnSE(null);
			if (obj == this.btnCash)
			{
				// The cash, chip and ticket buttons all open the same PanelShopBack shop on
				// different categories; the heart button opens the stamina popup instead.
				PanelPopupShop panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShop>("PanelShopBack");
				panel.Show(TableHeader.Enum_ShopCategoryType.Cash, true);
			}
			else if (obj == this.btnChip)
			{
				PanelPopupShop panel2 = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShop>("PanelShopBack");
				panel2.Show(TableHeader.Enum_ShopCategoryType.Chip, true);
			}
			else if (obj == this.btnHeart)
			{
				PanelPopupStamina panel3 = Singleton<PopupUI>.Instance.GetPanel<PanelPopupStamina>("PanelPopupStamina");
				UIPopupPanelManager.PlayPopup(panel3);
			}
			else if (obj == this.btnTicket)
			{
				PanelPopupShop panel4 = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShop>("PanelShopBack");
				panel4.Show(TableHeader.Enum_ShopCategoryType.Stamina, true);
			}
		}
	}
}
