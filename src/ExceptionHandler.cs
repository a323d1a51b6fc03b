/// <summary>
/// Crash handling: the crash reports the engine kept from earlier runs go to the crash log.
/// </summary>
public class ExceptionHandler : MonoSingleton<ExceptionHandler>
{
    public void CrashReport_IOS()
    {
        MonoSingleton<Crashes>.Instance.Log();
    }
};
