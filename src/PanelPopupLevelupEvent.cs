/*
 * Writes the local player's current level into labelLevel when LevelUp runs.
 */
using UnityEngine;

public class PanelPopupLevelupEvent : MonoBehaviour
{
    [SerializeField] private UILabel labelLevel;

    private void LevelUp()
    {
        labelLevel.text = Singleton<UserManager>.Instance.LocalUser.playerData.Level.ToString();
    }

}
