/*
 * Holds one player's profile, histories and items. GetEmptyData returns an instance with every
 * field non-null, while Clear sets them all to null. ID reads playerData, so it needs data that
 * has not been cleared.
 */
using UnityEngine;
using System.Collections.Generic;

public class UserData
{
    public Player playerData;
    public List<PlayHistory> Histories;
    public List <SingleHistory> SingleHistories;
    public List<GameItem> Items;

    public long ID { get { return playerData.SessionID; } }

    public static UserData GetEmptyData()
    {
        UserData player = new UserData();
        player.playerData = new Player();
        player.Histories = new List<PlayHistory>();
        player.SingleHistories = new List<SingleHistory>();
        player.Items = new List<GameItem>();
        return player;
    }

    public void Clear()
    {
        playerData = null;
        Histories = null;
        SingleHistories = null;
        if (Items != null)
        {
            Items.Clear();
            Items = null;
        }
    }
}
