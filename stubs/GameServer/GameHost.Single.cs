// Stand-in for the game's servers (not rebuilt): the game server's single play and rankings. The
// challenge (time attack) is a run through the ChallengePreset's stages within one ranking period,
// each start paid in stamina; the saga's hearts are the client's own, the server keeps its stages
// and medals. The rankings share one period (a week, Tables.Period) and list this server's
// players' records of it.
using System;
using System.Collections.Generic;
using System.Linq;
using NetworkCommon;
using TableHeader;

namespace StandInServer
{
    partial class GameHost
    {
        /// <summary>
        /// A new ranking period starts the challenge over.
        /// </summary>
        void StartChallengePeriod(PlayerState p)
        {
            int period = T.Period(DateTime.UtcNow);
            if (p.challengePeriod == period && p.challenge.Count == T.ChallengeIds.Count)
                return;
            p.challengePeriod = period;
            p.challenge = T.ChallengeIds.Select(id => (byte)0).ToList();
            p.challengeIndex = -1;
        }

        void SingleStart(Session s, Pack_SingleStart q)
        {
            PlayerState p = s.p;
            TableHeader_ChallengeData data;
            bool newPeriod = p.challengePeriod != T.Period(DateTime.UtcNow);
            StartChallengePeriod(p);
            Players.UpdateStamina(p);
            ErrCode code = ErrCode.None;
            if (!T.Challenges.TryGetValue(q.id, out data) || q.index < 0 || q.index >= p.challenge.Count || q.index > p.challenge.Count(r => r > 0))
                code = Refused;
            else if (newPeriod && q.index > 0)
                code = ErrCode.RankProperty_period_Changed;
            else if (p.stamina < data.DecStaminaCnt)
                code = ErrCode.Insufficient_Stamina_Count;
            if (code == ErrCode.None)
            {
                p.stamina -= data.DecStaminaCnt;
                Players.UpdateStamina(p);
                p.challengeIndex = q.index;
                RankStat stat = p.Rank(p.challengePeriod);
                if (q.index == 0)
                {
                    stat.start = DateTime.UtcNow.Ticks;
                    stat.end = 0;
                }
            }
            if (newPeriod)
                PushSingle(s);
            PushPlayer(s);
            Send(s, GS2CProtocol.SingleStartResult, new Pack_ErrCode { errCode = code });
        }

        /// <summary>
        /// A cleared stage takes the challenge's one grade; its first clear gives the stage's reward.
        /// Clearing the last stage ends the run: its time is the player's record of the period.
        /// </summary>
        void SingleEnd(Session s, bool cleared)
        {
            PlayerState p = s.p;
            var r = new Pack_SingleResult { errCode = ErrCode.SingleStage_End_StateMismatch };
            var change = new Change { single = true };
            if (p.challengeIndex >= 0 && p.challengeIndex < p.challenge.Count)
            {
                RankStat stat = p.Rank(p.challengePeriod);
                r.errCode = p.challengePeriod != T.Period(DateTime.UtcNow) ? ErrCode.RankProperty_period_Changed : ErrCode.None;
                if (cleared)
                {
                    if (p.challenge[p.challengeIndex] == 0)
                        Players.GiveReward(p, T.Challenges[T.ChallengeIds[p.challengeIndex]].Reward_ID_1, change);
                    p.challenge[p.challengeIndex] = (byte)Enum_SingleRewardType.Bronze;
                    stat.challengeLevel = (short)Math.Max(stat.challengeLevel, p.challengeIndex + 1);
                    if (p.challenge.All(c => c > 0) && stat.end == 0)
                    {
                        stat.end = DateTime.UtcNow.Ticks;
                        stat.best = stat.best == 0 ? stat.end - stat.start : Math.Min(stat.best, stat.end - stat.start);
                    }
                }
                r.startTicks = stat.start;
                r.endTicks = stat.end;
                p.challengeIndex = -1;
            }
            Push(s, change);
            Send(s, GS2CProtocol.SingleEndResult, r);
        }

        /// <summary>
        /// The saga start names the stage and the hearts left after paying for it.
        /// </summary>
        void SagaStart(Session s, Pack_SAGAStartVer2 q)
        {
            if (q.i32HeartCnt >= 0)
            {
                s.p.sagaStage = q.i32StageID;
                s.p.sagaHearts = q.i32HeartCnt;
            }
            Send(s, GS2CProtocol.SAGAStartResult);
        }

        void SagaEnd(Session s, Enum_SingleRewardType medal)
        {
            int best;
            if (s.p.sagaStage > 0 && (!s.p.sagaMedals.TryGetValue(s.p.sagaStage, out best) || best < (int)medal))
                s.p.sagaMedals[s.p.sagaStage] = (int)medal;
            s.p.sagaStage = 0;
            Send(s, GS2CProtocol.SAGAEndResult);
        }

