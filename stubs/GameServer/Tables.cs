// Stand-in for the game's servers (not rebuilt): the shipped tables the server's rules come from,
// read once through the game's own TableManager and kept apart from it (the client in the same
// process clears and reloads TableManager at its start).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NetworkCommon;
using TableHeader;

namespace StandInServer
{
    class Tables
    {
        public readonly Dictionary<int, TableHeader_Store> Store;
        public readonly Dictionary<int, TableHeader_ItemBase> Items;
        public readonly Dictionary<int, TableHeader_ItemDetail_Package> Packages;
        public readonly Dictionary<string, TableHeader_ItemEffect> Effects;
        public readonly TableHeader_AccountCreateReward AccountCreateReward;
        public readonly Dictionary<int, TableHeader_UserLevel> Levels;
        public readonly Dictionary<int, TableHeader_Reward> Rewards;
        public readonly Dictionary<int, TableHeader_RewardCenter> RewardCenter;
        public readonly Dictionary<int, TableHeader_Roulette> Roulette;
        public readonly Dictionary<int, TableHeader_RoulettePannel> RoulettePannel;
        public readonly Dictionary<int, TableHeader_RankingProperty> RankingProperty;
        public readonly Dictionary<int, TableHeader_DetailInfoAndReward> RankDetails;
        public readonly Dictionary<int, TableHeader_ChallengePreset> ChallengePreset;
        public readonly Dictionary<int, TableHeader_ChallengeData> Challenges;
        public readonly Dictionary<int, TableHeader_PvPStageInfo> PvPStages;
        public readonly Dictionary<int, TableHeader_DummyAIData> DummyAI;
        public readonly Dictionary<int, TableHeader_FieldData> Fields;
        public readonly Dictionary<int, TableHeader_RoundFactorGroup> RoundFactors;
        public readonly Dictionary<int, TableHeader_TargetGroup> TargetGroups;
        public readonly Dictionary<int, TableHeader_TargetData> Targets;
        public readonly Dictionary<int, TableHeader_TargetScoreAreaGroup> ScoreAreas;
        readonly Dictionary<string, TableHeader_CommonConfig> _config;

        public Tables(string file)
        {
            Singleton<TableManager>.Instance.Clear();
            Singleton<TableManager>.Instance.LoadTables(file);
            Store = Get<int, TableHeader_Store>();
            Items = Get<int, TableHeader_ItemBase>();
            Packages = Get<int, TableHeader_ItemDetail_Package>();
            Effects = Get<string, TableHeader_ItemEffect>();
            AccountCreateReward = Get<int, TableHeader_AccountCreateReward>().Values.First();
            Levels = Get<int, TableHeader_UserLevel>();
            Rewards = Get<int, TableHeader_Reward>();
            RewardCenter = Get<int, TableHeader_RewardCenter>();
            Roulette = Get<int, TableHeader_Roulette>();
            RoulettePannel = Get<int, TableHeader_RoulettePannel>();
            RankingProperty = Get<int, TableHeader_RankingProperty>();
            RankDetails = Get<int, TableHeader_DetailInfoAndReward>();
            ChallengePreset = Get<int, TableHeader_ChallengePreset>();
            Challenges = Get<int, TableHeader_ChallengeData>();
            PvPStages = Get<int, TableHeader_PvPStageInfo>();
            DummyAI = Get<int, TableHeader_DummyAIData>();
            Fields = Get<int, TableHeader_FieldData>();
            RoundFactors = Get<int, TableHeader_RoundFactorGroup>();
            TargetGroups = Get<int, TableHeader_TargetGroup>();
            Targets = Get<int, TableHeader_TargetData>();
            ScoreAreas = Get<int, TableHeader_TargetScoreAreaGroup>();
            _config = Get<string, TableHeader_CommonConfig>();
        }

        static Dictionary<K, T> Get<K, T>()
        {
            return Singleton<TableDataManager>.Instance.GetEnumerable<K, T>().ToDictionary(p => p.Key, p => p.Value);
        }

        public int Config(string id) { return int.Parse(_config[id].Value1); }
        public TimeSpan ConfigTime(string id) { return _config[id].Value1.StringToTimeSpan(); }

        /// <summary>
        /// The latest revision shipped in StreamingAssets with the extension, e.g. 10001 for 10001.tbl.
        /// </summary>
        public static string Revision(string extension)
        {
            return Directory.GetFiles(GameServer.StreamingAssets, "*" + extension)
                .Select(Path.GetFileNameWithoutExtension).OrderBy(n => n.Length).ThenBy(n => n).Last();
        }

        /// <summary>
        /// "a~b" (or "a") as its bounds.
        /// </summary>
        public static int[] Range(string text)
        {
            string[] parts = text.Split('~');
            return new[] { int.Parse(parts[0]), int.Parse(parts[parts.Length - 1]) };
        }

        /// <summary>
        /// The ranking period all rankings share: a week (no table names its length; the profile
        /// shows the period's records as weekly), numbered from the start of the calendar, so each
        /// starts on a Monday, 00:00 UTC. Challenge_Reset_LimitTime is the time before its end from
        /// which PanelPopupReset no longer offers a reset.
        /// </summary>
        static readonly long PeriodTicks = TimeSpan.FromDays(7).Ticks;
        public int Period(DateTime utc) { return (int)(utc.Ticks / PeriodTicks); }
        public long PeriodEnd(int period) { return (period + 1) * PeriodTicks; }

        public int ItemOf(Enum_ItemType type) { return Items.Values.First(b => b.ItemType == type).ID; }

        public List<int> ChallengeIds { get { return ChallengePreset.Values.First().ChallengeIds.Split(',').Select(int.Parse).ToList(); } }
    }
}
