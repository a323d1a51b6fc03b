using System.Collections.Generic;
using System.Linq;
using NetworkCommon;
using TableHeader;

/// <summary>
/// Match messages: sends the in-match requests and hands what the server sends during a match
/// (the rival, the match info, hit and turn sync, the end) to UserManager and InGameManager.
/// Its handlers run First, before the phases and panels that show the same messages.
/// </summary>
public class MatchNetworkFrame : Singleton<MatchNetworkFrame>, NetworkCommon.IMessageListener {
    public NetworkCommon.MessageListener Listener { get; private set; } //네트워크 리스너

    InGameManager Game { get { return VolatileMonoSingleton<InGameManager>.Instance_noneCreate; } }

    public void Init()
    {
        if (Listener != null)
            return;

        Listener = new NetworkCommon.MessageListener(this);
    }

    public void RequestUseItem(int tableId)    //소비 아이템 사용(예약) 요청
    {
        SessionManager.Instance.SendMessage(C2GSProtocol.UseItem, new Pack_Int32 { integer = tableId });
    }

    public void RequestUseItemCancel(int tableId)  //소비 아이템 예약 취소 요청
    {
        SessionManager.Instance.SendMessage(C2GSProtocol.UseItemCancel, new Pack_Int32 { integer = tableId });
    }

    public void RequestItemAutoRecoverUpdate(int tableId, bool isAutoRecover)   //자동 수리 설정 요청
    {
        SessionManager.Instance.SendMessage(C2GSProtocol.AutoRecoverUpdate, new Pack_ItemUpdate { tableId = tableId, flag = isAutoRecover });
    }

    /// <summary>
    /// Emoticons go to the rival as a relay; PhasePlay, PhasePvP and PanelVSResult show them.
    /// </summary>
    public void RequestPlayEmoticon(long userId, int type)
    {
        SessionManager.Instance.SendRelayMessage(CommonDefines.RelayProtocol.OnNextShot, userId, type);
    }

    [ProtocolMethod(GS2CProtocol.MatchCompetitorInfo, eMethodSequence.First), MethodParameter(ePackableArgumentType.InternalBuffer)]
    void OnCompetitorData() //상대 유저 데이터
    {
        UserData rival = Singleton<UserManager>.Instance.RivalUser;
        rival.playerData.SetMessage(Listener.InvokeMessage);

        // Only the table ids of the rival's equipment are sent, so it is made of dummy items.
        rival.Items = rival.playerData.EquipIdList.Select(id => { GameItem item = new GameItem(); item.MakeCompetitorDummy(id); return item; }).ToList();
        rival.playerData.MakeEquipGameList(rival.Items);
    }

    [ProtocolMethod(GS2CProtocol.MatchCompetitorHistory, eMethodSequence.First), MethodParameter(ePackableArgumentType.InternalBuffer)]
    void OnCompetitorHistory()  //상대 pvp 기록
    {
        long key = System.Convert.ToInt64(PackableUtil.GetDefaultKey(Listener.InvokeMessage, typeof(PlayHistory)));

        List<PlayHistory> histories = Singleton<UserManager>.Instance.RivalUser.Histories;
        PlayHistory history = histories.Find(p => p.ID == key);
        if (history == null)
        {
            history = new PlayHistory();
            histories.Add(history);
        }

        history.SetMessage(Listener.InvokeMessage);
    }

    [ProtocolMethod(GS2CProtocol.MatchInfo, eMethodSequence.First)]
    void OnMatchInfo(Pack_MatchInfo packet)    //시드, 빙고판 (재대전 포함)
    {
        if (Game != null)
            Game.SetMatchInfo(packet);
    }

    /// <summary>
    /// The answer to the RoundSync sent in NetSync: both sides are ready, the turn starts.
    /// </summary>
    [ProtocolMethod(GS2CProtocol.RoundStart, eMethodSequence.First)]
    void OnRoundStart()
    {
        if (Game != null)
            Game.ProcessReadyToShot();
    }

    [ProtocolMethod(GS2CProtocol.HitAndTurnSync, eMethodSequence.First)]
    void OnHitAndTurnSync(Pack_HitSync packet)
    {
        if (Game != null)
            Game.SetFireEvent(packet);
    }

    [ProtocolMethod(GS2CProtocol.TimeOutPenalty, eMethodSequence.First)]
    void OnTimeOutPenalty(Pack_TimeOutPenalty packet)
    {
        if (Game != null)
            Game.SetPenaltyEvent(packet);
    }

    [ProtocolMethod(GS2CProtocol.MatchEnd, eMethodSequence.First)]
    void OnMatchEnd(Pack_MatchEnd packet)
    {
        if (Game != null)
            Game.SetGameEnd(packet);
    }

    [RelayMethod(CommonDefines.RelayProtocol.OnFire, eMethodSequence.First)]
    void OnFire(long id, ShootData data)
    {
        if (Game != null)
            Game.SetFire(id, data);
    }

    [RelayMethod(CommonDefines.RelayProtocol.OnPull, eMethodSequence.First)]
    void OnPull(long id, bool is_pull)
    {
        if (Game != null)
            Game.ProcessPull(id, is_pull);
    }

    /// <summary>
    /// A reserved use (ReservedUseItem) is applied at the player's next turn by UIObjectIngameItem;
    /// a cancel drops it.
    /// </summary>
    [ProtocolMethod(GS2CProtocol.UseItemResult, eMethodSequence.First)]
    void OnUseItemResult(Pack_UseItem packet)
    {
        Player player = Singleton<UserManager>.Instance.GetPlayerData(packet.sessionID);
        if (player != null && packet.errCode == ErrCode.ReservedUseItem)
            player.SetConsumeItemState(packet.tableID, Enum_ConsumeItemState.Reserve);
        else if (player != null && packet.errCode == ErrCode.None)
        {
            // A use on one's own turn applies at once, before PhasePlay reads the turn player's effects.
            GameItem item = new GameItem();
            item.MakeCompetitorDummy(packet.tableID);
            player.UseItem(item);
        }
    }

    [ProtocolMethod(GS2CProtocol.UseItemCancelResult, eMethodSequence.First)]
    void OnUseItemCancelResult(Pack_UseItem packet)
    {
        Player player = Singleton<UserManager>.Instance.GetPlayerData(packet.sessionID);
        if (player != null && packet.errCode == ErrCode.None)
            player.SetConsumeItemState(packet.tableID, Enum_ConsumeItemState.None);
    }
}
