// Stand-in for the game's servers (not rebuilt): the game server's PvP. Players wait per stage;
// two on the same stage meet, else after the stage's FindPersonLimitSec an AI rival from the
// DummyAIData table joins (its _aiLevel above 0: the client flies the AI's arrows to the results
// this server draws). The match follows the client's rules (PlayRule, RulesMatchPoints, RulesBingo,
// RulesShootingRace) so its turns, sets and winner agree with what the client shows.
using System;
using System.Collections.Generic;
using System.Linq;
using Nettention.Proud;
using NetworkCommon;
using TableHeader;

namespace StandInServer
{
    enum RuleKind { Sets, Bingo, Rush }

    class Seat
    {
        public Match match;
        public GameHost.Session s;
        public PlayerState p;
        public bool ai, left, ready, synced, rematch;
        public int team, points, total, fired;
        public ushort distance;
        public int[] setScores;
        public List<short> card = new List<short>();
        public HashSet<int> gained = new HashSet<int>();
        public List<int> reserved = new List<int>();
    }

    class Match
    {
        public TableHeader_PvPStageInfo info;
        public RuleKind kind;
        public Seat[] seats;
        public int seed, set, turn, shots;
        public bool started, ended;
        public DateTime turnDeadline, aiShotAt, roundStart, roundEnd;
    }

    partial class GameHost
    {
        static readonly TimeSpan AiAimTime = TimeSpan.FromSeconds(3), TurnGrace = TimeSpan.FromSeconds(2);
        const int BingoSize = 4;

        class Waiter
        {
            public Session s;
            public int stage;
            public DateTime since;
        }

        readonly List<Waiter> _waiting = new List<Waiter>();
        readonly List<Match> _matches = new List<Match>();

        IEnumerable<Seat> Humans(Match m) { return m.seats.Where(x => !x.ai && !x.left); }

        Seat Rival(Session s)
        {
            return s.seat == null ? null : s.seat.match.seats.FirstOrDefault(x => x != s.seat && !x.left);
        }

        void SendAll(Match m, RmiID id, Packable packet = null)
        {
            foreach (Seat seat in Humans(m))
                Send(seat.s, id, packet);
        }

        #region Entry
        void MatchEnter(Session s, int stage)
        {
            if (s.seat != null && s.seat.match.ended)
                MatchLeave(s);      // a new search from the results leaves the last match
            TableHeader_PvPStageInfo info;
            ErrCode code = s.seat != null || _waiting.Exists(w => w.s == s) ? ErrCode.MatchStateMismatch
                : !T.PvPStages.TryGetValue(stage, out info) || s.p.chip < info.EntryFee + info.RentFee ? Refused : ErrCode.None;
            Send(s, GS2CProtocol.MatchEnterResult, new Pack_ErrCode { errCode = code });
            if (code != ErrCode.None)
                return;
            Waiter other = _waiting.FirstOrDefault(w => w.stage == stage);
            if (other == null)
            {
                _waiting.Add(new Waiter { s = s, stage = stage, since = DateTime.UtcNow });
                return;
            }
            _waiting.Remove(other);
            StartMatch(T.PvPStages[stage], other.s, s);
        }

        void MatchCancel(Session s, bool reply = true)
        {
            bool removed = _waiting.RemoveAll(w => w.s == s) > 0;
            if (reply)
                Send(s, GS2CProtocol.MatchEnterCancel, new Pack_ErrCode { errCode = removed ? ErrCode.None : ErrCode.MatchStateMismatch });
        }

        void UserCount(Session s)
        {
            Send(s, GS2CProtocol.PvPStageUserCountResult, new Pack_MatchUserCount
            {
                lists = T.PvPStages.Keys.Select(id => new MatchUserCountInfo
                {
                    tableID = id, waitUserCount = _waiting.Count(w => w.stage == id),
                    playUserCount = _matches.Where(m => m.info.ID == id).Sum(m => Humans(m).Count()),
                }).ToList(),
            });
        }

