// Stand-in for the game's servers (not rebuilt): the game server's item requests: purchase by chip
// or cash from the Store table (in-app receipts refused: billing is unpaid here), equip, repair,
// auto-repair, and the use and cancel of an in-game item.
using System.Collections.Generic;
using System.Linq;
using NetworkCommon;
using TableHeader;

namespace StandInServer
{
    partial class GameHost
    {
        void Purchase(Session s, Pack_Purchase q)
        {
            PlayerState p = s.p;
            var r = new Pack_PurchaseItems { shopID = q.shopId, clientKey = q.clientKey };
            TableHeader_Store store;
            var change = new Change();
            if (!T.Store.TryGetValue(q.shopId, out store) || store.IAPforGoogle > 0 || store.IAPforIOS > 0 || !string.IsNullOrEmpty(q.receipt))
                r.errCode = Refused;
            else if (store.Cash > 0 ? p.cash < store.Cash : p.chip < store.Chip)
                r.errCode = Refused;
            else if ((r.errCode = Players.Give(p, store.ItemTableID, store.Amount, change)) == ErrCode.None)
            {
                if (store.Cash > 0)
                    p.cash -= store.Cash;
                else
                    p.chip -= store.Chip;
                change.player = true;
                r.updateInfos = change.updates;
                r.paybackInfos = change.paybacks;
            }
            Push(s, change);
            Send(s, GS2CProtocol.PurchaseItemResult, r);
        }

        void Equip(Session s, List<int> tableIds)
        {
            PlayerState p = s.p;
            var items = tableIds.Select(id => { TableHeader_ItemBase b; T.Items.TryGetValue(id, out b); return b; }).ToList();
            bool ok = items.All(b => b != null && b.ItemType == Enum_ItemType.Equipment && p.items.Exists(i => i.table == b.ID))
                      && items.Select(b => b.EquipType).Distinct().Count() == items.Count;
            if (ok)
                p.equip = new List<int>(tableIds);
            PushPlayer(s);
            Send(s, GS2CProtocol.EquipItemResult, new Pack_ErrCode { errCode = ok ? ErrCode.None : Refused });
            Seat rival = Rival(s);
            if (ok && rival != null && rival.s != null)
                Send(rival.s, GS2CProtocol.CompetitorEquipChanged);
        }

        void Recover(Session s, int table)
        {
            ItemState item = s.p.items.Find(i => i.table == table);
            TableHeader_ItemBase b = item == null ? null : T.Items[table];
            int price = b == null ? 0 : PlayerStore.RepairPrice(b, b.DefaultDurability - item.dur);
            ErrCode code = b == null || b.DefaultDurability <= 0 || item.dur >= b.DefaultDurability || s.p.chip < price ? Refused : ErrCode.None;
            if (code == ErrCode.None)
            {
                s.p.chip -= price;
                item.dur = b.DefaultDurability;
                PushItem(s, item);
                PushPlayer(s);
            }
            Send(s, GS2CProtocol.RecoverItemResult, new Pack_ErroCodeInt32 { errCode = code, tableId = table });
        }

        void AutoRecover(Session s, Pack_ItemUpdate q)
        {
            ItemState item = s.p.items.Find(i => i.table == q.tableId);
            if (item != null)
            {
                item.auto = q.flag;
                PushItem(s, item);
            }
            Send(s, GS2CProtocol.AutoRecoverResult, new Pack_ErroCodeInt32 { errCode = item != null ? ErrCode.None : Refused, tableId = q.tableId });
        }

        /// <summary>
        /// Wear after a shot: each equipped durable item loses a point; one worn out is repaired at
        /// once when auto-repair is on and the chips allow.
        /// </summary>
        void Wear(Session s)
        {
            foreach (int table in s.p.equip)
            {
                TableHeader_ItemBase b = T.Items[table];
                ItemState item = s.p.items.Find(i => i.table == table);
                if (item == null || b.DefaultDurability <= 0 || item.dur <= 0)
                    continue;
                item.dur--;
                int price = PlayerStore.RepairPrice(b, b.DefaultDurability);
                if (item.dur == 0 && item.auto && s.p.chip >= price)
                {
                    s.p.chip -= price;
                    item.dur = b.DefaultDurability;
                    PushPlayer(s);
                }
                PushItem(s, item);
            }
        }

        /// <summary>
        /// An in-game item is spent on use; in a match, off the player's turn it is reserved for the
        /// next one (ReservedUseItem) and a cancel gives it back. Both players see the result.
        /// </summary>
        void UseItem(Session s, int table)
        {
            ItemState item = s.p.items.Find(i => i.table == table);
            TableHeader_ItemBase b;
            ErrCode code = Refused;
            if (item != null && item.dur > 0 && T.Items.TryGetValue(table, out b) && b.ItemType == Enum_ItemType.ConsumableItem)
            {
                item.dur--;
                PushItem(s, item);
                code = ErrCode.None;
                Match m = s.seat != null ? s.seat.match : null;
                if (m != null && m.kind != RuleKind.Rush && m.seats[m.turn] != s.seat)
                {
                    s.seat.reserved.Add(table);
                    code = ErrCode.ReservedUseItem;
                }
            }
            SendUseItem(s, GS2CProtocol.UseItemResult, table, code);
        }

        void UseItemCancel(Session s, int table)
        {
            bool ok = s.seat != null && s.seat.reserved.Remove(table);
            if (ok)
            {
                ItemState item = s.p.items.Find(i => i.table == table);
                item.dur++;
                PushItem(s, item);
            }
            SendUseItem(s, GS2CProtocol.UseItemCancelResult, table, ok ? ErrCode.None : Refused);
        }

        void SendUseItem(Session s, Nettention.Proud.RmiID id, int table, ErrCode code)
        {
            var r = new Pack_UseItem { sessionID = s.p.id, tableID = table, errCode = code };
            Send(s, id, r);
            Seat rival = Rival(s);
            if (rival != null && rival.s != null && code != Refused)
                Send(rival.s, id, r);
        }
    }
}
