/*
 * Builds analytics events as string-keyed dictionaries and posts them through
 * GameGoliath.Instance.PostEvent, skipping the post when that instance is null. Challenge-match
 * ("saga") results and lost-heart events take another route: they are wrapped in a
 * global_parameters/events envelope and sent through WWWManager.RequestUpdateSagaLog, and only
 * during net play. During a match, callers increment the saga counters through the Add methods.
 * EventSagaEnd then reads those counters, and ClearSagaData resets them for the next match. A
 * match that ended by disconnection also stores its grade and points, so DelaySagaDisConnected can
 * send the end event a second time later.
 */
using UnityEngine;
using System.Collections.Generic;
using Prime31;

public class MCGoliathManager : MonoSingleton<MCGoliathManager> {

	/// <summary>
	/// These per-match counters are reported by EventSagaEnd. Only ClearSagaData resets them, so
	/// they add up across matches unless it is called between them.
	/// </summary>
	private int saga_continue_count = 0;
	private int saga_nullify_wind_count = 0;
	private int saga_bring_target_closer_count = 0;

	/// <summary>
	/// saga_grade and saga_points hold the last disconnected match's result so
	/// DelaySagaDisConnected can replay it. They start as Looser and 0.
	/// </summary>
	private CommonDefines.ScoreGrade saga_grade = CommonDefines.ScoreGrade.Looser;
	private int saga_points = 0;
	/// <summary>
	/// Set only by SetSagaDisconnected. Cleared by EventSagaEnd and DelaySagaDisConnected.
	/// </summary>
	private bool saga_delay_request = false;

	protected override void OnAwake()
	{
		// Keeps the manager and its saga counters alive across scene loads.
		Object.DontDestroyOnLoad (this);
	}

	void Start () 
	{

	}

	void OnDestroy()
	{
	}

	void GlobalParameters()
	{
		if( MonoSingleton<Authenticator>.Instance_noneCreate != null )
		{

		}
	}

	// 러플렛 이벤트
	public void EventRoulette( string is_free, int reward_id ){
		// The reward row decides the reported prize. Its fields are checked in a fixed priority:
		// item, then cash, then chip, then stamina.
		TableHeader.TableHeader_Reward reward_table =
			TableManager.GetData<TableHeader.TableHeader_Reward> (TableManager.TableType.Reward, reward_id);

		string win_type = string.Empty; //cash, chip, ticket, item, bow, arrow, crosshair, gear
		string win_id = string.Empty;
		
		// The string "0" means the reward has no item.
		if (reward_table.ItemTableIDandCounts != "0") 
		{

			// The first comma-separated field is read as the item table id and the second as an
			// amount. For example, "1203,5" where 1203 is an Arrow item reports arrow with amount
			// 5.
			string[] result = reward_table.ItemTableIDandCounts.Split(',');
			TableHeader.TableHeader_ItemBase itemBase = 
				TableManager.GetData<TableHeader.TableHeader_ItemBase>(TableManager.TableType.ItemBase,int.Parse(result[0]));
			if( itemBase.EquipType == TableHeader.Enum_EquipType.Bow )
			{
				// Bows, crosshairs and gear always report an amount of "1", whatever the second
				// field holds.
				win_type = "bow";
				win_id = "1";
			}
			else if( itemBase.EquipType == TableHeader.Enum_EquipType.Arrow )
			{
				win_type = "arrow";
				win_id = result[1];
			}
			else if( itemBase.EquipType == TableHeader.Enum_EquipType.Crosshair )
			{
				win_type = "crosshair";
				win_id = "1";
			}
			else if( itemBase.EquipType == TableHeader.Enum_EquipType.Arm )
			{
				win_type = "gear";
				win_id = "1";
			}
			else
			{
				win_type = "item";
				win_id = result[1];
			}
        }
        else if (reward_table.Cash > 0) 
		{
			// Currency rewards report the amount itself, for example Cash 300 gives win_type cash
			// with win_amount 300.
			win_type = "cash";
			win_id = reward_table.Cash.ToString();
		} 
		else if (reward_table.Chip > 0) 
		{
			win_type = "chip";
			win_id = reward_table.Chip.ToString();
		}
		else if(reward_table.Stamina > 0)
		{
			win_type = "ticket";
			win_id = reward_table.Stamina.ToString();
		}

		Dictionary<string, object> eventParam = new Dictionary<string, object>();
		eventParam.Add ("is_free", is_free);
		eventParam.Add ("win_type", win_type);
		// If no branch above matched, win_id is still empty, and int.Parse throws a
		// FormatException before anything is posted.
		eventParam.Add ("win_amount", int.Parse(win_id));
		eventParam.Add ("level", Singleton<UserManager>.Instance.LocalUser.playerData.Level);

		// Without a GameGoliath instance the event is built and dropped, and nothing is queued for
		// later.
		if (GameGoliath.Instance != null) 
		{
			GameGoliath.Instance.PostEvent( "roulette", eventParam );
		}
	}

