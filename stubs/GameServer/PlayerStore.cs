// Stand-in for the game's servers (not rebuilt): the players, one JSON file each in the data folder,
// and the account rules every server shares (new account, items, rewards, stamina, level).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using NetworkCommon;
using TableHeader;

namespace StandInServer
{
    public class ItemState
    {
        public long id;
        public int table, dur;
        public bool auto;
    }

    /// <summary>
    /// A player's records in one ranking period.
    /// </summary>
    public class RankStat
    {
        public int chip, point;
        public short challengeLevel;
        public long start, end, best;
        public bool settled;
    }

    public class PlayerState
    {
        public long id;
        public string key = "", instantKey = "", nickname = "", country = "", fbUserId = "";
        public int level = 1, exp, chip, cash, stamina;
        public long staminaTime;
        public List<int> equip = new List<int>();
        public List<ItemState> items = new List<ItemState>();
        public long nextItemId = 1, nextGiftId = 1;
        public Dictionary<int, int[]> histories = new Dictionary<int, int[]>();    // PlayHistoryType: played, won
        public int challengePeriod, challengeIndex = -1;
        public List<byte> challenge = new List<byte>();                           // reward per stage of the preset
        public Dictionary<int, long> periodRewards = new Dictionary<int, long>();  // RewardCenter id: last taken (ticks)
        public List<GiftInfo> gifts = new List<GiftInfo>();
        public Dictionary<int, RankStat> ranks = new Dictionary<int, RankStat>();  // by period
        public string saga = "";
        public int sagaStage, sagaHearts;
        public Dictionary<int, int> sagaMedals = new Dictionary<int, int>();
        public List<string> sagaLogs = new List<string>();

        public RankStat Rank(int period)
        {
            RankStat stat;
            if (!ranks.TryGetValue(period, out stat))
                ranks[period] = stat = new RankStat();
            return stat;
        }
    }

    /// <summary>
    /// What a change touched, so the server pushes it and lists it in its result.
    /// </summary>
    class Change
    {
        public bool player, single;
        public readonly HashSet<ItemState> items = new HashSet<ItemState>();
        public readonly List<UpdateOrAddNotify> updates = new List<UpdateOrAddNotify>();
        public readonly List<PaybackInfo> paybacks = new List<PaybackInfo>();

        public void Stats(int tableId)
        {
            player = true;
            updates.Add(new UpdateOrAddNotify { tableId = tableId, notifyType = CommonDefines.NotifyType.Stats });
        }
    }

    class PlayerStore
    {
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true };
        readonly GameServer _server;
        readonly Dictionary<long, PlayerState> _players = new Dictionary<long, PlayerState>();
        Tables T { get { return _server.Tables; } }

        public PlayerStore(GameServer server)
        {
            _server = server;
            Directory.CreateDirectory(server.DataFolder);
            foreach (string file in Directory.GetFiles(server.DataFolder, "*.json"))
            {
                var p = JsonSerializer.Deserialize<PlayerState>(File.ReadAllText(file), Json);
                _players[p.id] = p;
            }
        }

        public IEnumerable<PlayerState> All { get { return _players.Values; } }

        public PlayerState Find(string id)
        {
            long key;
            PlayerState p = null;
            if (long.TryParse(id, out key))
                _players.TryGetValue(key, out p);
            return p;
        }

        public void Save(PlayerState p)
        {
            // Written aside, then put in place, so a reader never sees half a file.
            string file = Path.Combine(_server.DataFolder, p.id + ".json");
            File.WriteAllText(file + ".tmp", JsonSerializer.Serialize(p, Json));
            File.Move(file + ".tmp", file, true);
        }

        /// <summary>
        /// A new account: a new id and key and the account-creation reward, its gear equipped.
        /// </summary>
        public PlayerState Create()
        {
            var a = T.AccountCreateReward;
            var p = new PlayerState { id = _players.Count == 0 ? 100001 : _players.Keys.Max() + 1, key = Guid.NewGuid().ToString("N") };
            p.nickname = "Guest" + p.id;
            p.cash = a.Cash;
            p.chip = a.Chip;
            p.stamina = a.Stamina;
            var change = new Change();
            foreach (int table in new[] { a.BowItemID, a.ArrowItemID, a.CrosshairItemID, a.ArmItemID })
                Give(p, table, 1, change);
            foreach (var pair in CommonDefines.GetItemIDandCounts(a.ConsumableItemIDAndCounts) ?? new KeyValuePair<int, int>[0])
                Give(p, pair.Key, pair.Value, change);
            _players[p.id] = p;
            Save(p);
            return p;
        }