        /// <summary>
        /// The AI rival: a DummyAIData row whose level range holds the player's level, at that level,
        /// with the best standard gear the level allows.
        /// </summary>
        Seat MakeAi(PlayerState player)
        {
            var rows = T.DummyAI.Values.Where(r => { int[] l = Tables.Range(r.CoverLevel); return player.level >= l[0] && player.level <= l[1]; }).ToList();
            TableHeader_DummyAIData row = rows.Count > 0 ? rows[_server.Random.Next(rows.Count)] : T.DummyAI.Values.Last();
            int[] range = Tables.Range(row.CoverLevel);
            var ai = new PlayerState { id = 900000000 + row.ID, nickname = row.Name, country = row.ContryCode, level = Math.Min(Math.Max(player.level, range[0]), range[1]) };
            ai.equip = T.Items.Values.Where(b => b.ItemType == Enum_ItemType.Equipment && b.EquipClass == Enum_EquipClass.Standard && b.RequiredLevel <= ai.level)
                .GroupBy(b => b.EquipType).Select(g => g.OrderBy(b => b.RequiredLevel).Last().ID).ToList();
            return new Seat { p = ai, ai = true };
        }

        void StartMatch(TableHeader_PvPStageInfo info, Session a, Session b)
        {
            var seats = new List<Seat> { new Seat { s = a, p = a.p }, b != null ? new Seat { s = b, p = b.p } : MakeAi(a.p) };
            if (_server.Random.Next(2) == 1)
                seats.Reverse();
            var m = new Match
            {
                info = info, seats = seats.ToArray(),
                kind = info.RuleType == Enum_PlayRuleType.Bingo ? RuleKind.Bingo : info.TurnType == Enum_TurnType.Concurrent ? RuleKind.Rush : RuleKind.Sets,
            };
            for (int i = 0; i < seats.Count; ++i)
            {
                seats[i].team = i;
                seats[i].match = m;
                if (!seats[i].ai)
                    seats[i].s.seat = seats[i];
            }
            _matches.Add(m);
            BeginMatch(m);
        }

        /// <summary>
        /// A match (or a rematch) begins: the fees are paid, each player gets its team in its player
        /// data, the rival, and the match info with the seed and the bingo cards.
        /// </summary>
        void BeginMatch(Match m)
        {
            m.seed = _server.Random.Next();
            m.set = m.turn = m.shots = 0;
            m.started = m.ended = false;
            m.turnDeadline = m.aiShotAt = m.roundStart = m.roundEnd = default(DateTime);
            var random = new Random(m.seed);
            foreach (Seat seat in m.seats)
            {
                seat.points = seat.total = seat.fired = 0;
                seat.distance = ushort.MaxValue;
                seat.setScores = new int[m.info.SetCount + 2];
                seat.ready = seat.synced = seat.rematch = false;
                seat.gained.Clear();
                seat.reserved.Clear();
                seat.card = m.kind != RuleKind.Bingo ? new List<short>()
                    : Enumerable.Range(1, BingoSize * BingoSize).Select(n => (short)n).OrderBy(n => random.Next()).ToList();
                if (!seat.ai)
                    seat.p.chip -= m.info.EntryFee + m.info.RentFee;
            }
            foreach (Seat seat in Humans(m))
            {
                Seat rival = m.seats.First(x => x != seat);
                PushPlayer(seat.s);
                Send(seat.s.host, GS2CProtocol.MatchCompetitorInfo, MakePlayer(rival.p, rival.team, rival.ai ? rival.p.level : 0).GetMessage(GS2CProtocol.MatchCompetitorInfo, ePackableLayer.Detail));
                if (!rival.ai)
                    PushHistory(seat.s, rival.p, (int)m.info.HistoryType, GS2CProtocol.MatchCompetitorHistory);
                Send(seat.s, GS2CProtocol.MatchInfo, new Pack_MatchInfo { pvpTableID = m.info.ID, randomSeed = m.seed, myNumList = seat.card, competitorNumList = rival.card });
                Players.Save(seat.p);
            }
        }
        #endregion

