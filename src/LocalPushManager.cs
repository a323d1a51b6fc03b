/*
 * Schedules local Android notifications when the app is paused and cancels them when it resumes.
 * On pause, OnApplicationPause reads an on/off row for each of four reminder kinds from the
 * local-push settings table and checks the player's state. For each reminder that applies it calls
 * AddPush, which works out the seconds until the event and a localized message. PlayPush then
 * hands these to a Java plugin through the current Unity activity. ClearPush cancels the plugin's
 * notifications, and it runs before any scheduling so reminders do not pile up across pauses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TableHeader;

public class LocalPushManager : MonoBehaviour {
    /// <summary>
    /// The reminder kinds that AddPush handles; the notification id sent to the plugin is this
    /// value plus one (1 to 4).
    /// </summary>
    public enum Type{
        TimeRace,   // 0
        Challenge,	// 1
        FreeChips,	// 2
        Roulette, // 3
    };
    /// <summary>
    /// Set by the first Awake only, and read by OnApplicationPause and the Instance property.
    /// </summary>
    private static LocalPushManager m_instance = null;
    
    public static LocalPushManager Instance{
        get{ return m_instance; }
    }

	// Callback function which is called when app is paused and resumed.
	void OnApplicationPause(bool isPause) {
		// Nothing is scheduled until some instance has been registered by Awake.
		if(m_instance==null) return;
		
        if (isPause) {
            // Cancels what the last pause scheduled, so each pause leaves at most one notification
            // of each kind.
            ClearPush();
            // Stamina.
            TableHeader.TableHeader_SettingLocalPush _time_race_push 
            	= TableManager.GetData<TableHeader.TableHeader_SettingLocalPush>(
            		TableManager.TableType.SettingLocalPush, "TimeraceLocalPushOnOff");
            TableHeader.TableHeader_SettingLocalPush _challenge_push 
            	= TableManager.GetData<TableHeader.TableHeader_SettingLocalPush>(
            		TableManager.TableType.SettingLocalPush, "ChallengeLocalPushOnOff");
            TableHeader.TableHeader_SettingLocalPush _freechip_push 
            	= TableManager.GetData<TableHeader.TableHeader_SettingLocalPush>(
            		TableManager.TableType.SettingLocalPush, "FreechipsLocalPushOnOff");
            TableHeader.TableHeader_SettingLocalPush _roulette_push 
            	= TableManager.GetData<TableHeader.TableHeader_SettingLocalPush>(
            		TableManager.TableType.SettingLocalPush, "RoulletLocalPushOnOff");
            
            // A setting row turns its reminder on only when it exists and its Value1 equals 1; a
            // missing row leaves that reminder off.
            if( _time_race_push!=null && _time_race_push.Value1==1 ) {
                TableHeader.TableHeader_CommonConfig _table = TableManager.GetData<TableHeader.TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "Stamina_Max");
	            // The stamina reminder applies only while stamina is below the configured maximum,
	            // which is parsed from text and throws if it is not an integer.
	            if( Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.Stamina < int.Parse(_table.Value1) )
	            {
	                AddPush(Type.TimeRace);
	            }
            }
            
            // Challenge Stamina.
            if( _challenge_push!=null && _challenge_push.Value1==1 ) {
                JSONSaga _saga = Singleton<GlobalData>.Instance.GetSagaDataInLocal();
                // With no local saga data, no challenge reminder is scheduled.
                if( _saga!=null ){
	                TableHeader.TableHeader_CommonConfig _table 
	                	= TableManager.GetData<TableHeader.TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "ChallengeSaga_Stamina_Max");
	                if( _saga.stamina < int.Parse(_table.Value1) )
	                {
	                    AddPush(Type.Challenge);
	                }
                }
            }
            
            // Free Chips.
            if( _freechip_push!=null && _freechip_push.Value1==1 ) {
	            // Starts at zero ticks, so if no period reward matches, the comparison below fails
	            // and no free-chip reminder is scheduled.
	            TimeSpan _next_cpromotion_time = new TimeSpan(0);
				
				// The next free-chip time is the reward's last update plus its configured period.
				// When several entries match, the last one wins. For example, an update at 10:00
				// with a 4-hour period gives 14:00.
				foreach( PeriodRewardItem item in Singleton<GameObjectNetworkFrame>.Instance.GetPeriodRewards )
				{
					// The table id is looked up again for every item, and GetRewardCenterTableID
					// returns 0 when no row has the FreeChip type.
					if( item.TableID == GetRewardCenterTableID(Enum_Periodic_RewardType.FreeChip) )
					{
						TableHeader.TableHeader_RewardCenter _table = TableManager.GetData<TableHeader.TableHeader_RewardCenter>(TableManager.TableType.RewardCenter, (int)item.TableID);
						long _temp_time = item.LastUpdatedTime.Ticks + NetworkCommon.StaticUtil.StringToTimeSpan(_table.PeriodTime).Ticks;
						_next_cpromotion_time = new TimeSpan(_temp_time);
					}
				}
				
				// Server time is wrapped in a TimeSpan built from the same tick count, so it can
				// be compared with the next-reward time.
				TimeSpan _now_time = new TimeSpan(Singleton<GlobalData>.Instance.GetServerTime().Ticks);
				
				if( _now_time < _next_cpromotion_time )
	            {
	                AddPush(Type.FreeChips);
	            }
            }
            
            // Roulette.
            if( _roulette_push!=null && _roulette_push.Value1==1 ) {
            	// Becomes true when the player already holds a usable roulette item, and that
            	// suppresses the reminder.
            	bool _is_check_roulette = false;
				
				IEnumerable<KeyValuePair<int, TableHeader.TableHeader_RewardCenter>> _table = Singleton<TableDataManager>.Instance.GetEnumerable<int, TableHeader.TableHeader_RewardCenter>();
				if( _table != null )
				{
					foreach( var pair in _table )
					{
						TableHeader.TableHeader_RewardCenter _info = pair.Value;
						if( _info.CenterType == Enum_Periodic_RewardType.FreeRouletteItem )
						{
							TableHeader.TableHeader_Reward _reward = TableManager.GetData<TableHeader.TableHeader_Reward>(TableManager.TableType.Reward, _info.RewardID);
							// The first comma-separated field is taken as the item table id; for
							// example, "501,1" gives 501.
							var _result = _reward.ItemTableIDandCounts.Split( ',' );
							TableHeader.TableHeader_ItemBase _item_data = TableManager.GetData<TableHeader.TableHeader_ItemBase>(TableManager.TableType.ItemBase, int.Parse(_result[0]));
							GameItem _item = Singleton<UserManager>.Instance.LocalUser.Items.Find(p => p.TableID == _item_data.ID);
							if( _item != null )
							{
								// Only an item with a positive DurablePoint counts as held. An
								// entry with zero points is treated like no item.
								if( _item.DurablePoint > 0 ){
									_is_check_roulette = true;
								}
							}
						}
					}
				}
				
				if( _is_check_roulette==false )
				{
					AddPush(Type.Roulette);
				}
            }
        }
        else {
            // On resume every pending notification is cancelled, since the player is back in the
            // app.
            ClearPush();
        }
    }

	/// <summary>
	/// Scans the RewardCenter rows in enumeration order and returns the ID of the first row with
	/// the given CenterType, or 0 if there is none or the table is null.
	/// </summary>
	private int GetRewardCenterTableID(Enum_Periodic_RewardType type)
	{
		IEnumerable<KeyValuePair<int, TableHeader.TableHeader_RewardCenter>> _table = Singleton<TableDataManager>.Instance.GetEnumerable<int, TableHeader.TableHeader_RewardCenter>();
		if( _table != null )
		{
			foreach( var pair in _table )
			{
				if( pair.Value.CenterType == type )
				{
					return pair.Value.ID;
				}
			}
		}
		
		return 0;
	}

    void Awake() {
    	// Only the first instance registers itself and survives scene loads. Later instances are
    	// left in place but are not stored.
    	if(m_instance==null){
			m_instance = this;
			DontDestroyOnLoad(this);
		}
	}

    void Start () {
	}
	

    /// <summary>
    /// Static, so it can be called without an instance. It gets the current activity and the plugin
    /// singleton through JNI and asks the plugin to cancel notifications for that activity.
    /// </summary>
    public static void ClearPush() {
        AndroidJavaClass pluginClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = pluginClass.GetStatic<AndroidJavaObject>("currentActivity");

        AndroidJavaClass plugin = new AndroidJavaClass("com.simple.customactivity.LocalPush");
        AndroidJavaObject push = plugin.CallStatic<AndroidJavaObject>("GetInstance");

        push.Call("CancelNotification",activity);
    }

    /// <summary>
    /// Builds the delay and message for one reminder kind, then schedules it. The delay is a float
    /// count of seconds that the switch cases add to.
    /// </summary>
    private void AddPush(Type type) {
        float remainTime = 0.0f;
        string message = null;
        int tableId=0;

        switch (type) {
            case Type.TimeRace:{
                TableHeader.TableHeader_CommonConfig _table = TableManager.GetData<TableHeader.TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "Stamina_Max");
                // Counts the stamina points still missing after the one now refilling, clamped to
                // zero. With a maximum of 10 and stamina 7, this gives 2.
                int _remian_stamina = System.Math.Max( 
                	int.Parse(_table.Value1) - 
                	Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.Stamina - 1 , 
                	0 
                );
                
                TableHeader.TableHeader_CommonConfig time_table = TableManager.GetData<TableHeader.TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "Stamina_Cycle_Time");

                TimeSpan _fill_time = NetworkCommon.StaticUtil.StringToTimeSpan(time_table.Value1);
                // The time left on the current refill cycle, plus one full cycle per further
                // missing point. With a 10-minute cycle, the last stamina time 4 minutes ago and 2
                // points left, this is 10 - 4 + 20 = 26 minutes, or 1560 s.
                TimeSpan _remian_time = new TimeSpan(_fill_time.Ticks - (Singleton<GlobalData>.Instance.GetServerTime().Ticks - Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.StaminaTime.Ticks) + _remian_stamina*_fill_time.Ticks);

                // message
                if( string.IsNullOrEmpty( Singleton<UserManager>.Instance.LocalUser.playerData.FBUserID ) ) {
                    TableHeader.TableHeader_SettingLocalPush table = TableManager.GetData<TableHeader.TableHeader_SettingLocalPush>(TableManager.TableType.SettingLocalPush, "TimeraceLocalPushOnOff");
                    message = System.String.Format(I2.Loc.LocalizationManager.GetTermTranslation(table.Desc));
                }
                else if( string.IsNullOrEmpty( Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.NickName ) ) {
                    TableHeader.TableHeader_SettingLocalPush table = TableManager.GetData<TableHeader.TableHeader_SettingLocalPush>(TableManager.TableType.SettingLocalPush, "TimeraceLocalPushOnOff");
                    message = System.String.Format(I2.Loc.LocalizationManager.GetTermTranslation(table.Desc));
                }
                else {
                    TableHeader.TableHeader_SettingLocalPush table = TableManager.GetData<TableHeader.TableHeader_SettingLocalPush>(TableManager.TableType.SettingLocalPush, "TimeraceLocalPushOnOff_facebook");
                    message = System.String.Format(I2.Loc.LocalizationManager.GetTermTranslation(table.Desc), Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.NickName);
                }
                
                remainTime += (float)_remian_time.TotalSeconds;
                // The notification id for this kind, passed through to PlayPush.
                tableId = 1;
                } break;
            case Type.Challenge: {
            	JSONSaga _saga = Singleton<GlobalData>.Instance.GetSagaDataInLocal();
                if( _saga!=null ){
	                // Unlike the stamina case, this count is not clamped to zero, so at full or
	                // overflowing stamina it can be negative.
	                int _remian_stamina = int.Parse(TableManager.GetData<TableHeader.TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "ChallengeSaga_Stamina_Max").Value1) - _saga.stamina - 1;
	                TableHeader.TableHeader_CommonConfig time_table = TableManager.GetData<TableHeader.TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "ChallengeSaga_Stamina_Cycle_Time");
	
	                TimeSpan _fill_time = NetworkCommon.StaticUtil.StringToTimeSpan(time_table.Value1);
	                // The cycle elapsed is measured against the device's UTC clock, with
	                // recovertime used as a raw tick count rather than server time.
	                TimeSpan _remian_time = new TimeSpan(_fill_time.Ticks - (System.DateTime.UtcNow.Ticks - _saga.recovertime ) + _remian_stamina*_fill_time.Ticks);

	                // message
	                if( string.IsNullOrEmpty( Singleton<UserManager>.Instance.LocalUser.playerData.FBUserID ) ) {
	                    TableHeader.TableHeader_SettingLocalPush table = TableManager.GetData<TableHeader.TableHeader_SettingLocalPush>(TableManager.TableType.SettingLocalPush, "ChallengeLocalPushOnOff");
	                    message = System.String.Format(I2.Loc.LocalizationManager.GetTermTranslation(table.Desc));
	                }
	                else if( string.IsNullOrEmpty( Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.NickName ) ) {
	                    TableHeader.TableHeader_SettingLocalPush table = TableManager.GetData<TableHeader.TableHeader_SettingLocalPush>(TableManager.TableType.SettingLocalPush, "ChallengeLocalPushOnOff");
	                    message = System.String.Format(I2.Loc.LocalizationManager.GetTermTranslation(table.Desc));
	                }
	                else {
	                    TableHeader.TableHeader_SettingLocalPush table = TableManager.GetData<TableHeader.TableHeader_SettingLocalPush>(TableManager.TableType.SettingLocalPush, "ChallengeLocalPushOnOff_facebook");
	                    message = System.String.Format(I2.Loc.LocalizationManager.GetTermTranslation(table.Desc), Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.NickName);
	                }
	                
	                remainTime += (float)_remian_time.TotalSeconds;
	                tableId = 2;
                }
            	} break;
            case Type.FreeChips: {
	            TimeSpan _next_cpromotion_time = new TimeSpan(0);
				
				foreach( PeriodRewardItem item in Singleton<GameObjectNetworkFrame>.Instance.GetPeriodRewards )
				{
					if( item.TableID == GetRewardCenterTableID(Enum_Periodic_RewardType.FreeChip) )
					{
						TableHeader.TableHeader_RewardCenter _table = TableManager.GetData<TableHeader.TableHeader_RewardCenter>(TableManager.TableType.RewardCenter, (int)item.TableID);
						long _temp_time = item.LastUpdatedTime.Ticks + NetworkCommon.StaticUtil.StringToTimeSpan(_table.PeriodTime).Ticks;
						_next_cpromotion_time = new TimeSpan(_temp_time);
					}
				}
				
                // The seconds until the next free-chip time. This is negative if that time has
                // passed, and the check after the switch then skips scheduling.
                TimeSpan _remian_time = new TimeSpan(_next_cpromotion_time.Ticks - Singleton<GlobalData>.Instance.GetServerTime().Ticks);
                
                // message
                if( string.IsNullOrEmpty( Singleton<UserManager>.Instance.LocalUser.playerData.FBUserID ) ) {
                    TableHeader.TableHeader_SettingLocalPush table = TableManager.GetData<TableHeader.TableHeader_SettingLocalPush>(TableManager.TableType.SettingLocalPush, "FreechipsLocalPushOnOff");
                    message = System.String.Format(I2.Loc.LocalizationManager.GetTermTranslation(table.Desc));
                }
                else if( string.IsNullOrEmpty( Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.NickName ) ) {
                    TableHeader.TableHeader_SettingLocalPush table = TableManager.GetData<TableHeader.TableHeader_SettingLocalPush>(TableManager.TableType.SettingLocalPush, "FreechipsLocalPushOnOff");
                    message = System.String.Format(I2.Loc.LocalizationManager.GetTermTranslation(table.Desc));
                }
                else {
                    TableHeader.TableHeader_SettingLocalPush table = TableManager.GetData<TableHeader.TableHeader_SettingLocalPush>(TableManager.TableType.SettingLocalPush, "FreechipsLocalPushOnOff_facebook");
                    message = System.String.Format(I2.Loc.LocalizationManager.GetTermTranslation(table.Desc), Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.NickName);
                }
                
                remainTime += (float)_remian_time.TotalSeconds;
                tableId = 3;
            } break;
            case Type.Roulette: {
            	IEnumerable<KeyValuePair<int, TableHeader.TableHeader_RewardCenter>> _table = Singleton<TableDataManager>.Instance.GetEnumerable<int, TableHeader.TableHeader_RewardCenter>();
				if( _table != null )
				{
					foreach( var pair in _table )
					{
						TableHeader.TableHeader_RewardCenter _info = pair.Value;
						if( _info.CenterType == Enum_Periodic_RewardType.FreeRouletteItem )
						{
							// The reward center rows and period rewards are matched by ID. Each
							// match overwrites the message and adds its delay to remainTime, so
							// several matches sum their delays.
							foreach( PeriodRewardItem item in Singleton<GameObjectNetworkFrame>.Instance.GetPeriodRewards )
							{
								if( item.TableID == _info.ID )
								{
									long _temp_time = item.LastUpdatedTime.Ticks + NetworkCommon.StaticUtil.StringToTimeSpan(_info.PeriodTime).Ticks;
									// The time left until this roulette reward's period runs out
									// on the server clock, computed the same way as for free
									// chips.
									TimeSpan _remian_time = new TimeSpan(_temp_time - Singleton<GlobalData>.Instance.GetServerTime().Ticks);
									
									// message
				                    if( string.IsNullOrEmpty( Singleton<UserManager>.Instance.LocalUser.playerData.FBUserID ) ) {
				                        TableHeader.TableHeader_SettingLocalPush table = TableManager.GetData<TableHeader.TableHeader_SettingLocalPush>(TableManager.TableType.SettingLocalPush, "RoulletLocalPushOnOff");
				                        message = System.String.Format(I2.Loc.LocalizationManager.GetTermTranslation(table.Desc));
				                    }
				                    else if( string.IsNullOrEmpty( Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.NickName ) ) {
				                        TableHeader.TableHeader_SettingLocalPush table = TableManager.GetData<TableHeader.TableHeader_SettingLocalPush>(TableManager.TableType.SettingLocalPush, "RoulletLocalPushOnOff");
				                        message = System.String.Format(I2.Loc.LocalizationManager.GetTermTranslation(table.Desc));
				                    }
				                    else {
				                        TableHeader.TableHeader_SettingLocalPush table = TableManager.GetData<TableHeader.TableHeader_SettingLocalPush>(TableManager.TableType.SettingLocalPush, "RoulletLocalPushOnOff_facebook");
				                        message = System.String.Format(I2.Loc.LocalizationManager.GetTermTranslation(table.Desc), Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.NickName);
				                    }
				                    
				                    remainTime += (float)_remian_time.TotalSeconds;
				                    tableId = 4;
								}
							}
						}
					}
				}
            }
            break;
        }
        
        // A case that found no data leaves the message empty, and nothing is scheduled.
        if( string.IsNullOrEmpty(message))
            return;
            
        // A delay in the past is dropped instead of firing a notification immediately. A delay of
        // exactly zero is still scheduled.
        if( remainTime < 0.0f )
            return;

        // remainTime is truncated to whole seconds inside PlayPush.
        PlayPush(remainTime, message, tableId);
    }


	/// <summary>
	/// Sends the delay in seconds, a fixed title, the message and the id to the plugin's
	/// LocalNotification method on the current activity. The id is given per reminder kind.
	/// </summary>
	private void PlayPush(float remainTime, string message, int id) {
		string _title = "Archeryking";
		
        AndroidJavaClass pluginClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = pluginClass.GetStatic<AndroidJavaObject>("currentActivity");

        AndroidJavaClass plugin = new AndroidJavaClass("com.simple.customactivity.LocalPush");
        AndroidJavaObject push = plugin.CallStatic<AndroidJavaObject>("GetInstance");

        // The cast truncates fractional seconds, so 1560.9 s is sent as 1560.
        push.Call("LocalNotification", activity, (int)remainTime, _title, message, id);
    }
    
    /// <summary>
    /// Reports the session length and the player's currency and stamina to AdjustManager, when user
    /// data and AdjustManager both exist.
    /// </summary>
    private void AdJustEventSessionFinish()
    {
        UserData userData = Singleton<UserManager>.Instance.LocalUser;
        if( userData!=null && userData.playerData!=null )
        {
            // realtimeSinceStartup counts seconds since the app launched, so the session is
            // measured from startup and not from the last resume.
            float _session_ellapsed_prefs = UnityEngine.Time.realtimeSinceStartup;
            float session_time = _session_ellapsed_prefs / 60.0f;
            
            long _chip = userData.playerData.Chip;
            long _cash = userData.playerData.Cash;
            int _stamina = userData.playerData.Stamina;
            
            if( AdjustManager.Instance!=null ){
            	// Minutes are truncated to an integer, so 119 seconds is reported as 1. The last
            	// argument is always 0.
            	AdjustManager.Instance.SessionFinished((int)session_time, _chip, _cash, _stamina, 0 );
            }
        }
    }
}
