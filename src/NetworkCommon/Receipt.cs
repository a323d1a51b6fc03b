/*
 * Purchase and reward replies listing the item tables that changed, each tagged with a notify
 * type, along with PaybackInfo entries; the purchase reply also carries shop id and client key.
 */
using System;
using System.Collections.Generic;

namespace NetworkCommon
{
    public class UpdateOrAddNotify
    {
        public int tableId;
        public CommonDefines.NotifyType notifyType;
    }
    public class Pack_PurchaseItems : Packable
    {
        public int shopID;
        public ErrCode errCode;
        public long clientKey;
        public List<UpdateOrAddNotify> updateInfos = new List<UpdateOrAddNotify>();
        public List<PaybackInfo> paybackInfos = new List<PaybackInfo>();
    }

    public class Pack_RewardItems : Packable
    {
        public Int64 rewardID;
        public ErrCode errCode;
        public List<UpdateOrAddNotify> updateInfos = new List<UpdateOrAddNotify>();
        public List<PaybackInfo> paybackInfos = new List<PaybackInfo>();
    }
}
