/*
 * One target slot of the stage intro. SetData loads a target icon and writes its score text.
 * SetTargetEmpty toggles the empty marker and always blanks the score.
 */
using UnityEngine;

public class UIObjectTargetScore : MonoBehaviour
{
	#region Member variables

	[SerializeField]
	private AssetImageLoader loaderTargetIcons;
	[SerializeField]
	private UILabel	labelTargets;

	[SerializeField]
	private GameObject objTargetEmpty;

	#endregion

	#region Unity client methods

	void Awake ()
	{
	
	}

	public void SetData( string resourcesName, string point )
	{
		// The previous icon and text are cleared before the new ones are loaded.
		this.loaderTargetIcons.Clear();

		labelTargets.text = string.Empty;

		// 타겟 이미지 교체.
		this.loaderTargetIcons.SetUIImage( ResourceManager.ObjType.TargetIcon, resourcesName, 2 );

		// 타겟 점수 세팅
		labelTargets.text = string.Format( "{0}", point );
	}

	public void SetTargetEmpty( bool enabled )
	{
		this.objTargetEmpty.SetActive( enabled );
		this.labelTargets.text = string.Empty;
	}

	#endregion
}
