/// <summary>
/// Plain C# singleton: Instance creates the one object on first use, Instance_noneCreate returns
/// it only if it already exists.
/// </summary>
public class Singleton<T> where T : class, new()
{
    static private T _instance = null;

    static public T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new T();
            }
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
};
