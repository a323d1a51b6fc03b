/*
 * Fills the stage intro panel from a challenge row and its field row. It shows the stage id, a
 * localized mission text built from the clear and constraint values, up to five target icons with
 * scores, and localized distance and wind texts. The two SetData overloads do the same work for
 * regular and saga challenge rows.
 */
using UnityEngine;
using System;
using I2.Loc;

public class UIObjectStageIntro : MonoBehaviour
{
	#region Member variables

	[SerializeField]
	private UILabel	labelStage;
	[SerializeField]
	private UILabel	labelMissionDesc;
	[SerializeField]
	private UILabel	labelDistance;
	[SerializeField]
	private UILabel	labelWind;

	[SerializeField]
	private UIObjectTargetScore[] scriptTargetScore;

	#endregion

	void Awake()
	{
	}

	private void Clear()
	{
	}

	#region Custom methods

	public void SetData( TableHeader.TableHeader_ChallengeData challenge_data, TableHeader.TableHeader_FieldData field_data )
	{
		this.labelStage.text = string.Format( "{0}", challenge_data.ID );
		// The translated term is a format string: {0} takes ClearConditionValue1 and {1} takes
		// ConstraintValue.
		this.labelMissionDesc.text = string.Format( LocalizationManager.GetTermTranslation(challenge_data.ClearDesc), challenge_data.ClearConditionValue1, challenge_data.ConstraintValue );

		// StageImageAssetID holds comma-separated icon/score pairs. For example, "a,100,b,50"
		// fills two slots and marks slots 2 to 4 empty. An odd trailing entry is dropped by the
		// integer division.
		var img_list = challenge_data.StageImageAssetID.Split(',');
		var max_cnt = img_list.Length / 2;

		// The loop count is fixed at five, so scriptTargetScore needs at least five entries, and
		// pairs beyond the fifth are not shown.
		for( int i = 0, max_i = 5; i < max_i; ++i )
		{
			if( i < max_cnt )
			{
				this.scriptTargetScore[i].SetTargetEmpty( false );
				this.scriptTargetScore[i].SetData( ResourceManager.GetTargetTypeIconName( img_list[ i * 2  ] ), img_list[ (i * 2) + 1 ] );
			}
			else
			{
				this.scriptTargetScore[i].SetTargetEmpty( true );
			}
		}

		this.labelDistance.text = LocalizationManager.GetTermTranslation( field_data.TargetMovingStageDesc );
		this.labelWind.text = LocalizationManager.GetTermTranslation( field_data.WindPowerStageDesc );
	}

    /// Saga Challenge
    public void SetData( TableHeader.TableHeader_ChallengeSagaData challenge_data, TableHeader.TableHeader_FieldData field_data )
    {
        this.labelStage.text = string.Format( "{0}", challenge_data.ID );
        this.labelMissionDesc.text = string.Format( LocalizationManager.GetTermTranslation(challenge_data.ClearDesc), challenge_data.ClearConditionValue1, challenge_data.ConstraintValue );

        // Same pair parsing and five-slot fill as the regular overload.
        var img_list = challenge_data.StageImageAssetID.Split(',');
        var max_cnt = img_list.Length / 2;

        for( int i = 0, max_i = 5; i < max_i; ++i )
        {
            if( i < max_cnt )
            {
                this.scriptTargetScore[i].SetTargetEmpty( false );
                this.scriptTargetScore[i].SetData( ResourceManager.GetTargetTypeIconName( img_list[ i * 2  ] ), img_list[ (i * 2) + 1 ] );
            }
            else
            {
                this.scriptTargetScore[i].SetTargetEmpty( true );
            }
        }

        this.labelDistance.text = LocalizationManager.GetTermTranslation( field_data.TargetMovingStageDesc );
        this.labelWind.text = LocalizationManager.GetTermTranslation( field_data.WindPowerStageDesc );
    }


    /// <summary>
    /// Prefixes "UI/" to a panel name, for example "Intro" becomes "UI/Intro".
    /// </summary>
    private string MakeResourcesPath( string panelName )
	{
		return "UI/" + panelName;
	}

	private void PlayEvent()
	{

	}
	#endregion
}
