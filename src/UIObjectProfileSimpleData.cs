/*
 * Shows a short profile line: a level label and an ID label that stays empty when the player has
 * no FB user ID.
 */
using UnityEngine;
using MIMEDOR.Client.Lobby.UI;

public class UIObjectProfileSimpleData : UIObjectProfileBase
{
    #region Variable
    [SerializeField] UILabel labelFacebookID;
    [SerializeField] UILabel labelLv;
    #endregion

    #region Public Method
    public override void SetData(UserData data)
    {
        base.SetData(data);

        // Neither label is null-checked here, so both must be assigned in the prefab.
        if (string.IsNullOrEmpty(data.playerData.FBUserID))
        {
            labelFacebookID.text = string.Empty;
        }
        else
        {
            labelFacebookID.text = System.Convert.ToString(data.playerData.SessionID);
        }

        labelLv.text = string.Format("{0}", data.playerData.Level);
    }
    public override void Clear()
    {
        base.Clear();
    }
    #endregion
}
