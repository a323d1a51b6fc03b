/*
 * Base for game phases that live as components: entering stores the phase left behind, runs the
 * OnEnter hook and then shows the object, while leaving hides it, drops the stored phase and then
 * runs OnLeave. Network state events pass through DispatchNetEvent to OnNetEvent, whose default
 * reaction to Disconnected is a full reset back to the first scene.
 */
using UnityEngine;
using NetworkCommon;

public abstract class BasePhase : MonoBehaviour {
    protected BasePhase past_phase { get; private set; }

    public void EntryPhase(BasePhase past, object arg = null) {
        past_phase = past;
        OnEnter(arg);
        SetActivate(true);
    }

    public void LeavePhase(CommonDefines.Phase next) {
        SetActivate(false);
        past_phase = null;
        OnLeave(next);
    }

    public void DispatchNetEvent(object sender, NetworkStateEventArgs arg) {
        OnNetEvent(sender, arg);
    }

    public virtual void SetActivate(bool active) {
        gameObject.SetActive(active);
    }

    public void Initialize() {
        OnInit();
    }

    protected virtual void OnInit()
    { }

    protected virtual void OnEnter(object arg)
    { }

    protected virtual void OnLeave(CommonDefines.Phase next_phase)
    { }

    protected virtual void OnNetEvent(object sender, NetworkStateEventArgs arg) {
        switch (arg.NetState) {
            case NetworkLibrary.NetState.Disconnected:
                ResetApplication();
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Steps run in a set order: coroutines and the connection stop before user and global data are
    /// cleared, the language reverts only when the localization singleton exists, and in-game
    /// assets are released after scene index 1 starts loading.
    /// </summary>
    public static void ResetApplication() {
        StaticCoroutine.Instance.StopAllStaticCoroutine();

        Singleton<NetworkCommon.NetworkManager>.Instance.Disconnect();

        Singleton<GlobalData>.Instance.ResetToTitle();
        Singleton<UserManager>.Instance.Clear();

        CommonBundleLoader.Clear();

        if (MonoSingleton<I2Localization>.Instance_noneCreate != null) {
            I2.Loc.LocalizationManager.CurrentLanguageCode = "ko";
        }

        MonoSingleton<Timer>.Instance.ClearAll();
        Application.LoadLevel(1);

        MonoSingleton<ResourceManager>.Instance.ClearIngameAssets();
    }
}
