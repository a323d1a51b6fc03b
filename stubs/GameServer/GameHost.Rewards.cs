// Stand-in for the game's servers (not rebuilt): the game server's rewards: gifts (the ranking
// rewards of a closed period) and their receipt, the reward center's period rewards with their
// waiting time, and the roulette drawn from its panels.
using System;
using System.Collections.Generic;
using System.Linq;
using NetworkCommon;
using TableHeader;

namespace StandInServer
{
    partial class GameHost
    {
        void RecvGift(Session s, long giftId)
        {
            var r = new Pack_RewardItems { rewardID = giftId, errCode = Refused };
            GiftInfo gift = s.p.gifts.Find(g => g.id == giftId);
            var change = new Change();
            if (gift != null)
            {
                s.p.gifts.Remove(gift);
                r.errCode = gift.expireDateTicks != 0 && gift.expireDateTicks < DateTime.UtcNow.Ticks ? ErrCode.GiftHasExpired : ErrCode.None;
            }
            if (r.errCode == ErrCode.None)
            {
                foreach (var pair in CommonDefines.GetItemIDandCounts(gift.itemTableIdAndCounts) ?? new KeyValuePair<int, int>[0])
                    Players.Give(s.p, pair.Key, pair.Value, change);
                if (gift.cash > 0) Players.Give(s.p, T.ItemOf(Enum_ItemType.Cash), gift.cash, change);
                if (gift.chip > 0) Players.Give(s.p, T.ItemOf(Enum_ItemType.Chip), gift.chip, change);
                if (gift.stamina > 0) Players.Give(s.p, T.ItemOf(Enum_ItemType.Stamina), gift.stamina, change);
                if (gift.exp > 0) Players.AddExp(s.p, gift.exp, change);
                r.updateInfos = change.updates;
                r.paybackInfos = change.paybacks;
            }
            Push(s, change);
            Send(s, GS2CProtocol.RecvGiftResult, r);
        }

        void RecvPeriodReward(Session s, int tableId)
        {
            TableHeader_RewardCenter row;
            long last;
            s.p.periodRewards.TryGetValue(tableId, out last);
            ErrCode code = !T.RewardCenter.TryGetValue(tableId, out row) ? Refused
                : DateTime.UtcNow.Ticks < last + row.PeriodTime.StringToTimeSpan().Ticks ? ErrCode.PeriodReward_Need_MoreTime : ErrCode.None;
            var change = new Change();
            if (code == ErrCode.None)
            {
                s.p.periodRewards[tableId] = DateTime.UtcNow.Ticks;
                Players.GiveReward(s.p, row.RewardID, change);
                PushPeriodRewards(s, new[] { tableId });
            }
            Push(s, change);
            Send(s, GS2CProtocol.PeriodRewardResult, new Pack_PeriodResult { errCode = code, requestTableID = tableId });
        }

        /// <summary>
        /// A spin takes the roulette's ticket (the free one comes from the reward center once per
        /// period, the premium one is bought) and gives the reward of a panel drawn at random.
        /// </summary>
        void Roulette(Session s, Enum_RouletteType type)
        {
            TableHeader_Roulette roulette = T.Roulette.Values.FirstOrDefault(r => r.RouletteType == type);
            ItemState ticket = roulette == null ? null : s.p.items.Find(i => i.table == roulette.NeedItemID);
            var r = new Pack_ResultRoulette { code = Refused };
            var change = new Change();
            if (ticket != null && ticket.dur > 0)
            {
                ticket.dur--;
                change.items.Add(ticket);
                string[] panels = roulette.PannelIDs.Split(',');
                r.rewardId = T.RoulettePannel[int.Parse(panels[_server.Random.Next(panels.Length)])].RewardID;
                r.code = ErrCode.None;
                Players.GiveReward(s.p, r.rewardId, change);
            }
            Push(s, change);
            Send(s, GS2CProtocol.ResultRoulette, r);
        }

        /// <summary>
        /// Gives the rewards of the player's closed ranking periods as gifts: in each ranking the
        /// player has a record in, the place among that period's players picks the reward of the
        /// player's group (DetailInfoAndReward); the gift waits one period.
        /// </summary>
        void SettleRanks(PlayerState p)
        {
            int now = T.Period(DateTime.UtcNow);
            foreach (var pair in p.ranks.Where(r => r.Key < now && !r.Value.settled).ToList())
            {
                pair.Value.settled = true;
                foreach (TableHeader_RankingProperty property in T.RankingProperty.Values)
                {
                    if (property.RankingType == Enum_RankingType.WinningChipsFriend)
                        continue;   // no friends: sign-in is not rebuilt
                    List<RankUserItem> list = Ranking(p, property.RankingType, pair.Key);
                    int place = list.FindIndex(item => item.SessionID == p.id) + 1;
                    if (place == 0 || Score(p.Rank(pair.Key), property.RankingType) <= 0)
                        continue;
                    TableHeader_DetailInfoAndReward detail = T.RankDetails[Group(p, property)];
                    foreach (string reward in new[] { detail.Reward1, detail.Reward2, detail.Reward3, detail.Reward4 })
                    {
                        string[] parts = reward.Split(',');
                        int[] range = Tables.Range(parts[0]);
                        TableHeader_Reward row;
                        if (place < range[0] || place > range[1] || !T.Rewards.TryGetValue(int.Parse(parts[1]), out row))
                            continue;
                        p.gifts.Add(new GiftInfo
                        {
                            id = p.nextGiftId++, itemTableIdAndCounts = row.ItemTableIDandCounts, cash = row.Cash, chip = row.Chip,
                            stamina = row.Stamina, displayIconID = row.ID, description = detail.Description + "|" + place,
                            createDateTicks = DateTime.UtcNow.Ticks, expireDateTicks = T.PeriodEnd(now),
                        });
                        break;
                    }
                }
            }
        }
    }
}
