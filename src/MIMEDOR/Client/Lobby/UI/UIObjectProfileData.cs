/*
 * Detailed profile panel built on UIObjectProfileBase. After the base fills the name, flag and
 * photo, SetData refreshes level and experience, the weekly challenge and its rank, the league
 * rank with weekly winning chips, and the classic and rush win records. Ranks are positions in
 * RankingManager lists, and records come from the matching PlayHistory entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MIMEDOR.Client.Lobby.UI
{
	public class UIObjectProfileData : UIObjectProfileBase
	{
		[SerializeField]
		private UILabel labelSessionID;

		[SerializeField]
		private UILabel labelLv;

		[SerializeField]
		private UILabel labelExp;

		[SerializeField]
		private UISprite sprExpGauge;

		[SerializeField]
		private UILabel labelRecordClassic;

		[SerializeField]
		private UILabel labelRecordRush;

		[SerializeField]
		private UISprite sprLeagueRankIcon;

		[SerializeField]
		private GameObject objLeagueRankIconDefault;

		[SerializeField]
		private UILabel labelLeagueRank;

		[SerializeField]
		private UILabel labelWeeklyWinningChips;

		[SerializeField]
		private UILabel labelChallengeRank;

		[SerializeField]
		private UILabel labelWeeklyChallenge;

		public override void SetData(UserData data)
		{
			base.SetData(data);
			this.UpdateProfileData(data.playerData);
			this.UpdateChallengeRankData(data);
			this.UpdateLeagueRankData();
			this.UpdateRecords(data);
		}

		private void UpdateProfileData(Player player)
		{
			// The session ID is shown only for players with an FBUserID.
			if (string.IsNullOrEmpty(player.FBUserID))
			{
				this.labelSessionID.text = string.Empty;
			}
			else
			{
				this.labelSessionID.text = Convert.ToString(player.SessionID);
			}
			this.labelLv.text = string.Format("{0}", player.Level);
			TableHeader.TableHeader_UserLevel data = TableManager.GetData<TableHeader.TableHeader_UserLevel>(TableManager.TableType.UserLevel, player.Level);
			TableHeader.TableHeader_UserLevel data2 = TableManager.GetData<TableHeader.TableHeader_UserLevel>(TableManager.TableType.UserLevel, player.Level + 1);
			float num = 0f;
			if (data != null && data2 != null)
			{
				// Same level-progress formula as the lobby header (Exp 150 between 100 and 300
				// gives 0.25), but here it drives the sprite's fillAmount.
				num = (float)(player.Exp - data.RequireExp) / (float)(data2.RequireExp - data.RequireExp);
			}
			this.labelExp.text = string.Format("{0:#,0.#}%", num * 100f);
			this.sprExpGauge.fillAmount = num;
		}

		private void UpdateLeagueRankData()
		{
			// Uses the current period key of WinningChipsMyLeague. Both the player's own entry and
			// the rank list must exist; otherwise the panel shows "-", "0" chips and the default
			// icon.
			int periodKeyFromProperty = Singleton<RankingManager>.Instance.GetPeriodKeyFromProperty(TableHeader.Enum_RankingType.WinningChipsMyLeague);
			RankUserItem myItem = Singleton<RankingManager>.Instance.GetMyItem(TableHeader.Enum_RankingType.WinningChipsMyLeague, periodKeyFromProperty);
			List<RankUserItem> rankData = Singleton<RankingManager>.Instance.GetRankData(TableHeader.Enum_RankingType.WinningChipsMyLeague);
			if (rankData != null && myItem != null)
			{
				int num = 0;
				// The rank is 1-based and the last matching entry wins, so a match at index 2
				// shows "#3". The match uses UserManager's local user, not the player passed to
				// SetData.
				for (int i = 0; i < rankData.Count; i++)
				{
					if (rankData[i].SessionID == Singleton<UserManager>.Instance.LocalUser.playerData.SessionID)
					{
						num = i + 1;
					}
				}
				if (num > 0)
				{
					this.labelLeagueRank.text = string.Format("#{0}", num);
				}
				else
				{
					this.labelLeagueRank.text = "-";
				}
				this.labelWeeklyWinningChips.text = string.Format("{0:#,0}", myItem.Chip);
				// The icon row is looked up by the entry's SubLeagueID; a missing row falls back
				// to the default icon object.
				TableHeader.TableHeader_DetailInfoAndReward data = TableManager.GetData<TableHeader.TableHeader_DetailInfoAndReward>(TableManager.TableType.DetailInfoAndReward, myItem.SubLeagueID);
				if (data != null)
				{
					this.sprLeagueRankIcon.gameObject.SetActive(true);
					this.objLeagueRankIconDefault.SetActive(false);
					this.sprLeagueRankIcon.spriteName = data.RankingIconImgID;
				}
				else
				{
					this.sprLeagueRankIcon.gameObject.SetActive(false);
					this.objLeagueRankIconDefault.SetActive(true);
				}
			}
			else
			{
				this.labelLeagueRank.text = "-";
				this.labelWeeklyWinningChips.text = "0";
				this.sprLeagueRankIcon.gameObject.SetActive(false);
				this.objLeagueRankIconDefault.SetActive(true);
			}
		}

		private void UpdateChallengeRankData(UserData data)
		{
			int num = 0;
			int num2 = 0;
			// With histories present, the Challenge entry gives current/total stages, or 0/0 if
			// there is none. With no histories at all, the total is the challenge preset count, so
			// 5 presets show "0/5".
			if (data.SingleHistories.Count > 0)
			{
				SingleHistory singleHistory = data.SingleHistories.Find((SingleHistory r) => r.Type == TableHeader.Enum_SinglePlayType.Challenge);
				if (singleHistory != null)
				{
					num = singleHistory.GetTotalStage();
					num2 = singleHistory.GetChallengeCurrentStage(false);
				}
			}
			else if (Singleton<GameObjectNetworkFrame>.Instance.challenge_preset != null)
			{
				num = Singleton<GameObjectNetworkFrame>.Instance.challenge_preset.Length;
			}
			this.labelWeeklyChallenge.text = string.Format("{0}/{1}", num2, num);
			int periodKeyFromProperty = Singleton<RankingManager>.Instance.GetPeriodKeyFromProperty(TableHeader.Enum_RankingType.Challenge);
			RankUserItem myItem = Singleton<RankingManager>.Instance.GetMyItem(TableHeader.Enum_RankingType.Challenge, periodKeyFromProperty);
			List<RankUserItem> rankData = Singleton<RankingManager>.Instance.GetRankData(TableHeader.Enum_RankingType.Challenge);
			if (rankData != null && myItem != null)
			{
				int num3 = 0;
				for (int i = 0; i < rankData.Count; i++)
				{
					if (rankData[i].SessionID == Singleton<UserManager>.Instance.LocalUser.playerData.SessionID)
					{
						num3 = i + 1;
					}
				}
				if (num3 > 0)
				{
					this.labelChallengeRank.text = string.Format("#{0}", num3);
				}
				else
				{
					this.labelChallengeRank.text = "-";
				}
			}
			else
			{
				this.labelChallengeRank.text = "-";
			}
		}

		private void UpdateRecords(UserData data)
		{
			// num receives wins (SecondCount) and num2 the total (FirstCount). For example, 3 wins
			// of 8 shows "3/8(37.5%)", and a zero total shows 0.0%.
			this.GetHistory(data, TableHeader.Enum_PlayHistoryType.ScoreCount, out int num, out int num2);
			float num3 = 0f;
			if (num2 > 0)
			{
				num3 = (float)num / (float)num2 * 100f;
			}
			this.labelRecordClassic.text = string.Format("{0}/{1}({2:F1}%)", num, num2, num3);
			// Rewrites the weekly chips already set by UpdateLeagueRankData, from the same lookup,
			// when an entry exists.
			RankUserItem myItem = Singleton<RankingManager>.Instance.GetMyItem(TableHeader.Enum_RankingType.WinningChipsMyLeague, Singleton<RankingManager>.Instance.GetPeriodKeyFromProperty(TableHeader.Enum_RankingType.WinningChipsMyLeague));
			if (myItem != null)
			{
				this.labelWeeklyWinningChips.text = string.Format("{0:#,0}", myItem.Chip);
			}
			this.GetHistory(data, TableHeader.Enum_PlayHistoryType.Rush, out num, out num2);
			num3 = 0f;
			if (num2 > 0)
			{
				num3 = (float)num / (float)num2 * 100f;
			}
			this.labelRecordRush.text = string.Format("{0}/{1}({2:F1}%)", num, num2, num3);
		}

		private void GetHistory(UserData data, TableHeader.Enum_PlayHistoryType type, out int win_count, out int total_count)
		{
			// Both outputs stay 0 when no history of the type exists; Find takes the first match.
			total_count = (win_count = 0);
			PlayHistory playHistory = data.Histories.Find((PlayHistory p) => p.Type == type);
			if (playHistory != null)
			{
				total_count = playHistory.FirstCount;
				win_count = playHistory.SecondCount;
			}
		}

		public override void Clear()
		{
			base.Clear();
		}
	}
}
