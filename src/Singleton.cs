/// <summary>
/// Plain C# singleton: Instance creates the one instance on first use, Instance_noneCreate gives
/// it only if it already exists (null otherwise).
/// </summary>
public class Singleton<T> where T : class, new()
{
    //--------------------------------------------------------------------
    static private T _instance = null;

    #region public static methods

    static public T Instance
    {
        get
        {
            if (_instance == null)
                _instance = new T();
            return _instance;
        }
    }

    static public T Instance_noneCreate
    {
        get
        {
            return _instance;
        }
    }
    #endregion // end of public static methods
}
