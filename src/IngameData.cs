/// <summary>
/// Converts a table row into the rule, team, round, arrow and time limits for one match. It has
/// three overloads: one for PvP stages, one for challenges and one for saga challenges. The PvP
/// overload copies its limits from the row and picks the rule type. The two challenge overloads set
/// one team and map a single constraint to either a round time or an arrow count.
/// </summary>
public class IngameData
{
	/// <summary>
	/// pvp 방식.
	/// </summary>
	public CommonDefines.PlayRules rule_type;

	/// <summary>
	/// 최대 라운드.
	/// </summary>
	public int max_round;
	/// <summary>
	/// 최대 팀수.
	/// </summary>
	public int max_team;
	/// <summary>
	/// 한턴에 화살 몇개 던질 수 있는지. 1 or 2. 값이 0이면 제한이 없다.
	/// </summary>
	public int fire_per_turn;

	/// <summary>
	/// max 턴 시간
	/// </summary>
	public int turn_time;
	/// <summary>
	/// max 라운드 시간
	/// </summary>
	public int round_time;

	public CommonDefines.TutorialType tuto_type;


#region static func

	public static IngameData GetData(TableHeader.TableHeader_PvPStageInfo data)
	{
		var rst = new IngameData {
			max_round = data.SetCount,
			max_team = 2,
			fire_per_turn = data.RoundArrowCount,
			turn_time = data.TurnTimeoutSec,
			round_time = data.RoundTimeoutSec,
			tuto_type = CommonDefines.TutorialType.None
		};

		// Only the Bingo rule and a concurrent ScoreCount get their own mode. Every other row
		// plays as MatchPoints.
		switch(data.RuleType) {
			case TableHeader.Enum_PlayRuleType.Bingo:
				rst.rule_type = CommonDefines.PlayRules.Bingo;
				break;
			case TableHeader.Enum_PlayRuleType.ScoreCount:
				// In a ScoreCount row, the turn type decides the mode: Concurrent gives
				// ShootingRace, and any other turn type gives MatchPoints.
				if(data.TurnType == TableHeader.Enum_TurnType.Concurrent) {
					rst.rule_type = CommonDefines.PlayRules.ShootingRace;
				} else {
					rst.rule_type = CommonDefines.PlayRules.MatchPoints;
				}
				break;
			default:
				rst.rule_type = CommonDefines.PlayRules.MatchPoints;
				break;
		}

		return rst;
	}

	public static IngameData GetData(TableHeader.TableHeader_ChallengeData data)
	{
		int rt = 0;
		int arrow = 0;

		// Only one limit is filled in. For example, Count with a value of 5 gives fire_per_turn 5
		// and round_time 0, and Time with 60 gives round_time 60 and fire_per_turn 0. Any other
		// constraint type leaves both limits at 0.
		if (data.ConstraintType == TableHeader.Enum_ConstraintType.Time) {
			rt = data.ConstraintValue;
		} else if (data.ConstraintType == TableHeader.Enum_ConstraintType.Count) {
			arrow = data.ConstraintValue;
		}
		var rst = new IngameData {
			max_round = 0,
			max_team = 1,
			fire_per_turn = arrow,
			turn_time = 0,
			round_time = rt,
			rule_type = CommonDefines.PlayRules.Stage,
			tuto_type = CommonDefines.TutorialType.None
		};
		return rst;
	}

	public static IngameData GetData(TableHeader.TableHeader_ChallengeSagaData data)
	{
		int rt = 0;
		int arrow = 0;

		// Uses the same constraint mapping as the challenge overload. The only difference is that
		// the rule is set to Saga.
		if (data.ConstraintType == TableHeader.Enum_ConstraintType.Time) {
			rt = data.ConstraintValue;
		} else if (data.ConstraintType == TableHeader.Enum_ConstraintType.Count) {
			arrow = data.ConstraintValue;
		}
		var rst = new IngameData {
			max_round = 0,
			max_team = 1,
			fire_per_turn = arrow,
			turn_time = 0,
			round_time = rt,
			rule_type = CommonDefines.PlayRules.Saga,
			tuto_type = CommonDefines.TutorialType.None
		};
		return rst;
	}

#endregion
}
