/*
 * Offline profile header variant that shows stamina and its recovery countdown; its cash, chip and
 * stamina buttons only play the button sound.
 */
using System;
using UnityEngine;

namespace MIMEDOR.Client.Lobby.UI
{
	public class UIObjectProfileOffline : UIObjectProfileRecord
	{
		[SerializeField]
		private GameObject btnCash;

		[SerializeField]
		private GameObject btnChip;

		[SerializeField]
		private GameObject btnStamina;

		[SerializeField]
		private UILabel labelStamina;

		[SerializeField]
		private UILabel labelStaminaRecoverTime;

		[SerializeField]
		private GameObject objStaminaRecoverTime;

		protected override void OnAwake()
		{
			base.OnAwake();
			if (this.btnCash != null)
			{
				UIEventListener.Get(this.btnCash).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
			}
			if (this.btnChip != null)
			{
				UIEventListener.Get(this.btnChip).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
			}
			if (this.btnStamina != null)
			{
				UIEventListener.Get(this.btnStamina).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
			}
		}

		/// <summary>
		/// base.SetData is not called, so only the stamina label is refreshed; the recovery timer
		/// is hidden at the max and shown only through SetStaminaTimer.
		/// </summary>
		public override void SetData(UserData data)
		{
			if (this.labelStamina != null)
			{
				TableHeader.TableHeader_CommonConfig data2 = TableManager.GetData<TableHeader.TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "Stamina_Max");
				this.labelStamina.text = string.Format("{0}/{1}", data.playerData.GetDisplayStamina(), data2.Value1);
				if (data.playerData.Stamina >= int.Parse(data2.Value1))
				{
					this.objStaminaRecoverTime.SetActive(false);
				}
			}
		}

		public void SetStaminaTimer(bool enabled, TimeSpan staminaTime = default(TimeSpan))
		{
			this.objStaminaRecoverTime.SetActive(enabled);
			if (enabled)
			{
				// Shows the largest nonzero unit of the countdown: 1 h 20 m gives "1H", 5 m 30 s
				// gives "5M", and 45 s gives "45S".
				if (staminaTime.Hours > 0)
				{
					this.labelStaminaRecoverTime.text = string.Format("{0}H", staminaTime.Hours);
				}
				else if (staminaTime.Minutes > 0)
				{
					this.labelStaminaRecoverTime.text = string.Format("{0}M", staminaTime.Minutes);
				}
				else
				{
					this.labelStaminaRecoverTime.text = string.Format("{0}S", staminaTime.Seconds);
				}
			}
		}

		/// <summary>
		/// Empty override, so the base Clear does not run.
		/// </summary>
		public override void Clear()
		{
		}

		/// <summary>
		/// Every bound button only plays the click sound.
		/// </summary>
		private void OnClickBtn(GameObject obj)
		{
			MonoSingleton<SoundManager>.Instance.PlayBtnSE(null);
		}
	}
}