        #region Rankings
        Pack_RankProperty RankProperties()
        {
            int period = T.Period(DateTime.UtcNow);
            Func<int, List<RankProperty>> properties = number => T.RankingProperty.Values.Select(row => new RankProperty
            {
                rankType = row.RankingType, periodNumber = number, endDateTicks = T.PeriodEnd(number), maxChallengeLevel = T.ChallengeIds.Count,
                detailIdList = DetailIds(row),
            }).ToList();
            return new Pack_RankProperty
            {
                errCode = ErrCode.None, presetID = T.ChallengePreset.Keys.First(), isAvailableInThisVersion = true,
                nowProperty = properties(period), previousProperty = properties(period - 1),
            };
        }

        /// <summary>
        /// The DetailInfoAndReward rows of a ranking: "1~5" is rows 1 to 5.
        /// </summary>
        static List<int> DetailIds(TableHeader_RankingProperty row)
        {
            return row.DetailInfoAndRewardIDs.Split(',').SelectMany(ids => { int[] r = Tables.Range(ids); return Enumerable.Range(r[0], r[1] - r[0] + 1); }).ToList();
        }

        /// <summary>
        /// The player's group in a ranking: the DetailInfoAndReward row of the property whose level
        /// range holds the player's level.
        /// </summary>
        int Group(PlayerState p, TableHeader_RankingProperty property)
        {
            List<int> ids = DetailIds(property);
            return ids.FirstOrDefault(id => { int[] r = Tables.Range(T.RankDetails[id].LevelCover); return p.level >= r[0] && p.level <= r[1]; }, ids[0]);
        }

        static long Score(RankStat stat, Enum_RankingType type)
        {
            switch (type)
            {
                case Enum_RankingType.ArcheryPoint: return stat.point;
                case Enum_RankingType.Challenge: return stat.challengeLevel;
                default: return stat.chip;
            }
        }

        RankUserItem RankItem(PlayerState p, int period, int group)
        {
            RankStat stat = p.Rank(period);
            return Make<RankUserItem>(new
            {
                sessionID = p.id, nickName = p.nickname, level = (short)p.level, nation = p.country, periodNum = period, earnedChip = stat.chip,
                startTimeTicks = stat.start, endTimeTicks = stat.end, lastChallengeLevel = stat.challengeLevel, archeryPoint = stat.point,
                subGroupID = group, subLeagueID = group, fbUserID = p.fbUserId, previousClearTicks = stat.best,
            });
        }

        /// <summary>
        /// A period's ranking as the player sees it: the players of the same group (league), of the
        /// same country (national), only the player (friends), or all, best first, as many as the
        /// group lists; the player is always in it.
        /// </summary>
        List<RankUserItem> Ranking(PlayerState me, Enum_RankingType type, int period)
        {
            TableHeader_RankingProperty property = T.RankingProperty.Values.First(r => r.RankingType == type);
            int group = Group(me, property);
            IEnumerable<PlayerState> players = Players.All.Where(p => p == me || p.ranks.ContainsKey(period) && Score(p.Rank(period), type) > 0);
            if (type == Enum_RankingType.WinningChipsMyLeague)
                players = players.Where(p => Group(p, property) == group);
            else if (type == Enum_RankingType.WinningChipsNational)
                players = players.Where(p => p.country == me.country);
            else if (type == Enum_RankingType.WinningChipsFriend)
                players = players.Where(p => p == me);
            var ordered = players.OrderByDescending(p => Score(p.Rank(period), type))
                .ThenBy(p => p.Rank(period).best == 0 ? long.MaxValue : p.Rank(period).best).ToList();
            int count = T.RankDetails[group].CalcUserCount;
            return ordered.Where((p, i) => i < count || p == me).Select(p => RankItem(p, period, group)).ToList();
        }

        void RankRecords(Session s, Pack_RankInfo q)
        {
            bool known = T.RankingProperty.Values.Any(r => r.RankingType == q.rankType);
            Send(s, GS2CProtocol.PeriodRankInfosResult, new Pack_RankRecord
            {
                sessionID = s.p.id, code = known ? ErrCode.None : Refused, rankType = q.rankType, periodNumber = q.periodNumber,
                list = known ? Ranking(s.p, q.rankType, q.periodNumber) : new List<RankUserItem>(),
            });
        }

        void MyRecord(Session s)
        {
            int period = T.Period(DateTime.UtcNow);
            TableHeader_RankingProperty league = T.RankingProperty.Values.First();
            Send(s, GS2CProtocol.MyRankItemResult, new Pack_MyRecord
            {
                sessionID = s.p.id,
                list = new[] { period - 1, period }.Where(n => n == period || s.p.ranks.ContainsKey(n)).Select(n => RankItem(s.p, n, Group(s.p, league))).ToList(),
            });
        }
        #endregion
    }
}
