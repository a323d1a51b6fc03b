/*
 * Shows popups in numbered levels. Each level index owns a current main panel, a queue of waiting
 * panel sets and a list of the panel and depth pairs shown on it, and AddPopupLayer grows those
 * three lists together. PlayPopup overloads raise the level, while Play overloads open on the
 * current level or wait in its queue. Every LateUpdate, a main panel that is going out or is
 * inactive is cleared, and then the next queued set opens or the level drops. Depth is the level
 * times oneLevelDepth plus a sub-panel offset. Top popups sit in their own list, with depths above
 * the current level.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIPopupPanelManager : MonoBehaviour
{
	// 가장 처음에 열려진 Popup의 Depth가 10 ~ 20 이니까 scene에 있드 Popup보다는 위ㅜ.이다
	public int oneLevelDepth = 100;

	// 한 계층에 여러개의 popup을 출력하지 않기 때문에 매개변수로 담고 있는 구조체를 사라지게하기위해 사용
	private class UIPopupPanelSet
	{
		public UIPopupPanel mainPanel;
		public UIPopupPanel[] subPanels;
		/// <summary>
		/// When set, opening the set force-hides every panel on the lower levels.
		/// </summary>
		public bool isHidePrev;
	}

	// 계층별 popup을 담고 있는 queue
	private List<System.Collections.Generic.Queue<UIPopupPanelSet>> m_listPopup = new List<System.Collections.Generic.Queue<UIPopupPanelSet>>();

	// 계층별 popup을 담고 있는 list
	private List<List<KeyValuePair<UIPopupPanel, int>>> m_listLevelPopups = new List<List<KeyValuePair<UIPopupPanel, int>>>();

	// 계층별 최상위 popup를 담고 있는 list
	private List<UIPopupPanel> m_currentPopup = new List<UIPopupPanel>();

	// 제거할 popup list
	private List<KeyValuePair<UIPopupPanel, int>> m_removePopups = new List<KeyValuePair<UIPopupPanel, int>>();

	/// <summary>
	/// Makes Awake's setup run only once, because Instance may also call Awake by hand.
	/// </summary>
	private bool m_isAwake = false;
	/// <summary>
	/// The index into the three per-level lists. Level 0 is the base, and LevelDown never goes
	/// below it.
	/// </summary>
	private int m_iCurrentLevel = 0;

	// 최상위 popup에 대한 정보를 담고 있는 리스트
	private List<KeyValuePair<UIPopupPanel, int>> m_listTopPopup = new List<KeyValuePair<UIPopupPanel, int>>();

#region Property
	private bool _IsProcessed
	{
		get
		{
			// True only at level 0 with no main panel and an empty queue.
			return m_iCurrentLevel == 0 && CurrentPopupPanel == null && PopupQueue.Count == 0;
		}
	}

	private UIPopupPanel CurrentPopupPanel
	{
		get
		{
			// Assumes the current level's layer exists. LevelUp adds it when needed.
			return m_currentPopup[m_iCurrentLevel];
		}
		set
		{
			m_currentPopup[m_iCurrentLevel] = value;
		}
	}

	// 현재 계층에 열려져있는 popup에 대한 정보를 담고 있는 리스트
	private List<KeyValuePair<UIPopupPanel, int>> CurrentLevelPopups
	{
		get
		{
			return m_listLevelPopups[m_iCurrentLevel];
		}
	}

	// 현재 계층에 이벤트가 발생할 때 열려있는 popup
	private Queue<UIPopupPanelSet> PopupQueue
	{
		get
		{
			return m_listPopup[m_iCurrentLevel];
		}
	}

	public static int CurrentLevel
	{
		get
		{
			return Instance.m_iCurrentLevel;
		}
	}

	// 모든 팝업이 정리되었나
	public static bool IsProcessed
	{
		get
		{
			return Instance._IsProcessed;
		}
	}

	// 현재 레벨의 제일 상위에 있는 팝업
	public static UIPopupPanel CurrentMainPopupPanel
	{
		get
		{
			return Instance.CurrentPopupPanel;
		}
	}
#endregion

#region Public Static Method
	/// <summary>
	/// Play overloads stay on the current level. If a main panel is already showing there, the set
	/// waits in that level's queue.
	/// </summary>
	public static void Play(UIPopupPanel popupPanel)
	{
		Instance.PlayPopup(popupPanel, null, false, false);
	}

	public static void Play(UIPopupPanel popupPanel, UIPopupPanel[] subPanels)
	{
		Instance.PlayPopup(popupPanel, subPanels, false, false);
	}

	// TOP 팝업 추가 
	public static void PlayTopPopup(UIPopupPanel popupPanel, int depth_value)
	{
		// Find returns a default pair when the panel is absent, so only new panels are added. A
		// panel already listed keeps its first value.
		KeyValuePair<UIPopupPanel, int> pair = Instance.m_listTopPopup.Find((KeyValuePair<UIPopupPanel, int> r) =>
				popupPanel == r.Key);

		if (pair.Equals(default(KeyValuePair<UIPopupPanel, int>)))
			Instance.m_listTopPopup.Add(new KeyValuePair<UIPopupPanel, int>(popupPanel, depth_value));

		// The value is only a sort key. The real depth is (current level + 1 + index) ×
		// oneLevelDepth, so at level 1 two top popups get 200 and 300.
		Instance.RebuildTopPanelsDepth(popupPanel);
	}

	/// <summary>
	/// PlayPopup overloads open on a new level above the current one.
	/// </summary>
	public static void PlayPopup(UIPopupPanel popupPanel)
	{
		Instance.PlayPopup(popupPanel, null, true, false);
	}

	public static void PlayPopup(UIPopupPanel popupPanel, bool hide_prev)
	{
		Instance.PlayPopup(popupPanel, null, true, hide_prev);
	}

	public static void PlayPopup(UIPopupPanel popupPanel, UIPopupPanel[] subPanels)
	{
		Instance.PlayPopup(popupPanel, subPanels, true, false);
	}

	public static void PlayPopup(UIPopupPanel popupPanel, UIPopupPanel[] subPanels, bool hide_prev)
	{
		Instance.PlayPopup(popupPanel, subPanels, true, hide_prev);
	}

	public static void PlayAdd(UIPopupPanel popupPanel)
	{
		if (popupPanel == null)
			return;

		// Adds the panel at once as a sub of the current level, without queueing. For example, at
		// level 1 with 2 panels already, it gets 100 + 10 + 10 = 120.
		int depth = Instance.LevelToDepth(Instance.m_iCurrentLevel, true, Instance.CurrentLevelPopups.Count - 1);
		Instance.PopupPanelIn(popupPanel, depth);
	}

	public static void CloseAll()
	{
		// Does nothing when no manager exists, instead of creating one through Instance.
		if (m_instance == null)
			return;
		
		m_instance.CloseAllPopup();
	}

	public static void CloseCurrLevel(UIPopupPanel[] next_panels)
	{
		if (m_instance == null)
			return;
		
		m_instance.CloseCurrPopups(next_panels);
	}

	// 현재 계층에 열려있는 모든 팝업을 닫아줍니다.
	public static void CloseCurrLevel()
	{
		if (m_instance == null)
			return;

		// Sends each panel out, clears the level's records, and then LevelDown refocuses the level
		// below.
		for (int i = 0, count = m_instance.CurrentLevelPopups.Count; i < count; ++i)
			m_instance.CurrentLevelPopups[i].Key.Out();

		m_instance.CurrentLevelPopups.Clear();
		m_instance.PopupQueue.Clear();
		m_instance.CurrentPopupPanel = null;
		m_instance.LevelDown();
	}

	public static int OneLevelDepth
	{
		get
		{
			return Instance.oneLevelDepth;
		}
	}
#endregion

#region Private Method
	// 기본 계층에 팝업을 열어준다
	private void PlayPopup(UIPopupPanel popupPanel, UIPopupPanel[] subPanels, bool isLevelUp, bool hide_prevs)	
	{		
		// A null panel returns before LevelUp, so it never adds an empty level.
		if (popupPanel == null)
			return;

		if (isLevelUp)
			LevelUp();

		UIPopupPanelSet panelSet = new UIPopupPanelSet();
		panelSet.mainPanel = popupPanel;
		panelSet.subPanels = subPanels;
		panelSet.isHidePrev = hide_prevs;

		// The set opens at once only when the level is idle. Otherwise it waits until
		// UpdateCurrentLevel dequeues it.
		if (CurrentPopupPanel == null && PopupQueue.Count == 0)
		{
			PopupPanelIn(panelSet, m_iCurrentLevel);
			// Re-sets the top popup depths because the level may have changed, which keeps them
			// above every level.
			RebuildTopPanelsDepth(null);
		}
		else
			PopupQueue.Enqueue(panelSet);
	}

	// 최상위 Popup의 Depth를 수정
	private void RebuildTopPanelsDepth(UIPopupPanel activated_popup)
	{
		m_listTopPopup.Sort((KeyValuePair<UIPopupPanel, int> left, KeyValuePair<UIPopupPanel, int> right) =>
				left.Value.CompareTo(right.Value));

		// Top popups start one level above the current one and go up one level each in sorted
		// order.
		int level = m_iCurrentLevel + 1;

		for (int i = 0, count = m_listTopPopup.Count; i < count; i++)
		{
			int depth = (level + i) * oneLevelDepth;

			// Only the given popup, and only if it is not in yet, plays In. The others just get
			// their depth updated.
			if (activated_popup == m_listTopPopup[i].Key && !activated_popup.IsIn)
				activated_popup.In(depth);
			else
				m_listTopPopup[i].Key.RebuildDepth(depth);
		}
	}

	/// <summary>
	/// Makes the main panel current for the level, hides the lower levels if asked, and places the
	/// main panel and then its subs. Null subs are skipped without using up a slot. At level 1 with
	/// 100 per level, the main panel is at 100 and the subs at 110 and 120.
	/// </summary>
	private void PopupPanelIn(UIPopupPanelSet panelSet, int level)
	{
		m_currentPopup[level] = panelSet.mainPanel;
	
		if (panelSet.isHidePrev)
		{
			for (int i = 0, levelCount = m_listLevelPopups.Count; i < levelCount; ++i)
			{
				// The loop stops at the given level, so only lower levels are hidden.
				if (i >= level) break;

				List<KeyValuePair<UIPopupPanel, int>> levelPanel = m_listLevelPopups[i];
				for (int popCount = 0, popCountMax = levelPanel.Count; popCount < popCountMax; popCount++)
				{
					if (levelPanel[popCount].Key == null)
						continue;

					levelPanel[popCount].Key.SetForceHide();
				}
			}
		}


		int depth = LevelToDepth(level);
		PopupPanelIn(panelSet.mainPanel, depth);

		if (panelSet.subPanels != null)
		{
			int count = 0;
			foreach (UIPopupPanel popup in panelSet.subPanels)
			{
				if (popup == null)
					continue;

				PopupPanelIn(popup, LevelToDepth(level, true, count++));
			}
		}
	}

	/// <summary>
	/// Records the pair on the current level. Contains compares both the panel and the depth, so
	/// the same panel at a new depth gets a second entry.
	/// </summary>
	private void PopupPanelIn(UIPopupPanel panel, int depth)
	{
		KeyValuePair<UIPopupPanel, int> pair = new KeyValuePair<UIPopupPanel, int>(panel, depth);
		if (!CurrentLevelPopups.Contains(pair))
			CurrentLevelPopups.Add(pair);

		// A panel kept for reuse by CloseCurrPopups is refocused and given its new depth instead
		// of replaying In. A panel that is already in is taken out at once so that In starts over.
		if (!panel.SetRecycle)
		{
			if (panel.IsIn)
				panel.OutNow();

			panel.In(depth);
		}
		else
		{
			panel.SetRecycle = false;
			panel.Focus();
			panel.RebuildDepth(depth);
		}
	}



	/// <summary>
	/// Takes focus from the old level before switching. A layer is added only when the level
	/// reaches the list count, so layers stay after LevelDown and are reused.
	/// </summary>
	private void LevelUp()
	{
		int level = m_iCurrentLevel + 1;

		Focus(false);

		m_iCurrentLevel = level;

		if (m_currentPopup.Count <= m_iCurrentLevel)
			AddPopupLayer();
	}

	// 계층을 추가한다.
	private void AddPopupLayer()
	{
		m_currentPopup.Add(null);
		m_listPopup.Add(new Queue<UIPopupPanelSet>());
		m_listLevelPopups.Add(new List<KeyValuePair<UIPopupPanel, int>>());
	}

	// 계층을 하나 낮춰준다.
	private void LevelDown()
	{
		int level = Mathf.Max(0, m_iCurrentLevel - 1);
		m_iCurrentLevel = level;

		Focus(true);
	}

	// 특정 popup에 대한 focus 설정
	private void Focus(bool isFocus)
	{
		List<KeyValuePair<UIPopupPanel, int>> currentPopupPanels = CurrentLevelPopups;
		
		for (int i = 0, count = currentPopupPanels.Count; i < count; i++)
		{
			// i가 var형일 경우 FxCop에서 warning을 출력하기 때문에 var는 쓰지 않았습니다.
			UIPopupPanel popup = currentPopupPanels[i].Key;

			if (popup == null || ! popup._activeSelf)
				m_removePopups.Add(currentPopupPanels[i]);

			else if (isFocus)
			{
				popup.Focus();
				popup.RebuildDepth(currentPopupPanels[i].Value);
			}
			else
				popup.LostFocus();
		}

		for (int i = 0, count = m_removePopups.Count; i < count; i++)
			CurrentLevelPopups.Remove(m_removePopups[i]);

		m_removePopups.Clear();
	}

	// 현재 열려있는 모든 popup을 닫아준다.
	private void CloseAllPopup()
	{

		// Clears the queues first so UpdateCurrentLevel cannot open a waiting set. Layers are
		// emptied but kept, and the level is reset to 0.
		foreach (Queue<UIPopupPanelSet> popup in m_listPopup)
		{
			popup.Clear();	
		}

		for (int i = 0, levelcount = m_listLevelPopups.Count; i < levelcount; i++)
		{
			List<KeyValuePair<UIPopupPanel, int>> levelPanel = m_listLevelPopups[i];
			for (int popcount = 0, popCountMax = levelPanel.Count; popcount < popCountMax; popcount++)
			{
				if (levelPanel[popcount].Key != null) 
					levelPanel[popcount].Key.OutNow();
			}
			levelPanel.Clear();
		}

		for (int i = 0, count = m_currentPopup.Count; i < count; i++)
		{
			m_currentPopup[i] = null;
		}

		m_iCurrentLevel = 0;

		m_removePopups.Clear();

		for (int i = 0, count = m_listTopPopup.Count; i < count; i++)
		{
			if (m_listTopPopup[i].Equals(default(KeyValuePair<UIPopupPanel, int>)) || m_listTopPopup[i].Key == null)
				continue;

			m_listTopPopup[i].Key.OutNow();
		}

		m_listTopPopup.Clear();
	}

	// 현재 계층에 열려있는 모든 팝업을 닫아줍니다.
	private void CloseCurrPopups(UIPopupPanel[] next_panels)
	{
		// Panels named in next_panels are marked for reuse and left open, and the others go out.
		// The level is torn down here only if at least one panel was kept for reuse. Otherwise
		// UpdateCurrentLevel drops the level once the main panel goes out.
		bool closePopup = false;

		foreach (KeyValuePair<UIPopupPanel, int> pair in CurrentLevelPopups) 
		{
			UIPopupPanel panel = pair.Key;

			if (panel == null)
			{
				continue;
			}

			bool is_next_panel = false;
			if (next_panels != null) 
			{
				for (int i = 0, count = next_panels.Length; i < count; ++i)
				{
					if (next_panels[i] == panel)
					{
						is_next_panel = true;
						break;
					}
				}
			}
			
			panel.SetRecycle = is_next_panel;
			
			if (!is_next_panel) 
			{
				panel.Out();
			}
			else 
			{
				closePopup = true;
			}
		}

		// 다음 팝업에서 재활용이 일어난다는 뜻
		if (closePopup)
		{
			CurrentLevelPopups.Clear();
			PopupQueue.Clear();
			CurrentPopupPanel = null;
			LevelDown();
		}
	}

	// 현재 Level을 Depth 값으로 치환 해줍니다.
	// isSub : 현재 panel의 팝업을 치환시킬 때 사용합니다.
	// subCount : 현재 panel의 팝업에 팝업이 2개 이상일 때 계층 depth와 subdepth값으로 현재 침범 여부를 처리할 때 사용합니다.
	private int LevelToDepth(int level, bool isSub = false, int subCount = 0)
	{
		// For example, with oneLevelDepth 100, level 2 gives 200, and a sub with count 1 gives 200
		// + 10 + 10 = 220. Each sub step is always 10, whatever oneLevelDepth is.
		return level * oneLevelDepth + (isSub ? (int)(oneLevelDepth * 0.1f) + subCount * 10 : 0);
	}
#endregion

#region Mono Method
	private void Awake()
	{
		if (!m_isAwake)
		{
			m_isAwake = true;
			AddPopupLayer();
		}
	}

	private void Update()
	{
		// Escape is ignored while any active top popup has a value other than 1. Otherwise it goes
		// to the current main panel.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// Escape 처리 우선순위
			bool isTopPopup = m_listTopPopup.Exists(
				(KeyValuePair<UIPopupPanel, int> r) => r.Value != 1 && r.Key._activeSelf == true);

			if (isTopPopup)
				return;

			UIPopupPanel current = CurrentPopupPanel;

			if (current != null)
				current.SetEscape();
		}
	}

	// Panel이 Close 됐을 때 처리
	private void LateUpdate()
	{
		UpdateCurrentLevel();
	}

	/// <summary>
	/// Runs every LateUpdate. A main panel that has started going out or is inactive is cleared,
	/// and then the next queued set opens or the level drops by one.
	/// </summary>
	private void UpdateCurrentLevel()
	{
		if (CurrentPopupPanel != null)
		{
			// 최초에 열려진 Page가 FirstIn 을 해준 뒤에 나온 경우 (Out 진행중에 다음 Page가 들어 온 경우)
			if (CurrentPopupPanel.IsFirstOut || !CurrentPopupPanel._activeSelf)
				CurrentPopupPanel = null;
		}

		if (CurrentPopupPanel == null)
		{
			// 최초에 열려진 Page가 끝난 뒤에 들어온 경우
			if (PopupQueue.Count > 0)
			{
				PopupPanelIn(PopupQueue.Dequeue(), m_iCurrentLevel);
			}
			else
				LevelDown();
		}
	}
#endregion

	/// <summary>
	/// Uses a manager already in the scene if one exists, otherwise creates one on a new
	/// GameObject, and caches it in m_instance.
	/// </summary>
	private static UIPopupPanelManager Instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = FindObjectOfType(typeof(UIPopupPanelManager)) as UIPopupPanelManager;

				if (m_instance == null)
				{
					GameObject go = new GameObject("_UIPopupPanelManager");
					m_instance = go.AddComponent<UIPopupPanelManager>();

					// Awake는 Runtime에서 강제 생성할 경우 호출이 안되는 특징을 가지고있기 때문에 호출
					m_instance.Awake();
				}
			}
			return m_instance;
		}
	}

	/// <summary>
	/// CloseAll and both CloseCurrLevel overloads read this directly so they never create a
	/// manager.
	/// </summary>
	private static UIPopupPanelManager m_instance = null;
}
