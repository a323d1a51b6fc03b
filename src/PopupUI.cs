using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds the scene's panels by GameObject name, shown or hidden, and keeps the touch defence: a
/// blocking top popup shown while any reason for it (a packet, a purchase, the connection...) is
/// pending.
/// </summary>
public class PopupUI : Singleton<PopupUI>
{
    public enum TOUCH_DEFENCE_TYPE
    {
        ALL,
        CONNECTION,
        INAPP,
        MANUAL,
        PACKET,
    }

    // The blocker's GameObject name, and its sort value among the top popups (1 leaves Escape
    // to the popups under it).
    private const string TOUCH_DEFENCE_PANEL = "PanelTouchDefence";
    private const int TOUCH_DEFENCE_DEPTH = 1;

    private Dictionary<string, UIPopupPanel> m_dicPanels = new Dictionary<string, UIPopupPanel>();
    private HashSet<TOUCH_DEFENCE_TYPE> m_touchDefences = new HashSet<TOUCH_DEFENCE_TYPE>();

    public T GetPanel<T>(string name) where T : UIPopupPanel
    {
        return GetPanel(name) as T;
    }

    /// <summary>
    /// Searches every object under the loaded scenes' roots, inactive ones included; null when no
    /// panel has that name.
    /// </summary>
    public UIPopupPanel GetPanel(string name)
    {
        UIPopupPanel panel;
        if (m_dicPanels.TryGetValue(name, out panel) && panel != null)
        {
            return panel;
        }

        HashSet<Transform> roots = new HashSet<Transform>();
        foreach (Transform trans in Object.FindObjectsOfType<Transform>())
        {
            if (!roots.Add(trans.root)) continue;

            foreach (UIPopupPanel found in trans.root.GetComponentsInChildren<UIPopupPanel>(true))
            {
                if (found.name == name)
                {
                    m_dicPanels[name] = found;
                    return found;
                }
            }
        }
        return null;
    }

    public void PlayTouchDefence(TOUCH_DEFENCE_TYPE type)
    {
        m_touchDefences.Add(type);
        RestoreTouchDefence();
    }

    public void StopTouchDefence(TOUCH_DEFENCE_TYPE type)
    {
        if (type == TOUCH_DEFENCE_TYPE.ALL)
        {
            m_touchDefences.Clear();
        }
        else
        {
            m_touchDefences.Remove(type);
        }

        if (m_touchDefences.Count == 0)
        {
            UIPopupPanel panel = GetPanel(TOUCH_DEFENCE_PANEL);
            if (panel != null)
            {
                panel.OutNow();
            }
        }
    }

    // Shows the blocker again while a defence is pending, e.g. after a phase change closed every
    // popup.
    public void RestoreTouchDefence()
    {
        if (m_touchDefences.Count == 0) return;

        UIPopupPanel panel = GetPanel(TOUCH_DEFENCE_PANEL);
        if (panel != null)
        {
            UIPopupPanelManager.PlayTopPopup(panel, TOUCH_DEFENCE_DEPTH);
        }
    }

    // The connection is slow or lost: touches wait until it answers again.
    public void NetworkOffline()
    {
        PlayTouchDefence(TOUCH_DEFENCE_TYPE.CONNECTION);
    }

    public void NetworkOnline()
    {
        StopTouchDefence(TOUCH_DEFENCE_TYPE.CONNECTION);
    }

    public void Clear()
    {
        StopTouchDefence(TOUCH_DEFENCE_TYPE.ALL);
        m_dicPanels.Clear();
    }
}
