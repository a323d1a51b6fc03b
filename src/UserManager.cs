/*
 * Holds the local and rival UserData plus the local emoticon send count and rival block flag. The
 * LocalUser and RivalUser properties create empty data on first read, while the lookup and turn
 * methods read the fields directly and never create users. Clear drops the rival and resets
 * emoticon state; ClearAll does the same and also drops the local user. Turn order follows
 * ascending TeamIndex.
 */
using System.Collections.Generic;

public class UserManager : Singleton<UserManager>
{
    private UserData m_localUser;
    public UserData LocalUser
    {
        get
        {
            if (m_localUser == null)
            {
                m_localUser = UserData.GetEmptyData();
            }

            return m_localUser;
        }
    }

    private UserData m_rivalUser;
    public UserData RivalUser
    {
        get
        {
            if (m_rivalUser == null)
            {
                m_rivalUser = UserData.GetEmptyData();
            }

            return m_rivalUser;
        }
    }
    
    /// <summary>
    /// Counts local emoticon sends in GetEmotionState, capped at 20, and is reset to zero by Init
    /// and Clear.
    /// </summary>
    private int m_nEmoticonSendCount;

    private bool m_bIsEmoticonBlock;
    public bool IsBlockedEmoticon
    {
        get { return m_bIsEmoticonBlock; }
        set { m_bIsEmoticonBlock = value; }
    }

	public void Init()
	{
        m_nEmoticonSendCount = 0;
        m_bIsEmoticonBlock = false;
	}

    public UserData GetUserData(long id)
	{
        // Reads the field directly rather than LocalUser, so calling this before LocalUser was
        // ever read does not create an empty user.
        if (m_localUser != null && m_localUser.ID == id) return m_localUser;
        if (m_rivalUser != null && m_rivalUser.ID == id) return m_rivalUser;

        return null;
	}

    public Player GetPlayerData(long id)
    {
        if (m_localUser != null && m_localUser.ID == id) return m_localUser.playerData;
        if (m_rivalUser != null && m_rivalUser.ID == id) return m_rivalUser.playerData;

        return null;
    } 

    /// <summary>
    /// A null player is treated as not local.
    /// </summary>
    public bool IsLocalPlayer(Player player)
    {
        if (player == null) { return false; }
        return IsLocalPlayer(player.SessionID);
    }

    public bool IsLocalPlayer(long id)
    {
        if (m_localUser == null) { return false; }
        return m_localUser.ID == id;
    }

    /// <summary>
    /// Without a rival this returns the local user, which may be null. The lower TeamIndex goes
    /// first, and equal indices pick the rival; for example, local 1 and rival 0 returns the rival.
    /// </summary>
    public UserData GetFirstTurnUser()
    {
        if (m_rivalUser == null) return m_localUser;

        return (m_localUser.playerData.TeamIndex < m_rivalUser.playerData.TeamIndex) 
            ? m_localUser : m_rivalUser;
    }

    /// <summary>
    /// The comparison is by reference, so any argument other than the local instance, including
    /// null, yields the local user.
    /// </summary>
    public UserData GetOtherUser(UserData player)
    {
        if (m_rivalUser == null) { return m_localUser; }
        return (m_localUser == player) ? m_rivalUser : m_localUser;
    }

	/// <summary>
	/// A null or unknown player counts as not local, so the local player's data is returned for it.
	/// </summary>
	public Player GetOtherPlayer(Player player)
	{
		if (IsLocalPlayer(player) == true)
		{
            if (m_rivalUser != null)
            {
                return m_rivalUser.playerData;
            }
		}
		else
		{
            if (m_localUser != null)
            {
                return m_localUser.playerData;
            }
		}
        return null;
	}

    /// <summary>
    /// Clear runs first to reset emoticon state and drop the rival; the local user is then released
    /// as well.
    /// </summary>
    public void ClearAll()
    {
        Clear();
        
        if (m_localUser != null)
        {
            m_localUser.Clear();
            m_localUser = null;
        }
    }
    
    public void Clear()
    {
        ClearGameInfos();

        m_nEmoticonSendCount = 0;
        m_bIsEmoticonBlock = false;

        if (m_rivalUser != null)
        {
            m_rivalUser.Clear();
            m_rivalUser = null;
        }
    }

    /// <summary>
    /// Keeps both users and only clears their per-game play information.
    /// </summary>
    public void ClearGameInfos()
    {
        if (m_localUser != null)
        {
            m_localUser.playerData.ClearPlayInfos();
        }

        if (m_rivalUser != null)
        {
            m_rivalUser.playerData.ClearPlayInfos();
        }
    }

    /// <summary>
    /// Sorted by ascending TeamIndex, the same rule that GetFirstTurnUser uses to pick the first
    /// turn.
    /// </summary>
    public List<Player> GetIngamePlayers()
    {
        List<Player> players = new List<Player>();

        if (m_localUser != null) players.Add(m_localUser.playerData);
        if (m_rivalUser != null) players.Add(m_rivalUser.playerData);

        players.Sort((Player left, Player right) =>
        {
            int leftTeamIndex = left.TeamIndex;
            int rightTeamIndex = right.TeamIndex;

            return leftTeamIndex.CompareTo(rightTeamIndex);
        });

        return players;
    }
    
    /// <summary>
    /// A null pack is ignored, and each side receives its own number list.
    /// </summary>
    public void UpdateMatchInfo(NetworkCommon.Pack_MatchInfo data)
    {
        if(data == null )
            return;

        if (m_localUser != null)
        {
            m_localUser.playerData.AddRandomData(data.myNumList);
        }

        if (m_rivalUser != null)
        {
            m_rivalUser.playerData.AddRandomData(data.competitorNumList);
        }
    }

    public bool IsAvailableSendEmoticon()
    {
        return (m_nEmoticonSendCount < 20) ? true : false;
    }

    /// <summary>
    /// A query for the local player also counts a send. After 20 counted sends the count stays at
    /// 20 and every further query returns Limit. For the rival, the result is Blocked when blocking
    /// is on and Normal otherwise.
    /// </summary>
    public CommonDefines.EmoticonStateType GetEmotionState(long srl)
    {
        CommonDefines.EmoticonStateType state = CommonDefines.EmoticonStateType.Normal;

        if (IsLocalPlayer(srl))
        {
            if (IsAvailableSendEmoticon() == true)
            {
                ++m_nEmoticonSendCount;
            }
            else
            {
                state = CommonDefines.EmoticonStateType.Limit;
            }
        }
        else
        {
            if (IsBlockedEmoticon == true)
            {
                state = CommonDefines.EmoticonStateType.Blocked;
            }
        }

        return state;
    }
}
