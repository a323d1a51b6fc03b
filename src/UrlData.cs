using System.Collections.Generic;
using System;

public class UrlData
{
	public static int ActiveServerIndex = int.MaxValue;

    static bool m_toReviewServer = false;
    /// <summary>
    /// 리뷰서버로 변경
    /// </summary>
    /// <param name="to_review"></param>
    public static void SetReviewServer(bool to_review)
    {
        m_toReviewServer = to_review;
    }

	public enum ServerType
	{
		DEV,
		twohogi,
		BP_QA,
		MC_QA,
		REVIEW,
		LIVE,
		MAX,
	}

	/// <summary>
	/// 서버이름으로 URL Index를 받아온다.
	/// </summary>
	/// <param name="server_name"></param>
	/// <returns></returns>
	static ServerType GetServerType(string server_name)
	{
		ServerType retType = ServerType.MAX;
		if( string.IsNullOrEmpty( server_name ) )
		{
			if( m_toReviewServer ){ 
				retType = ServerType.REVIEW;
			}
			else{
				retType = ServerType.LIVE;
			}
		}
		else
		{
			for( int i=0; i<(int)ServerType.MAX; ++i )
			{
				var type = (ServerType)i;
				if( server_name == type.ToString() )
				{
					return type;
				}
			}
		}

		return retType;
	}

    public static string GetCheckReviewUrl()
    {
        string url = string.Empty;

#if UNITY_ANDROID
        url = "http://api.game.example:60000/client_aos.html";
#else
        url = "http://api.game.example:60000/client_ios.html";
#endif

        return url;
    }

	public static string VServerURL( KeyValuePair<string, int> selected_server )
	{
		ServerType retType = GetServerType(selected_server.Key);
		if( retType == ServerType.MAX )
		{
			ActiveServerIndex = selected_server.Value;
			return selected_server.Key;
		}

        string serverUrl = string.Empty;
		Random rnd = new System.Random();
		int random = rnd.Next();
        switch (retType)
        {
		case ServerType.twohogi:
    		    serverUrl = string.Format("https://s3.amazonaws.com/cdn.game.example/twohogi_ConInfo.txt?p={0}", random);
			break;
		case ServerType.BP_QA:
    		    serverUrl = string.Format("https://s3.amazonaws.com/cdn.game.example/qa_ConInfo.txt?p={0}", random);
			break;
		case ServerType.MC_QA:
    		    serverUrl = string.Format("https://s3.amazonaws.com/cdn.game.example/publisher_ConInfo.txt?p={0}", random);
			break;
		case ServerType.REVIEW:
    		    serverUrl = string.Format("https://s3.amazonaws.com/cdn.game.example/review_ConInfo.txt?p={0}", random);
			break;
		case ServerType.LIVE:
    		    serverUrl = string.Format("https://s3.amazonaws.com/cdn.game.example/release_ConInfo.txt?p={0}", random);
			break;
		default:
    		    serverUrl = string.Format("https://s3.amazonaws.com/cdn.game.example/dev_ConInfo.txt?p={0}", random);
			break;
        }
		ActiveServerIndex = (int)retType;
        return serverUrl;
    }

    public static string GetLocalVersionUrl()
    {
        string url = string.Empty;
        if (m_toReviewServer)
        {
            url = "http://apitest.game.example:60003/version.html";
        }
        else
        {
            url = "http://api.game.example:60000/version.html";
        }

        return url;
    }

    public static string GetGCMUrl()
    {
        string url = string.Empty;
        if(m_toReviewServer)
        {
            url = "http://apitest.game.example:20003/pushReg.aspx";
        }
        else
        {
            url = "http://api.game.example:20000/pushReg.aspx";
        }

        return url;
    }

    public static string GetSagaServer()
    {
        string url = string.Empty;
        if (m_toReviewServer)
        {
            url = "http://sagatest.game.example:20003/";
        }
        else
        {
            url = "http://saga.game.example:20000/";
        }

        return url;
    }
    
    public static string GetExceptionServer()
    {
        string url = string.Empty;
        if (m_toReviewServer)
        {
            url = "http://apitest.game.example:60003/CrashLog.aspx";
        }
        else
        {
            url = "http://api.game.example:60000/CrashLog.aspx";
        }

        return url;
    }
}
