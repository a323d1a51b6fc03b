/*
 * In-game player profile that adds a background and an effect sprite chosen by whether the player
 * is local, a turn animation, and a button that opens the profile popup. SetData stores the
 * player. SetTurn compares each next player with it and plays the active or inactive clip.
 */
using UnityEngine;

namespace MIMEDOR.Client.Lobby.UI
{
	public class UIObjectProfileIngame : UIObjectProfileBase
	{
		/// <summary>
		/// Index 0 is the active clip and 1 the inactive one; the two arrays below use 0 for the
		/// local player and 1 for others.
		/// </summary>
		private static string[] ANI_NAME = new string[]
		{
			"PvPProfileActive",
			"PvPProfileInactive"
		};

		private static string[] PROFILE_BG_NAME = new string[]
		{
			"InPvpPlayerBg1",
			"InPvpPlayerBg2"
		};

		private static string[] PROFILE_EFF_NAME = new string[]
		{
			"SquareEffBlue",
			"SquareEffRed"
		};

		[SerializeField]
		private Animation aniCtrl;

		[SerializeField]
		private UISprite sprBG;

		[SerializeField]
		private UISprite sprEff;

		[SerializeField]
		private GameObject btnProfile;

		private bool m_isTurnActivated;

		private Player m_targetplayer;

		protected override void OnAwake()
		{
			base.OnAwake();
			if (this.btnProfile != null)
			{
				UIEventListener.Get(this.btnProfile).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
			}
		}

		public override void Clear()
		{
			base.Clear();
			// Passes the active clip name to AniUtility.Reset and forgets the player and turn
			// state.
			if (this.aniCtrl != null)
			{
				AniUtility.Reset(this.aniCtrl, UIObjectProfileIngame.ANI_NAME[0]);
			}
			this.m_isTurnActivated = false;
			this.m_targetplayer = null;
		}

		public override void SetData(UserData data)
		{
			base.SetData(data);
			this.m_targetplayer = data.playerData;
			bool flag = Singleton<UserManager>.Instance.IsLocalPlayer(this.m_targetplayer);
			int num = flag ? 0 : 1;
			this.sprBG.spriteName = UIObjectProfileIngame.PROFILE_BG_NAME[num];
			this.sprEff.spriteName = UIObjectProfileIngame.PROFILE_EFF_NAME[num];
		}

		public void SetTurn(Player next_player)
		{
			if (this.aniCtrl == null)
			{
				return;
			}
			// Reference comparison, so SetTurn must receive the same Player instance that was
			// passed to SetData.
			bool flag = (object)next_player == (object)this.m_targetplayer;
			if (flag)
			{
				AniUtility.ResetPlay(this.aniCtrl, UIObjectProfileIngame.ANI_NAME[0]);
			}
			else if (this.m_isTurnActivated)
			{
				// Reached only when this profile was active, so the inactive clip is not replayed
				// on every other player's turn.
				AniUtility.ResetPlay(this.aniCtrl, UIObjectProfileIngame.ANI_NAME[1]);
			}
			this.m_isTurnActivated = flag;
		}

		private void OnClickBtn(GameObject obj)
		{
			if (obj == this.btnProfile)
			{
				PanelPopupProfile panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupProfile>("PanelPopupProfile");
				// The popup is told whether the shown player is the local one.
				panel.Show(Singleton<UserManager>.Instance.IsLocalPlayer(this.m_targetplayer));
			}
		}
	}
}