        #region Play
        void MatchReady(Session s)
        {
            Match m = s.seat == null ? null : s.seat.match;
            if (m == null || m.started)
                return;
            s.seat.ready = true;
            if (Humans(m).All(x => x.ready))
            {
                m.started = true;
                SendAll(m, GS2CProtocol.MatchStart);
            }
        }

        /// <summary>
        /// Each turn the players' clients sync; when all have, the turn starts (RoundStart), and the
        /// AI aims if it is its turn. In the rush the first sync starts the round's clock.
        /// </summary>
        void RoundSync(Session s)
        {
            Match m = s.seat == null ? null : s.seat.match;
            if (m == null || !m.started || m.ended)
                return;
            s.seat.synced = true;
            if (!Humans(m).All(x => x.synced))
                return;
            foreach (Seat seat in m.seats)
                seat.synced = false;
            SendAll(m, GS2CProtocol.RoundStart);
            DateTime now = DateTime.UtcNow;
            if (m.kind == RuleKind.Rush)
            {
                if (m.roundStart == default(DateTime))
                {
                    m.roundStart = now;
                    m.roundEnd = m.info.RoundTimeoutSec > 0 ? now.AddSeconds(m.info.RoundTimeoutSec) : default(DateTime);
                }
                if (m.seats.Any(x => x.ai))
                    m.aiShotAt = now + AiAimTime;
                return;
            }
            Seat turn = m.seats[m.turn];
            turn.reserved.Clear();
            if (turn.ai)
                m.aiShotAt = now + AiAimTime;
        }

        void StartCheckTimeOut(Session s)
        {
            Match m = s.seat == null ? null : s.seat.match;
            if (m != null && m.started && !m.ended && m.kind != RuleKind.Rush && m.seats[m.turn] == s.seat && m.info.TurnTimeoutSec > 0)
                m.turnDeadline = DateTime.UtcNow.AddSeconds(m.info.TurnTimeoutSec) + TurnGrace;
        }

        void MatchFrame()
        {
            DateTime now = DateTime.UtcNow;
            foreach (Waiter w in _waiting.Where(w => now - w.since >= TimeSpan.FromSeconds(T.PvPStages[w.stage].FindPersonLimitSec)).ToList())
            {
                _waiting.Remove(w);
                StartMatch(T.PvPStages[w.stage], w.s, null);
            }
            foreach (Match m in _matches.Where(m => m.started && !m.ended).ToList())
            {
                if (m.turnDeadline != default(DateTime) && now >= m.turnDeadline)
                {
                    // The turn ran out: the shot counts as a time-out; no table names a penalty,
                    // so the rival is credited 0 points.
                    Seat late = m.seats[m.turn];
                    SendAll(m, GS2CProtocol.TimeOutPenalty, new Pack_TimeOutPenalty { meriteSessionID = m.seats.First(x => x != late).p.id, point = 0 });
                    Shot(late, new HitSync { distanceFromCenter = ushort.MaxValue, timeOut = true });
                }
                if (m.aiShotAt != default(DateTime) && now >= m.aiShotAt)
                {
                    m.aiShotAt = default(DateTime);
                    Seat ai = m.seats.First(x => x.ai);
                    Shot(ai, AiHit(m, ai));
                }
                if (m.roundEnd != default(DateTime) && now >= m.roundEnd)
                    EndMatch(m, Best(m, x => x.total), null);
            }
        }

