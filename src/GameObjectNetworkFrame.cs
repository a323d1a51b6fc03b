/*
 * Connects game screens to the game server session. Request methods build a packet, usually raise
 * a PACKET touch block on the popup UI, and send it through SessionManager. Attribute-tagged
 * handlers take the server replies, lift that block, and write results into the local user,
 * GlobalData, RankingManager, or the period-reward and user-count lists held here. Init must run
 * first: it creates the listener whose InvokeMessage the raw-buffer handlers read, and it hooks
 * the store purchase and consume events. A store purchase runs OnInAppPurchase, then
 * RequestPurchaseItem with the receipt, then OnPurchaseItemResult asks the store to consume, and
 * OnInAppConsume reports revenue and lifts the INAPP block.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NetworkCommon;
using Nettention.Proud;
using TableHeader;

public class GameObjectNetworkFrame : Singleton<GameObjectNetworkFrame>, NetworkCommon.IMessageListener {
    /// <summary>
    /// Null until Init runs, and set only there; the raw-buffer handlers below dereference it.
    /// </summary>
    public NetworkCommon.MessageListener Listener { get; private set; } //네트워크 리스너

	public void Init()
	{
        // Makes Init run only once. A second call returns before subscribing the in-app handlers
        // again, which would otherwise run each store callback twice and send two purchase
        // requests.
        if (Listener != null)
            return;
		
        Listener = new NetworkCommon.MessageListener(this);
		
        InAppManager.OnPurchaseCompleteEvent += OnInAppPurchase;
        InAppManager.OnConsumeCompleteEvent += OnInAppConsume;
	}

    /// <summary>
    /// Sends the whole id list in one packet. OnEquipResult lifts the PACKET block raised here.
    /// </summary>
    public void RequestEquipItemChange(IEnumerable<int> tableIds)  //아이템 장착/해제 요청
    {
        Pack_ListInt32 packet = new Pack_ListInt32();
        packet.list.AddRange(tableIds);

        Singleton<PopupUI>.Instance.PlayTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.PACKET);
        NetworkCommon.SessionManager.Instance.SendMessage(C2GSProtocol.EquipItem, packet);
    }

    /// <summary>
    /// An empty receipt means an ordinary shop purchase, so storeType, receipt and clientKey keep
    /// their packet defaults. For example, RequestPurchaseItem(7) sends only shopId 7, while
    /// OnInAppPurchase passes the store receipt and purchase key as well.
    /// </summary>
    public void RequestPurchaseItem(int shopTableId, string receiptStr = "", long purchaseKey = 0) //상품 구매 요청
    {
        Singleton<PopupUI>.Instance.PlayTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.PACKET);

        Pack_Purchase packet = new Pack_Purchase();

        packet.shopId = shopTableId;

        if (!string.IsNullOrEmpty(receiptStr))
        {
            packet.storeType = InAppManager.Instance.GetStoreType();
            packet.receipt = receiptStr;  //인앱 결제의 경우 전달
            packet.clientKey = purchaseKey;
        }

        NetworkCommon.SessionManager.Instance.SendMessage(C2GSProtocol.PurchaseItem, packet);
    }

    /// <summary>
    /// OnRecoverItemResult lifts the PACKET block raised here.
    /// </summary>
    public void RequestRecoverItem(int tableId)     //아이템 복구 요청
    {
        Singleton<PopupUI>.Instance.PlayTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.PACKET);

        Pack_Int32 packet = new Pack_Int32();
        packet.integer = tableId;

        NetworkCommon.SessionManager.Instance.SendMessage(C2GSProtocol.RecoverItem, packet);
    }

    public void RequestChangeNickName(string nickname) // 닉네임 변경 요청
    {
        Singleton<PopupUI>.Instance.PlayTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.PACKET);

        Pack_String packet = new Pack_String();
        packet.str = nickname;
        SessionManager.Instance.SendMessage(C2GSProtocol.ChangeNickName, packet);
    }

    /// <summary>
    /// Marked to take the raw buffer, so it has no packet parameter and hands
    /// Listener.InvokeMessage straight to the local player's data.
    /// </summary>
    [ProtocolMethod(GS2CProtocol.PlayerData, eMethodSequence.First), MethodParameter(ePackableArgumentType.InternalBuffer)]
    void OnLocalPlayerData() //유저 전체 데이터 응답
	{
		Player player = Singleton<UserManager>.Instance.LocalUser.playerData;
		player.SetMessage (Listener.InvokeMessage);
	}
    [ProtocolMethod(GS2CProtocol.PvPHistoryData, eMethodSequence.First), MethodParameter(ePackableArgumentType.InternalBuffer)]
    void OnLocalPlayerPvPHistory()	//pvp 기록 응답
    {
        // The key is read from the message before anything is deserialized, so an existing record
        // with that ID can be found. A repeated message updates that record in place, keeping one
        // entry per ID.
        long key = Convert.ToInt64(PackableUtil.GetDefaultKey(Listener.InvokeMessage, typeof(PlayHistory)));

        PlayHistory history = Singleton<UserManager>.Instance.LocalUser.Histories.Find(p => p.ID == key);
        if(history == null)
        {
            // A new history is added to the list empty and then filled by SetMessage below.
            history = new PlayHistory();
            Singleton<UserManager>.Instance.LocalUser.Histories.Add(history);
        }

		history.SetMessage(Listener.InvokeMessage);
    }
    [ProtocolMethod(GS2CProtocol.GameItemData, eMethodSequence.First), MethodParameter(ePackableArgumentType.InternalBuffer)]
    void OnGameItem()   //보유 아이템 피시 응답
    {
        // Same find-or-create pattern as the PvP history: the item key comes from the message, and
        // a matching item is updated instead of duplicated.
        long key = Convert.ToInt64(PackableUtil.GetDefaultKey(Listener.InvokeMessage, typeof(GameItem)));

        GameItem game_item = Singleton<UserManager>.Instance.LocalUser.Items.Find(p => p.ID == key);
        if(game_item == null)
        {
            game_item = new GameItem();
            Singleton<UserManager>.Instance.LocalUser.Items.Add(game_item);
        }

        game_item.SetMessage(Listener.InvokeMessage);
    }

    [ProtocolMethod(GS2CProtocol.EquipItemResult, eMethodSequence.First)]
    void OnEquipResult(Pack_ErrCode packet) //아이템 장착/해제 성공 실패 통보
    {
        Singleton<PopupUI>.Instance.StopTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.PACKET);
        // On success, the equipped list is rebuilt from the local Items collection. On failure,
        // only the touch block is lifted.
        if (packet.errCode == ErrCode.None)
        {
            Singleton<UserManager>.Instance.LocalUser.playerData.MakeEquipGameList(Singleton<UserManager>.Instance.LocalUser.Items);  //프로퍼티 재생성
        }
        else
        {
        }
    }

    [ProtocolMethod(GS2CProtocol.RecoverItemResult, eMethodSequence.First)]
    void OnRecoverItemResult(Pack_ErroCodeInt32 packet) //아이템 복구 성공 실패 통보
    {
        // Lifts the block; neither outcome changes any other state here.
        Singleton<PopupUI>.Instance.StopTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.PACKET);
        if (packet.errCode == ErrCode.None)
        {
		}
        else
        {
        }

    }

    [ProtocolMethod(GS2CProtocol.PurchaseItemResult, eMethodSequence.First)]
    void OnPurchaseItemResult(Pack_PurchaseItems packet)    //아이템 구매 성공 실패 통보
    {
        // The block is lifted before anything else, so the UI unblocks whatever the result.
        Singleton<PopupUI>.Instance.StopTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.PACKET);
        TableHeader_Store table = TableManager.GetData<TableHeader_Store>(TableManager.TableType.Store, packet.shopID);
        // True only when a store row exists for the returned shop id and its ProductID equals the
        // product InAppManager has active. This separates a store-receipt purchase from a plain
        // shop purchase that comes back on the same message.
        bool isInAppItem = table != null && table.ProductID == InAppManager.Instance.ActivatedProductID;

        if (packet.errCode == ErrCode.None)
        {
            // Each updated table id is resolved to its item detail row. Ids with no row are
            // skipped, and each found row goes to ChangeEquipItem.
            for (int i = 0, i_max = packet.updateInfos.Count; i < i_max; i++)
            {
                UpdateOrAddNotify update_info = packet.updateInfos[i];
                TableHeader_ItemBase detail_table = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader.TableHeader_ItemBase>(update_info.tableId);

                if (detail_table == null)
                    continue;

                Singleton<UserManager>.Instance.LocalUser.playerData.ChangeEquipItem(detail_table);
            }

            if (isInAppItem)    //인앱 상품인 경우
            {
                // Consumes with the clientKey the server echoed back. The INAPP block stays up
                // until OnInAppConsume lifts it.
                InAppManager.Instance.ConsumeItem(table.ProductID, packet.clientKey);
            }
        }
        else
        {
            // On failure no consume follows, so an in-app purchase must lift its INAPP block here.
            Singleton<HapticManager>.Instance.Play(HapticManager.Type.Notification_error);

            if (isInAppItem)    //인앱 상품인 경우
                Singleton<PopupUI>.Instance.StopTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.INAPP);
        }
    }

    [ProtocolMethod(GS2CProtocol.RewardEventList, eMethodSequence.First)]
    void OnRewardEvents(Pack_RewardEvent packet)
    {
    }

    [ProtocolMethod(GS2CProtocol.GiftInfos, eMethodSequence.First)]
    void OnRewardGiftInfos(Pack_Gift packet)
    {
        // Merges into the shared GiftData list and ignores gifts whose id is already present. The
        // sort puts the newest first by createDateTicks; for example, ticks 300, 100, 200 become
        // 300, 200, 100.
        Pack_Gift _data = Singleton<GlobalData>.Instance.GiftData;
        foreach( var gift in packet.list)
        {
            if( _data.list.Find(p => p.id == gift.id) == null) 
                _data.list.Add(gift);
        }

        _data.list.Sort((left, right) => right.createDateTicks.CompareTo(left.createDateTicks));
    }

    /// <summary>
    /// Filled by OnPeriodRewardList and read by GetCollectionIn and GetPeriodRewards.
    /// </summary>
    List< PeriodRewardItem > _periodRewardInfos = new List< PeriodRewardItem >();
    public IEnumerable< PeriodRewardItem > GetPeriodRewards { get { return _periodRewardInfos; } }

    /// <summary>
    /// Adds the FreeChip row's PeriodTime span to the reward's LastUpdatedTime ticks and wraps the
    /// sum in a TimeSpan. The result is an absolute tick count, not a remaining duration. For
    /// example, last updated at T ticks with a one-hour period gives T + 36,000,000,000. It returns
    /// zero if nothing matches, and the last match wins if several do.
    /// </summary>
    public TimeSpan GetCollectionIn()
    {
        TimeSpan collcetionInTime = new TimeSpan(0);

        foreach (PeriodRewardItem item in Singleton<GameObjectNetworkFrame>.Instance.GetPeriodRewards)
        {
            // The reward-center table is rescanned once for each reward item.
            if (item.TableID == GetRewardCenterTableID(Enum_Periodic_RewardType.FreeChip))
            {
                TableHeader.TableHeader_RewardCenter data = TableManager.GetData<TableHeader.TableHeader_RewardCenter>(TableManager.TableType.RewardCenter, item.TableID);

                long nextCollectTime = item.LastUpdatedTime.Ticks + NetworkCommon.StaticUtil.StringToTimeSpan(data.PeriodTime).Ticks;
                collcetionInTime = new TimeSpan(nextCollectTime);
            }
        }

        return collcetionInTime;
    }

    /// <summary>
    /// Returns the ID of the first row with a matching CenterType, in the table's enumeration
    /// order. It returns 0 when the table is unavailable or no row matches.
    /// </summary>
    public int GetRewardCenterTableID(TableHeader.Enum_Periodic_RewardType type)
    {
        var enumerable = Singleton<TableDataManager>.Instance.GetEnumerable<int, TableHeader.TableHeader_RewardCenter>();
        if (enumerable != null)
        {
            var enumerator = enumerable.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (enumerator.Current.Value.CenterType == type)
                    return enumerator.Current.Value.ID;
            }
        }

        return 0;
    }
    /// <summary>
    /// OnPeriodRewardResult lifts the PACKET block raised after the send.
    /// </summary>
    public void RequestRecvPeriodReward(int tableId)
    {
        NetworkCommon.Pack_Int32 packet = new Pack_Int32();
        packet.integer = tableId;

        SessionManager.Instance.SendMessage(C2GSProtocol.RecvPeriodReward, packet);
        Singleton<PopupUI>.Instance.PlayTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.PACKET);
    }

    /// <summary>
    /// Items whose TableID has no RewardCenter row are dropped. A known id updates only
    /// LastUpdatedTime on the stored object, and a new id is stored as received.
    /// </summary>
    [ProtocolMethod(GS2CProtocol.PeriodRewardItemList, eMethodSequence.First)]
    void OnPeriodRewardList(Pack_PeriodRewardItem packet)
    {
        foreach(var item in packet.list)
        {
            TableHeader.TableHeader_RewardCenter table = null;
            Singleton<TableDataManager>.Instance.Key2Item<TableHeader.TableHeader_RewardCenter>(item.TableID, out table);
            if (table != null)
            {
                PeriodRewardItem periodItem = _periodRewardInfos.Find(p => p.TableID == item.TableID);
                if (periodItem != null)
                    periodItem.SetLastUpdatedTime(item.LastUpdatedTime);
                else
                    _periodRewardInfos.Add(item);
            }
        }
    }

    [ProtocolMethod(GS2CProtocol.PeriodRewardResult, eMethodSequence.First)]
    void OnPeriodRewardResult(Pack_PeriodResult packet)
    {
        Singleton<PopupUI>.Instance.StopTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.PACKET);
    }

    /// <summary>
    /// OnRecvGiftResult lifts the PACKET block raised here.
    /// </summary>
    public void RequestRecvGift(long giftID)
    {
        NetworkCommon.Pack_Int64 packet = new Pack_Int64();
        packet.bigInt = giftID;

        SessionManager.Instance.SendMessage(C2GSProtocol.RecvGift, packet);

        Singleton<PopupUI>.Instance.PlayTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.PACKET);
    }

    [ProtocolMethod(GS2CProtocol.RecvGiftResult, eMethodSequence.First)]
    void OnRecvGiftResult(Pack_RewardItems packet)
    {
        // The gift is removed from GlobalData by rewardID whatever errCode says.
        Singleton<PopupUI>.Instance.StopTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.PACKET);
        Singleton<GlobalData>.Instance.RemoveGift(packet.rewardID);

        if (packet.errCode == ErrCode.None)
        {
        }
        else
        {
        }
    }

    [ProtocolMethod(GS2CProtocol.ChangeNickNameResult, eMethodSequence.First)]
    void OnRecvChangeNickName(NetworkCommon.Pack_ErrCode packet) // 닉네임 변경 응답
    {
        Singleton<PopupUI>.Instance.StopTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.PACKET);
        if (packet.errCode != ErrCode.None)
        {

        }
    }

    #region Single
    /// <summary>
    /// Same find-or-create pattern as the other raw-buffer handlers, keyed by the SingleHistory
    /// default key.
    /// </summary>
    [ProtocolMethod(GS2CProtocol.SingleHistoryData, eMethodSequence.First), MethodParameter(ePackableArgumentType.InternalBuffer)]
    void OnSingleHistory()  // 싱글 돈벌기 데이터
    {
        long key = Convert.ToInt64(PackableUtil.GetDefaultKey(Listener.InvokeMessage, typeof(SingleHistory)));

        SingleHistory history = Singleton<UserManager>.Instance.LocalUser.SingleHistories.Find(p => p.ID == key);
        if (history == null)
        {
            history = new SingleHistory();
            Singleton<UserManager>.Instance.LocalUser.SingleHistories.Add(history);
        }

        history.SetMessage(Listener.InvokeMessage);

    }

    /// <summary>
    /// The index field is filled for every play type, but the server uses it only for challenges.
    /// </summary>
    public void SendSingleStart(TableHeader.Enum_SinglePlayType singleType, int id, int index)
    {
        Pack_SingleStart packet = new Pack_SingleStart();
        packet.type = Convert.ToInt32(singleType);
        packet.id = id;
        packet.index = index;    // 챌린지에서만 사용

        // The level is taken before the start message goes out, so it is the level as it stood
        // before this run; pre_score is reset to null.
        Singleton<GlobalData>.Instance.pre_level = Singleton<UserManager>.Instance.LocalUser.playerData.Level;
        Singleton<GlobalData>.Instance.pre_score = null;

        SessionManager.Instance.SendMessage(C2GSProtocol.SingleStart, packet);
    }

    [ProtocolMethod(GS2CProtocol.SingleStartResult, eMethodSequence.First)]
    void OnSingleStartResult(Pack_ErrCode packet)
    {
        // A period change triggers a property refresh. RequestRankProperties may skip it if a
        // request went out within the last 10 seconds.
        if (packet.errCode == ErrCode.RankProperty_period_Changed)
        {
            RequestRankProperties();
        }
    }

    public void SendSingleEnd(bool isClear)
    {
        // selected_stage_index is read as one-based, so stage 3 stores AchievementByIndex(2).
        // Nothing is stored when there is no Challenge history.
        SingleHistory challenge_data = Singleton<UserManager>.Instance.LocalUser.SingleHistories.Find(r => r.Type == Enum_SinglePlayType.Challenge);
        if (challenge_data != null)
        {
            Singleton<GlobalData>.Instance.prev_single_reward_data = challenge_data.AchievementByIndex(Singleton<GlobalData>.Instance.selected_stage_index - 1);
        }

        Singleton<GlobalData>.Instance.receive_singleResult_packet = false;
        SessionManager.Instance.SendMessage(C2GSProtocol.SingleEndResult, new Pack_SingleEndResult { flag = isClear });
    }

    [ProtocolMethod(GS2CProtocol.SingleEndResult, eMethodSequence.First)]
    void OnSingleEndResult(Pack_SingleResult packet)
    {
    }
    #endregion

    #region Saga
    /// <summary>
    /// The Saga start and end messages carry no payload.
    /// </summary>
    public void SendSagaStart()
    {
        SessionManager.Instance.SendMessage(C2GSProtocol.SAGAStart, null);
    }
    [ProtocolMethod(GS2CProtocol.SAGAStartResult, eMethodSequence.First)]
    void OnSagaStartResult()
    {
    }
    public void SendSagaEnd()
    {
        SessionManager.Instance.SendMessage(C2GSProtocol.SAGAEnd, null);
    }
    [ProtocolMethod(GS2CProtocol.SAGAEndResult, eMethodSequence.First)]
    void OnSagaEndResult()
    {
    }

    /// <summary>
    /// Carries the selected stage index and the local stamina as the heart count. The stamina goes
    /// through text to become an Int32.
    /// </summary>
    public void SendSagaStartVer2()
    {
        Pack_SAGAStartVer2 packet = new Pack_SAGAStartVer2();
        packet.i32StageID = Singleton<GlobalData>.Instance.selected_stage_index;
        packet.i32HeartCnt = System.Int32.Parse(Singleton<GlobalData>.Instance.GetSagaDataInLocal().stamina.ToString());

        SessionManager.Instance.SendMessage(C2GSProtocol.SAGAStartVer2, packet);
    }

    public void SendSagaEndVer2(Enum_SingleRewardType eRewardType)
    {
        Pack_SAGAEndVer2 packet = new Pack_SAGAEndVer2();
        packet.eRewardType = eRewardType;

        SessionManager.Instance.SendMessage(C2GSProtocol.SAGAEndVer2, packet);
    }
    #endregion

    #region Rank
    /// <summary>
    /// Throttle state: the UTC time of the last sent request and a 10-second minimum gap.
    /// </summary>
    DateTime? _lastRequestProperty;
    TimeSpan _defaultRequestPropertyTerm = new TimeSpan(0, 0, 10);
    public string[] challenge_preset;

    // 프로퍼티 요청
    public bool RequestRankProperties()
    {
        // Sends only when there is no earlier request or the last one plus 10 s is before now, and
        // returns whether it sent. With the last request at 12:00:00, a call at 12:00:05 returns
        // false and one at 12:00:11 returns true. The time is recorded only on a send, so skipped
        // calls do not extend the wait.
        DateTime now = System.DateTime.UtcNow;

        bool isRequest = false;
        if (!_lastRequestProperty.HasValue || (_lastRequestProperty.HasValue && _lastRequestProperty.Value + _defaultRequestPropertyTerm < now))
        {
            isRequest = true;
        }

        if (isRequest)
        {
            SessionManager.Instance.SendMessage(C2GSProtocol.RankProperties, null);
            _lastRequestProperty = now;
        }
        return isRequest;
    }

    [ProtocolMethod(GS2CProtocol.RankPropertiesResult, eMethodSequence.First)]
    void OnRankProperties(Pack_RankProperty packet)
    {
        // A period-changed code is handled like success. ChallengeIds is split on commas and kept
        // as strings; for example, "3,5,9" becomes "3", "5" and "9".
        if (packet.errCode == ErrCode.None || packet.errCode == ErrCode.RankProperty_period_Changed)
        {
            Singleton<RankingManager>.Instance.SetRankProperty(packet.nowProperty);
            var preset = TableManager.GetData<TableHeader_ChallengePreset>(TableManager.TableType.ChallengePreset, packet.presetID);
            challenge_preset = preset.ChallengeIds.Split(',');
            Singleton<GlobalData>.Instance.IsAvailableRankInThisVersion = packet.isAvailableInThisVersion;
        }
    }

    [ProtocolMethod(GS2CProtocol.PropertyUpdateAvailableInfo, eMethodSequence.First)]
    void OnRankPropertyUpdateAvailableInfo(Pack_Bool packet)
    {
        // A server push that sets the same flag OnRankProperties sets.
        Singleton<GlobalData>.Instance.IsAvailableRankInThisVersion = packet.flag;
    }

    // 랭킹 기록 요청
    public void RequestPeriodRankRecord(Enum_RankingType type, int period)
    {
        // OnRankRecords stores the returned list for this rank type.
        Pack_RankInfo packet = new Pack_RankInfo();
        packet.rankType = type;
        packet.periodNumber = period;

        SessionManager.Instance.SendMessage(C2GSProtocol.PeriodRankInfos, packet);
    }

    [ProtocolMethod(GS2CProtocol.PeriodRankInfosResult, eMethodSequence.First)]
    void OnRankRecords(Pack_RankRecord packet)
    {
        if (packet.code == ErrCode.None)
        {
            Singleton<RankingManager>.Instance.SetRankData(packet.rankType, packet.list);
            long _id = Singleton<UserManager>.Instance.LocalUser.ID;

            // The local user's entry is found by matching SessionID to the user ID. If it is
            // absent, the earlier MyItem is left as it was.
            RankUserItem myitem = packet.list.Find(r => r.SessionID == _id);
            if (myitem != null)
                Singleton<RankingManager>.Instance.SetMyItem(myitem);
        }
    }

    public void RequestStamina()
    {
        SessionManager.Instance.SendMessage(C2GSProtocol.RequestStamina, null);
    }

    [ProtocolMethod(GS2CProtocol.ResultStamina, eMethodSequence.First)]
    void OnResultStamina(Pack_ErrCode packet)
    {
        // The flag is cleared whatever errCode says.
        Singleton<GlobalData>.Instance.request_stamina = false;
    }

    public void RequestMyRankRecord()
    {
        SessionManager.Instance.SendMessage(C2GSProtocol.MyRankItem, null);
    }

    [ProtocolMethod(GS2CProtocol.MyRankItemResult, eMethodSequence.First)]
    void OnMyRecord(Pack_MyRecord packet)
    {
        Singleton<RankingManager>.Instance.SetMyItem(packet.list);
    }
    #endregion

    /// <summary>
    /// OnAccountAttachResult handles the reply.
    /// </summary>
    public void RequestAttachFacebook(string fbid, string fbToken, string fbnick)
    {
        Pack_AttachAndVerifyFacebook packet = new Pack_AttachAndVerifyFacebook();
        packet.userid = fbid;
        packet.token = fbToken;
        packet.nickname = fbnick;

        SessionManager.Instance.SendMessage(C2GSProtocol.AccountAttachFaceBook, packet);
    }

    [ProtocolMethod(GS2CProtocol.AccountAttachResult, eMethodSequence.First)]
    void OnAccountAttachResult(Pack_AttachResult packet)
    {
        // On success, the new player id and key are saved to LocalData and PlayerPrefs before the
        // application is reset, so they exist when it starts again. Any other code changes
        // nothing.
        if (packet.code == ErrCode.None)
        {
            LocalData.Instance.SaveString(LocalData.DataType.PlayerID, packet.id.ToString());
            LocalData.Instance.SaveString(LocalData.DataType.PlayerKey, packet.guidKey);

            PlayerPrefs.SetString("platform", "facebook");
            PlayerPrefs.SetString("already_login", "true");
            BasePhase.ResetApplication();
        }
    }
    #region Roulette
    /// <summary>
    /// Sends the roulette type chosen by the caller.
    /// </summary>
    public void ReqeustRoulette(Enum_RouletteType request)
    {
        Pack_RequestRoulette packet = new Pack_RequestRoulette();
        packet.requestType = request;

        NetworkCommon.SessionManager.Instance.SendMessage(C2GSProtocol.RequestRoulette, packet);
    }

    [ProtocolMethod(GS2CProtocol.ResultRoulette, eMethodSequence.First)]
    void OnResultRoulette(Pack_ResultRoulette packet)
    {
    }
    #endregion

    [ProtocolMethod(GS2CProtocol.DisconnectedNotify, eMethodSequence.First)]
    void OnDisconnectedNotify(Pack_ErrCode packet)
    {
        // Only Duplicated_Auth is acted on; any other code in this notice is ignored here.
        if (packet.errCode == ErrCode.Duplicated_Auth)
        {
            NetworkCommon.SessionManager.Instance.DelayDisConnect();
            //다른 기기에서 접속하여 접속 해제 되었을때
            //  이 팝업을 계속 보여야 하기 때문에 다른 로그인 실패 처럼 SceneManager 재시작하지 않고 
            //  자동 접속 로직을 정지한 후, 팝업 켜고 싱글 톤만 초기화 해준다.
            MonoSingleton<Authenticator>.Instance.DisconnectNotify();
            MonoSingleton<Authenticator>.Instance.StopPing();

            // The title and text come from localization terms, and the quit popup shows a single
            // OK button.
            string title = I2.Loc.LocalizationManager.GetTermTranslation("Noti_LoginoverlappedTitle");
            string desc = I2.Loc.LocalizationManager.GetTermTranslation("Noti_LoginOverlapped");

            BasePhase.PopupQuit(CommonDefines.MessageType.OK, title, desc);
        }
    }

    /// <summary>
    /// Store callback subscribed in Init. On success it maps the product to a shop id and sends
    /// nothing when that id is not positive. On failure it lifts the INAPP block, stays silent when
    /// the user cancelled, and otherwise plays an error haptic and shows a message popup.
    /// </summary>
    void OnInAppPurchase(bool result, InAppManager.PurchasedProductInfo data, string error, bool is_canceled)   //인앱 상품 구매 결과 응답 처리 함수
    {
        if (result)
        {
            int shop_id = Singleton<TableManager>.Instance.GetInAppItemID(data.productID);

            if (shop_id > 0)
            {
                GameObjectNetworkFrame.Instance.RequestPurchaseItem(shop_id, data.receipt, data.purchaseKey);
            }
        }
        else
        {
            Singleton<PopupUI>.Instance.StopTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.INAPP);

            if (!is_canceled)
            {
                Singleton<HapticManager>.Instance.Play(HapticManager.Type.Notification_error);

                string message = I2.Loc.LocalizationManager.GetTermTranslation("MessageBox_PurchaseError");

                var popup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupMessage");
                // The null callback is cast to Callback to pick that overload, so closing the
                // popup does nothing more.
                popup.SetData(CommonDefines.MessageType.OK, message, (Callback)null);
                UIPopupPanelManager.PlayPopup(popup);
            }
        }
    }

    /// <summary>
    /// Revenue is reported only when the product maps to a store row and AdjustManager has an
    /// instance. The INAPP block is lifted in every case.
    /// </summary>
    void OnInAppConsume(string product_id)  //인앱 상품 소비 결과 응답 처리 함수
    {
        //결제 관례 통계 
        int shop_id = Singleton<TableManager>.Instance.GetInAppItemID(product_id);

        if (shop_id > 0)
        {
            TableHeader_Store shop_data = TableManager.GetData<TableHeader_Store>(TableManager.TableType.Store, shop_id);

            if (shop_data != null)
            {
                if (AdjustManager.Instance != null)
                    AdjustManager.Instance.Revenue(NetworkCommon.StaticUtil.GetPrice(shop_data), shop_data.ProductID, 0, Singleton<UserManager>.Instance.LocalUser.playerData.Level);
            }
        }


        Singleton<PopupUI>.Instance.StopTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.INAPP);
    }

    #region PVP 유저 수
    /// <summary>
    /// Sends with no payload, whatever the force argument is.
    /// </summary>
    public void RequestPvPUserCount(bool force = false)
    {
        SessionManager.Instance.SendMessage(C2GSProtocol.PvPStageUserCountRequest, null);
    }

    /// <summary>
    /// Each result replaces this list reference rather than its contents. GetUserCount hands out
    /// whichever list is current at call time.
    /// </summary>
    List<MatchUserCountInfo> m_list_matchUserCountInfo = new List<MatchUserCountInfo>();

    public List<MatchUserCountInfo> GetUserCount()
    {
        return m_list_matchUserCountInfo;
    }

    [ProtocolMethod(GS2CProtocol.PvPStageUserCountResult, eMethodSequence.First)]
    void OnPvpStageUserCountResult(Pack_MatchUserCount packet)
    {
        m_list_matchUserCountInfo = packet.lists;
    }
	#endregion
}