        #region Rules
        /// <summary>
        /// Gives count of an item: currencies and stamina to the account (capped by CommonConfig),
        /// a package's contents, an item to the inventory. Bows, crosshairs and arms come at their
        /// full durability and are equipped; other items stack up to MaxAmount and the excess is
        /// paid back in chips at the repair price. AlreadyHaveItem when a durable item is owned whole.
        /// </summary>
        public ErrCode Give(PlayerState p, int table, int count, Change change)
        {
            TableHeader_ItemBase b;
            if (!T.Items.TryGetValue(table, out b))
                return GameHost.Refused;
            switch (b.ItemType)
            {
                case Enum_ItemType.Cash: p.cash = Math.Min(p.cash + count, T.Config("MaximumCash")); change.Stats(table); return ErrCode.None;
                case Enum_ItemType.Chip: p.chip = Math.Min(p.chip + count, T.Config("MaximumChip")); change.Stats(table); return ErrCode.None;
                case Enum_ItemType.Stamina: p.stamina = Math.Min(p.stamina + count, T.Config("MaximumStamina")); UpdateStamina(p); change.Stats(table); return ErrCode.None;
                case Enum_ItemType.Package:
                    foreach (var pair in CommonDefines.GetItemIDandCounts(T.Packages[table].ItemIDAndCounts))
                        Give(p, pair.Key, pair.Value * count, change);
                    return ErrCode.None;
                case Enum_ItemType.ChallengeReset:
                    p.challenge = p.challenge.Select(r => (byte)0).ToList();
                    p.challengeIndex = -1;
                    RankStat stat = p.Rank(T.Period(DateTime.UtcNow));
                    stat.start = stat.end = 0;
                    change.single = true;
                    change.Stats(table);
                    return ErrCode.None;
                case Enum_ItemType.SinglePlayArrowCountAdd:
                case Enum_ItemType.SinglePlayTimeCountAdd:
                case Enum_ItemType.SagaStamina:
                    change.Stats(table);    // used at once by the client
                    return ErrCode.None;
            }

            bool durable = b.ItemType == Enum_ItemType.Equipment && b.EquipType != Enum_EquipType.Arrow;
            ItemState item = p.items.Find(i => i.table == table);
            if (item != null && durable && item.dur >= b.DefaultDurability)
                return ErrCode.AlreadyHaveItem;
            change.updates.Add(new UpdateOrAddNotify { tableId = table, notifyType = item == null ? CommonDefines.NotifyType.ItemAdded : CommonDefines.NotifyType.ItemUpdated });
            if (item == null)
                p.items.Add(item = new ItemState { id = p.nextItemId++, table = table });
            change.items.Add(item);
            if (durable)
                item.dur = b.DefaultDurability;
            else
            {
                int max = Math.Max(b.MaxAmount, 1), excess = Math.Max(item.dur + count - max, 0);
                item.dur = Math.Min(item.dur + count, max);
                if (excess > 0)
                {
                    int chips = RepairPrice(b, excess);
                    change.paybacks.Add(new PaybackInfo { itemID = table, giveCount = (short)(count - excess), paybackCount = (short)excess, paybackChip = chips });
                    p.chip += chips;
                    change.player = true;
                }
            }
            if (b.ItemType == Enum_ItemType.Equipment)
            {
                p.equip.RemoveAll(id => T.Items[id].EquipType == b.EquipType);
                p.equip.Add(table);
                change.player = true;
            }
            return ErrCode.None;
        }

        /// <summary>
        /// The chips to restore lost durability points, as the client's StaticUtil.GetRecoverValue.
        /// </summary>
        public static int RepairPrice(TableHeader_ItemBase b, int lost)
        {
            return b.DefaultDurability <= 0 ? 0 : Convert.ToInt32(lost * ((float)b.ChipsPerUnit / b.DefaultDurability * 0.1f));
        }

        public void GiveReward(PlayerState p, int rewardId, Change change)
        {
            TableHeader_Reward r;
            if (!T.Rewards.TryGetValue(rewardId, out r))
                return;
            if (r.Cash > 0) Give(p, T.ItemOf(Enum_ItemType.Cash), r.Cash, change);
            if (r.Chip > 0) Give(p, T.ItemOf(Enum_ItemType.Chip), r.Chip, change);
            if (r.Stamina > 0) Give(p, T.ItemOf(Enum_ItemType.Stamina), r.Stamina, change);
            foreach (var pair in CommonDefines.GetItemIDandCounts(r.ItemTableIDandCounts) ?? new KeyValuePair<int, int>[0])
                Give(p, pair.Key, pair.Value, change);
        }

        /// <summary>
        /// Stamina comes back one point per Stamina_Cycle_Time up to Stamina_Max; staminaTime is the
        /// start of the running cycle, 0 while full.
        /// </summary>
        public void UpdateStamina(PlayerState p)
        {
            int max = T.Config("Stamina_Max");
            long cycle = T.ConfigTime("Stamina_Cycle_Time").Ticks, now = DateTime.UtcNow.Ticks;
            if (p.stamina >= max)
            {
                p.staminaTime = 0;
                return;
            }
            if (p.staminaTime == 0)
                p.staminaTime = now;
            long cycles = (now - p.staminaTime) / cycle;
            p.stamina = (int)Math.Min(max, p.stamina + cycles);
            p.staminaTime = p.stamina >= max ? 0 : p.staminaTime + cycles * cycle;
        }

        /// <summary>
        /// Experience raises the level by the UserLevel table; each level reached gives its reward.
        /// </summary>
        public void AddExp(PlayerState p, int exp, Change change)
        {
            p.exp += exp;
            change.player = true;
            TableHeader_UserLevel next;
            while (T.Levels.TryGetValue(p.level + 1, out next) && p.exp >= next.RequireExp)
            {
                p.level++;
                GiveReward(p, next.RewardID, change);
            }
        }

        /// <summary>
        /// The sum of an effect type over the equipped items that still work, as the client's
        /// Player.GetItemEffectValue.
        /// </summary>
        public int EffectValue(PlayerState p, Enum_EffectType type)
        {
            int sum = 0;
            foreach (int table in p.equip)
            {
                TableHeader_ItemBase b = T.Items[table];
                ItemState item = p.items.Find(i => i.table == table);
                if (b.DefaultDurability > 0 && (item == null || item.dur <= 0))
                    continue;
                foreach (string id in b.EffectID.Split(','))
                {
                    TableHeader_ItemEffect effect;
                    if (T.Effects.TryGetValue(id, out effect) && effect.EffectType == type)
                        sum += effect.Value;
                }
            }
            return sum;
        }
        #endregion
    }
}