        /// <summary>
        /// A shot: its points go to the shooter's set, the next turn and set follow as in the
        /// client's PlayRule.CalcNext, and both players get the hit with them (HitAndTurnSync). A set
        /// that ends is scored by the rule, which may end the match.
        /// </summary>
        void Shot(Seat seat, HitSync hit)
        {
            Match m = seat.match;
            if (m == null || !m.started || m.ended || hit == null || (m.kind != RuleKind.Rush && m.seats[m.turn] != seat))
                return;
            m.turnDeadline = default(DateTime);
            if (!seat.ai && !hit.timeOut)
                Wear(seat.s);
            bool extension = m.kind == RuleKind.Sets && m.set >= m.info.SetCount;
            int points = hit.timeOut ? 0 : hit.shotedList.Sum(h => h.point);
            seat.setScores[Math.Min(m.set, seat.setScores.Length - 1)] += points;
            seat.total += points;
            if (m.kind == RuleKind.Bingo)
                seat.gained.UnionWith(hit.shotedList.Select(h => (int)h.point));
            if (extension)
                seat.distance = hit.distanceFromCenter;
            seat.fired++;
            m.shots++;

            int teams = m.seats.Length, nextSet = m.set, nextTeam = m.turn;
            int arrows = extension ? 1 : m.info.RoundArrowCount;
            if (m.kind != RuleKind.Rush && arrows > 0)
            {
                nextTeam = Enumerable.Range(1, teams).Select(i => (m.turn + i) % teams).Where(t => m.seats[t].fired < arrows).DefaultIfEmpty(-1).First();
                if (nextTeam < 0)
                {
                    nextSet = m.set + 1;
                    nextTeam = nextSet % teams;
                }
            }
            bool setOver = nextSet > m.set, end = false;
            Seat winner = null;
            if (m.kind == RuleKind.Bingo)
            {
                end = (m.info.EndScore > 0 && m.seats.Any(x => Lines(x) >= m.info.EndScore)) || (setOver && nextSet >= Math.Max(m.info.SetCount, 1));
                winner = Best(m, Lines);
            }
            else if (m.kind == RuleKind.Sets && setOver)
            {
                end = ScoreSet(m, extension);
                winner = Best(m, x => x.points);
            }

            SendAll(m, GS2CProtocol.HitAndTurnSync, new Pack_HitSync
            {
                hitSessionID = seat.p.id, hit = hit, turnIndex = (sbyte)nextTeam, setCount = (byte)nextSet, arrowCount = (ushort)m.shots, extendMatch = extension,
            });
            m.set = nextSet;
            m.turn = nextTeam;
            if (setOver)
                foreach (Seat x in m.seats)
                    x.fired = 0;
            if (end)
                EndMatch(m, winner, null);
            else if (m.kind == RuleKind.Rush ? seat.ai : m.seats[nextTeam].ai && !setOver && nextTeam == seat.team)
                m.aiShotAt = DateTime.UtcNow + AiAimTime;     // the AI shoots on without a new turn
        }

        /// <summary>
        /// RulesMatchPoints: the higher set score takes 2 set points, a tie 1 each; the match ends at
        /// EndScore or after the last set, unless the players are tied and the stage shoots off: one
        /// arrow each, the higher score, then the arrow nearer the centre, takes 1 point.
        /// </summary>
        bool ScoreSet(Match m, bool extension)
        {
            Seat a = m.seats[0], b = m.seats[1];
            int diff = a.setScores[m.set] - b.setScores[m.set];
            if (extension)
            {
                if (diff == 0)
                    diff = b.distance - a.distance;
                if (diff != 0)
                    (diff > 0 ? a : b).points += 1;
                return true;
            }
            if (diff == 0)
            {
                a.points += 1;
                b.points += 1;
            }
            else
                (diff > 0 ? a : b).points += 2;
            bool reached = m.info.EndScore > 0 && m.seats.Any(x => x.points >= m.info.EndScore);
            bool last = m.set + 1 >= Math.Max(m.info.SetCount, 1);
            return reached || (last && !(a.points == b.points && m.info.DrawType == Enum_DrawType.ShootOff));
        }