	public void EventChallengeMode( int StageId, int Contiune_Item,
	                                      int nullifywind, int bringtargetcloser,
	                                      int Score, CommonDefines.ResultType result,
	                                      CommonDefines.ResultType Result_after_continue,
	                                      bool isFirst, int ClearGrade, int ABFlag )
	{
		// Counts are reduced to 0 or 1 flags, so nullifywind 3 is reported as "1".
		int iContiune_Item = Contiune_Item == 0 ? 0 : 1;
		int inullifywind = nullifywind == 0 ? 0 : 1;
		int ibringtargetcloser = bringtargetcloser == 0 ? 0 : 1;
		// Result is sent as the fixed "W" and Result_after_continue as null, whatever the
		// ResultType arguments hold.
		string strResult = "W";
		string strResult_after_continue = null;
		// Iscleared is inverted from isFirst: a first clear reports "0".
		int iIscleared = isFirst ? 0 : 1;

		Dictionary<string, object> eventParam = new Dictionary<string, object>();
		eventParam.Add ("StageId", StageId.ToString());
		eventParam.Add ("Contiune_Item", iContiune_Item.ToString());
		eventParam.Add ("nullifywind", inullifywind.ToString());
		eventParam.Add ("bringtargetcloser", ibringtargetcloser.ToString());
		eventParam.Add ("Score", Score.ToString());
		eventParam.Add ("Result", strResult);
		eventParam.Add ("Result_after_continue", strResult_after_continue);
		eventParam.Add ("Iscleared", iIscleared.ToString());
		eventParam.Add ("ClearGrade", ClearGrade.ToString());
		eventParam.Add ("ABFlag", ABFlag.ToString());

		if (GameGoliath.Instance != null)
		{
			GameGoliath.Instance.PostEvent ("mc_saga", eventParam);
		}

	}

	public void EventLoad()
	{
		Dictionary<string, object> eventParam = new Dictionary<string, object>();
		// Ticks are counted from DateTime.MinValue, so this timestamp counts milliseconds from
		// that point, not from the Unix epoch. The value is kept as a long.
		long milliseconds = (long)new System.TimeSpan(System.DateTime.UtcNow.Ticks).TotalMilliseconds;
		// The offset is sent as decimal hours text, for example "9" for UTC+9 and "5.5" for
		// UTC+5:30.
		eventParam.Add("timezone", System.TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.UtcNow).TotalHours.ToString());
		// milliseconds
		eventParam.Add("timestamp", milliseconds);
		eventParam.Add("device_id", CommonDefines.DeviceID());
		eventParam.Add("bundle_id", Application.bundleIdentifier);
		eventParam.Add("platform", CommonDefines.MarketType());