        /// <summary>
        /// RulesBingo: the completed rows, columns and diagonals of the seat's card.
        /// </summary>
        static int Lines(Seat seat)
        {
            if (seat.card.Count < BingoSize * BingoSize)
                return 0;
            Func<int, int, int> cell = (line, i) => line < BingoSize ? line * BingoSize + i : line < BingoSize * 2 ? i * BingoSize + line - BingoSize
                : line == BingoSize * 2 ? (i + 1) * (BingoSize - 1) : i * (BingoSize + 1);
            return Enumerable.Range(0, BingoSize * 2 + 2).Count(line => Enumerable.Range(0, BingoSize).All(i => seat.gained.Contains(seat.card[cell(line, i)])));
        }

        static Seat Best(Match m, Func<Seat, int> score)
        {
            int a = score(m.seats[0]), b = score(m.seats[1]);
            return a == b ? null : a > b ? m.seats[0] : m.seats[1];
        }

        /// <summary>
        /// The AI's shot: a score around the stage's AIDefaultAvgScore (give or take AILevelGap) on a
        /// target the field shows now, or an unmarked number of its bingo card.
        /// </summary>
        HitSync AiHit(Match m, Seat ai)
        {
            Random random = _server.Random;
            TableHeader_TargetData target = T.Targets[AiTarget(m)];
            int point;
            if (m.kind == RuleKind.Bingo)
            {
                var open = ai.card.Where(n => !ai.gained.Contains(n)).ToList();
                point = open.Count > 0 ? open[random.Next(open.Count)] : 0;
            }
            else
            {
                int aim = random.Next(m.info.AIDefaultAvgScore - m.info.AILevelGap, m.info.AIDefaultAvgScore + m.info.AILevelGap + 1);
                point = T.ScoreAreas.Values.Where(r => r.GroupID == target.TargetScoreAreaGroupID).Select(r => r.Score).Concat(new[] { 0 })
                    .OrderBy(score => Math.Abs(score - aim)).First();
            }
            float unit = target.Radius * 100f;
            return new HitSync
            {
                distanceFromCenter = (ushort)Math.Max(0, (10 - point) * unit + random.NextDouble() * unit * 0.9),
                shotedList = new List<HitInfo> { new HitInfo { targetId = target.ID, point = (short)point } },
            };
        }

        /// <summary>
        /// A target of the round factor the field uses now, placed as FieldManager places them from
        /// the match seed.
        /// </summary>
        int AiTarget(Match m)
        {
            TableHeader_FieldData field = T.Fields[m.info.FieldDataID];
            var factors = T.RoundFactors.Values.Where(f => f.GroupID == field.RoundFactorGroupID).ToList();
            int now = field.FactorApplyType == Enum_RoundFactorType.FrameIndex ? m.set + 1 : (int)(DateTime.UtcNow - m.roundStart).TotalSeconds;
            int index = Math.Max(0, factors.FindLastIndex(f => f.Round <= now));
            var random = new RandomGenerator();
            random.Init(m.seed, 5);
            string[] groups = factors[index].TargetGroupID.Split(',');
            int group = int.Parse(groups.Length == 1 ? groups[0] : groups[random.GetRange(index, 0, groups.Length)]);
            var targets = T.TargetGroups.Values.Where(g => g.GroupID == group).Select(g => g.TargetID).ToList();
            return targets[_server.Random.Next(targets.Count)];
        }
        #endregion