		if (GameGoliath.Instance != null)
		{
			GameGoliath.Instance.PostEvent ("client_init", eventParam);
		}
	}
	
	public void EventRevenue(string productID, string price, string currency_code,string purchase_spot)
	{
		Player LocalPlayerData = Singleton<UserManager>.Instance.LocalUser.playerData;
		int total_play_time = 0;
		
		// The "com.norronor." prefix is stripped so the store product id is reported without its
		// package prefix.
		if( productID.Contains("com.") )
		{
			// Only the exact prefix is removed. An id containing some other "com." text passes
			// through unchanged.
			productID = productID.Replace("com.norronor.", string.Empty);
		}
		
		Dictionary<string, object> eventParam = new Dictionary<string, object>();
		eventParam.Add("product_id", productID);
		eventParam.Add("total", price);
		eventParam.Add("currency_code", currency_code);
		// total_play_time is always reported as "0" here, unlike EventSoftPurchase, which takes it
		// from its caller.
		eventParam.Add("total_play_time", total_play_time.ToString());
		eventParam.Add("level", LocalPlayerData.Level.ToString());
		eventParam.Add("purchase_spot", purchase_spot);
		
		if (GameGoliath.Instance != null)
		{
			GameGoliath.Instance.PostEvent ("mc_revenue", eventParam);
		}
	}
	
	public void EventSoftPurchase(string productID, string product_type, string soft_currency, int amount_currency, int total_play_time, int level, string purchase_spot )
	{
		Dictionary<string, object> eventParam = new Dictionary<string, object>();
		eventParam.Add("product_id", productID);
		eventParam.Add("product_type", product_type);
		eventParam.Add("soft_currency", soft_currency);
		// Numbers are sent as strings in this event, while EventTutorial and EventRanking send raw
		// numbers.
		eventParam.Add("amount_currency", amount_currency.ToString());
		eventParam.Add("total_play_time", total_play_time.ToString());
		eventParam.Add("level", level.ToString() );
		eventParam.Add("purchase_spot", purchase_spot);
		
		if (GameGoliath.Instance != null)
		{
			GameGoliath.Instance.PostEvent ("mc_soft_purchase", eventParam);
		}
	}
	
	public void EventCollect()
	{
		// mc_collect carries an empty parameter dictionary.
		Dictionary<string, object> eventParam = new Dictionary<string, object>();

		if (GameGoliath.Instance != null)
		{
			GameGoliath.Instance.PostEvent ("mc_collect", eventParam);
		}
	}
	
	public void EventTimeRace( int StageId, int Contiune_Item,
	                                  int nullifywind, int bringtargetcloser, 
	                                  int Score, CommonDefines.ResultType result,
	                                  CommonDefines.ResultType Result_after_continue,
	                                  bool isFirst )
	{
		int iContiune_Item = Contiune_Item == 0 ? 0 : 1;
		int inullifywind = nullifywind == 0 ? 0 : 1;
		int ibringtargetcloser = bringtargetcloser == 0 ? 0 : 1;
		string strResult = "W";
		string strResult_after_continue = null;
		int iIscleared = isFirst ? 0 : 1;
		
		Dictionary<string, object> eventParam = new Dictionary<string, object>();
		eventParam.Add ("StageId", StageId.ToString());
		eventParam.Add ("Contiune_Item", iContiune_Item.ToString());
		eventParam.Add ("nullifywind", inullifywind.ToString());
		eventParam.Add ("bringtargetcloser", ibringtargetcloser.ToString());
		eventParam.Add ("Score", Score.ToString());
		eventParam.Add ("Result", strResult);
		eventParam.Add ("Result_after_continue", strResult_after_continue);
		eventParam.Add ("Iscleared", iIscleared.ToString());

		if (GameGoliath.Instance != null)
		{
			GameGoliath.Instance.PostEvent ("mc_TimeRace", eventParam);
		}
	}
	
	public void Event_1on1( 
	                           int stage_id,
	                           int round,
	                           bool isNoPlay,
	                           bool isDraw,
	                           int ShootOff_TotalRoundCnt,
	                           int Amateur_ai_round,
	                           int Normal_ai_round,
	                           int tutorial_ai_round,
	                           int Amateur_ai_win,
	                           int Normal_ai_win,
	                           int tutorial_ai_win,
	                           bool isNotMatched,
	                           bool isNotMacthedByUser )
	{
		Dictionary<string, object> eventParam = new Dictionary<string, object>();
		eventParam.Add ("stage_id", stage_id.ToString());
		eventParam.Add ("round", round.ToString());
		// bool.ToString gives "True" or "False", so these flags arrive as capitalized text, not as
		// 0 or 1.
		eventParam.Add ("Noplay_Round", isNoPlay.ToString());
		eventParam.Add ("Draw_Round", isDraw.ToString());
		eventParam.Add ("ShootOff_TotalRoundCnt", ShootOff_TotalRoundCnt.ToString());
		eventParam.Add ("Amateur_ai_round", Amateur_ai_round.ToString());
		eventParam.Add ("Normal_ai_round", Normal_ai_round.ToString());
		eventParam.Add ("tutorial_ai_round", tutorial_ai_round.ToString());
		eventParam.Add ("Amateur_ai_win", Amateur_ai_win.ToString());
		eventParam.Add ("Normal_ai_win", Normal_ai_win.ToString());
		eventParam.Add ("tutorial_ai_win", tutorial_ai_win.ToString());
		eventParam.Add ("not_matched", isNotMatched.ToString());
		eventParam.Add ("not_matched_by_user", isNotMacthedByUser.ToString());
		
		if (GameGoliath.Instance != null)
		{
			GameGoliath.Instance.PostEvent ("mc_1on1", eventParam);
		}
	}

	public void EventTutorial(string type, int complete_step, int fireCount )
	{
		Dictionary<string, object> eventParam = new Dictionary<string, object>();
		// TotalMilliseconds is a double and is posted without a cast, unlike the long timestamp in
		// EventLoad.
		eventParam.Add ("timestamp", new System.TimeSpan(System.DateTime.UtcNow.Ticks).TotalMilliseconds );
		eventParam.Add ("type", type);
		eventParam.Add ("tutorial_step", complete_step);
		eventParam.Add ("arrows_count", fireCount);

		if (GameGoliath.Instance != null)
		{
			GameGoliath.Instance.PostEvent ("tutorial", eventParam);
		}
	}

	public void EventUserEmail(string email )
	{
		Dictionary<string, object> eventParam = new Dictionary<string, object>();
		string outEmail = email;
		
		// A null email becomes an empty string, so the posted value is never null.
		if( string.IsNullOrEmpty( email ) )
		{
			outEmail = string.Empty;
		}
		
		eventParam.Add ("email", outEmail );
		
		if (GameGoliath.Instance != null)
		{
			GameGoliath.Instance.PostEvent ("mc_user_email", eventParam );
		}
	}

	public void EventRanking(TableHeader.Enum_RankingType rankingType,int position )
	{
		Dictionary<string, object> eventParam = new Dictionary<string, object>();
		// A ranking type not listed below leaves type as an empty string, and the event is still
		// posted.
		string type = string.Empty;

		if( rankingType == TableHeader.Enum_RankingType.LadderSeason )
		{
			type = "league";
		}
		else if( rankingType == TableHeader.Enum_RankingType.WinningChipsFriend )
		{
			type = "friend";
			
		}
		else if( rankingType == TableHeader.Enum_RankingType.WinningChipsNational )
		{
			type = "national";
		}
		else if( rankingType == TableHeader.Enum_RankingType.WinningChipsGlobal )
		{
			type = "global";
			
		}
		else if( rankingType == TableHeader.Enum_RankingType.Challenge )
		{
			type = "time_race";
		}
		
		//millisec
		eventParam.Add ("type", type );
		eventParam.Add ("position", position );
		eventParam.Add ("timestamp", new System.TimeSpan(System.DateTime.UtcNow.Ticks).TotalMilliseconds );
		
		if (GameGoliath.Instance != null)
		{
			GameGoliath.Instance.PostEvent ("ranking", eventParam );
		}
	}

	public void EventSagaEnd(CommonDefines.ScoreGrade grade,int points, bool left = false, bool disconnect = false )
	{
		// Offline play sends no saga log at all, and the pending-disconnect flag is left as it
		// was.
		if( VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsNetPlay() == false )
		{
			return;
		}

		GameItem bowItem = Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(TableHeader.Enum_EquipType.Bow);
		GameItem arrowItem = Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(TableHeader.Enum_EquipType.Arrow);
		GameItem crosshairItem = Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(TableHeader.Enum_EquipType.Crosshair);
		GameItem armItem = Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(TableHeader.Enum_EquipType.Arm);

		string result = "winner";
		string end_reason = "won";

		// A loss first sends a separate currency_flow event for one spent heart, before the match
		// log itself.
		if( grade == CommonDefines.ScoreGrade.Looser )
		{
			result = "loser";
			end_reason = "lost";
			EventLostHeart();
		}

		// The delayed flag is cleared before every send, so only the latest disconnect is kept.
		saga_delay_request = false;

		// disconnect only counts together with left. For example, left=false with disconnect=true
		// still reports "won" or "lost" and stores nothing for replay.
		if( left )
		{
			end_reason = "left";
			if( disconnect )
			{
				end_reason = "disconnected";
				// The match log is still sent right away below. The stored copy lets
				// DelaySagaDisConnected send it once more.
				SetSagaDisconnected(grade,points);
			}
		}

		int stamina = 0;
		// Without local saga data, wallet_heart is reported as 0.
		JSONSaga jsonSagaData = Singleton<GlobalData>.Instance.GetSagaDataInLocal();
		if (jsonSagaData != null) 
		{
			stamina = jsonSagaData.stamina;
		}
		
		// saga_start_tick must be set when the match starts. Otherwise the duration is measured
		// from an unrelated tick count.
		System.TimeSpan duration = new System.TimeSpan (System.DateTime.UtcNow.Ticks - Singleton<GlobalData>.Instance.saga_start_tick);
		
		Dictionary<string, object> data = new Dictionary<string, object>();
		Dictionary<string, object> global_parameters = new Dictionary<string, object>();

		global_parameters.Add("user_id", Singleton<UserManager>.Instance.LocalUser.ID.ToString());
		global_parameters.Add("session_id", MonoSingleton<Authenticator>.Instance_noneCreate.IntantGUIDKey);
		
		Dictionary<string, object> eventData = new Dictionary<string, object>();
		Dictionary<string, object> event_params = new Dictionary<string, object>();
		event_params.Add("result", result);
		event_params.Add("is_cleared", Singleton<GlobalData>.Instance.GetSagaFirstClear());
		event_params.Add("continue_count", saga_continue_count);
		event_params.Add("nullify_wind_count", saga_nullify_wind_count);
		event_params.Add("bring_target_closer_count", saga_bring_target_closer_count);
		event_params.Add("bow_id", bowItem.TableID.ToString());
		event_params.Add("bow_amount", bowItem.DurablePoint);
		event_params.Add("arrow_id", arrowItem.TableID.ToString());
		event_params.Add("arrow_amount", arrowItem.DurablePoint);
		event_params.Add("crosshair_id", crosshairItem.TableID.ToString());
		event_params.Add("gear_id", armItem.TableID.ToString());
		// The cast truncates, so 95.7 seconds is reported as 95.
		event_params.Add("match_duration", (int)duration.TotalSeconds );
		event_params.Add("tier", Singleton<GlobalData>.Instance.selected_stage_index.ToString());
		event_params.Add("points", points);
		event_params.Add("end_reason", end_reason);
		event_params.Add("wallet_heart", stamina );
		
		// The single event is wrapped in an array under "challenge_match", giving the shape events
		// → challenge_match → [params].
		JsonArray array = new JsonArray();
		array.Add(event_params);
		eventData.Add ("challenge_match", array);

		data.Add("global_parameters", global_parameters);
		data.Add("events", eventData);

		MonoSingleton<WWWManager>.Instance.RequestUpdateSagaLog (data);
	}

	/// <summary>
	/// Resets only the three counters. The stored disconnect grade, points and flag are left alone.
	/// </summary>
	public void ClearSagaData()
	{
		saga_continue_count = 0;
		saga_nullify_wind_count = 0;
		saga_bring_target_closer_count = 0;
	}

	public void AddSagaContinueCount()
	{
		++ saga_continue_count;
	}

	/// <summary>
	/// Read-only view of the continue count, for callers that decide on a continue within the
	/// current match.
	/// </summary>
	public int GetContinueCount()
	{
		return saga_continue_count;
	}

	public void AddNulifyWindCount()
	{
		++saga_nullify_wind_count;
	}
	
	public void AddBringTargetCloserCount()
	{
		++saga_bring_target_closer_count;
	}
	

	public void EventLostHeart()
	{
		if( VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsNetPlay() == false )
		{
			return;
		}

		Dictionary<string, object> data = new Dictionary<string, object>();
		Dictionary<string, object> global_parameters = new Dictionary<string, object>();
		
		global_parameters.Add("user_id", Singleton<UserManager>.Instance.LocalUser.ID.ToString());
		global_parameters.Add("session_id", MonoSingleton<Authenticator>.Instance_noneCreate.IntantGUIDKey);
		
		Dictionary<string, object> eventData = new Dictionary<string, object>();
		Dictionary<string, object> flow1 = new Dictionary<string, object>();
		flow1.Add("currency_movement", "spent");
		flow1.Add("currency_name", "heart");
		flow1.Add("context", "lost_challenge");
		// Each call records exactly one heart, so a replayed losing match reports another heart
		// spent.
		flow1.Add("currency_amount", 1 );
		flow1.Add("purchase_spot", "ingame");		
		flow1.Add("level", Singleton<UserManager>.Instance.LocalUser.playerData.Level);
		
		JsonArray flow1Array = new JsonArray();
		flow1Array.Add(flow1);
		eventData.Add ("currency_flow", flow1Array);
		
		data.Add("global_parameters", global_parameters);
		data.Add("events", eventData);
		
		MonoSingleton<WWWManager>.Instance.RequestUpdateSagaLog (data);
	}

	/// <summary>
	/// Stores only the latest disconnected result. A second disconnect overwrites the first.
	/// </summary>
	void SetSagaDisconnected(CommonDefines.ScoreGrade grade,int points)
	{
		saga_grade = grade;
		saga_points = points;
		saga_delay_request = true;
	}

	/// <summary>
	/// Call this after a disconnect to send that match's end log again. If net play is off at that
	/// moment, nothing is sent, but the flag is still cleared.
	/// </summary>
	public void DelaySagaDisConnected()
	{
		if( saga_delay_request )
		{
			// EventSagaEnd with left and disconnect set calls SetSagaDisconnected again and
			// re-arms the flag, so the following clear is what keeps the replay from repeating.
			EventSagaEnd(saga_grade,saga_points,true,true);
			// A replay sends only once.
			saga_delay_request = false;
		}
	}
	
}