        #region End, rematch, leave
        /// <summary>
        /// The winner takes the pot less both rent fees (twice the entry fee, as PanelVSResult shows
        /// it) and its gear's WinnerBonus percent of the stake (entry and rent fees), the loser its
        /// gear's CheerUpBonus percent of it (as PanelVSResult shows both), a draw gives
        /// the entry fee back; experience by the stage, the history and the period's
        /// ranking records are kept. One who left gets nothing but the loss.
        /// </summary>
        void EndMatch(Match m, Seat winner, Seat leaver)
        {
            m.ended = true;
            m.turnDeadline = m.aiShotAt = m.roundEnd = default(DateTime);
            int stake = m.info.EntryFee + m.info.RentFee, type = (int)m.info.HistoryType;
            foreach (Seat seat in m.seats.Where(x => !x.ai))
            {
                PlayerState p = seat.p;
                int[] counts;
                if (!p.histories.TryGetValue(type, out counts))
                    p.histories[type] = counts = new int[2];
                counts[0]++;
                if (seat == winner)
                    counts[1]++;
                if (seat == leaver || seat.left)
                {
                    Players.Save(p);
                    continue;
                }
                bool draw = winner == null;
                int earned = seat == winner ? m.info.EntryFee * 2 : draw ? m.info.EntryFee : 0;
                int extra = draw ? 0 : Players.EffectValue(p, seat == winner ? Enum_EffectType.WinnerBonus : Enum_EffectType.CheerUpBonus) * stake / 100;
                var change = new Change { player = true };
                p.chip = Math.Min(p.chip + earned + extra, T.Config("MaximumChip"));
                Players.AddExp(p, seat == winner ? m.info.WinnerExp : draw ? m.info.DrawExp : m.info.LoserExp, change);
                RankStat stat = p.Rank(T.Period(DateTime.UtcNow));
                stat.chip += earned + extra;
                stat.point += seat.total;
                Push(seat.s, change);
                PushHistory(seat.s, p, type, GS2CProtocol.PvPHistoryData);
                Send(seat.s, GS2CProtocol.MatchEnd, new Pack_MatchEnd
                {
                    reMatch = leaver == null, leftUser = leaver != null, endType = draw ? CommonDefines.MatchEndType.Draw : CommonDefines.MatchEndType.HasWinner,
                    winnerSessionID = (winner ?? m.seats[0]).p.id, youEarnedChip = earned, youExtraChip = extra,
                });
                Players.Save(p);
            }
        }

        /// <summary>
        /// After the end both may play again: the first asking waits for the other (an AI agrees),
        /// then the rematch begins with the fees paid again.
        /// </summary>
        void Rematch(Session s)
        {
            Match m = s.seat == null ? null : s.seat.match;
            Seat rival = Rival(s);
            if (m == null || !m.ended || rival == null || Humans(m).Any(x => x.p.chip < m.info.EntryFee + m.info.RentFee))
            {
                Send(s, GS2CProtocol.ReMatchResult, new Pack_ErrCode { errCode = Refused });
                return;
            }
            s.seat.rematch = true;
            if (!rival.ai && !rival.rematch)
            {
                Send(rival.s, GS2CProtocol.CompetitorReMatchrequested);
                return;
            }
            SendAll(m, GS2CProtocol.ReMatchResult, new Pack_ErrCode { errCode = ErrCode.None });
            BeginMatch(m);
        }

        /// <summary>
        /// Leaving ends a match under way in the rival's favour; both hear who left (MatchPlayerLeave).
        /// </summary>
        void MatchLeave(Session s)
        {
            MatchCancel(s, false);
            Seat seat = s.seat;
            if (seat == null)
            {
                Send(s, GS2CProtocol.MatchPlayerLeave, new Pack_Int64 { bigInt = s.p.id });
                return;
            }
            Match m = seat.match;
            if (!m.ended)
                EndMatch(m, Rival(s), seat);
            SendAll(m, GS2CProtocol.MatchPlayerLeave, new Pack_Int64 { bigInt = s.p.id });
            seat.left = true;
            s.seat = null;
            if (!Humans(m).Any())
                _matches.Remove(m);
        }

        /// <summary>
        /// A relay (2099: an inner id and its arguments) goes as it came to the rival, if a player.
        /// </summary>
        void Relay(Session s, Message m)
        {
            Seat rival = Rival(s);
            if (rival == null || rival.ai)
                return;
            var copy = new Message();
            m.ReadOffset = 0;
            byte b;
            while (m.Read(out b))
                copy.Write(b);
            Send(rival.s.host, C2GSProtocol.RelayRequest, copy);
        }
        #endregion
    }
}
