/*
 * Runs a multi-page equipment tutorial overlay, shown one StepData page at a time. While a page is
 * active, its commands lift registered target objects above this popup's panel and fill localized
 * text. Callers register targets with SetData, and each page's commands read that dictionary when
 * the page activates. Opening resets every page and shows the first. The next button advances,
 * while cancel, or OK on the last page, logs a tutorial event, marks the equipment tutorial
 * complete and closes. ClearCurrStep puts back changed depths and panels before a page is hidden.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelPopupEquipTutorial : UIPopupPanel
{
    public enum Command
    {
        None,

        UpdateDepth,        // 지정된 오브젝트들의 Depth 값 변경
        AttachPosTo,
        UpdateText,         // 지정된 UILabel에 출력할 텍스트 지정. {0}을 찾아 설정되어 있는 아이템 이름으로 변경됨
    }

    [System.Serializable]
    public class CommandData
    {
        public Command command;
        public GameObject target;
        /// <summary>
        /// For UpdateDepth and AttachPosTo this is the name key into the registered targets; for
        /// UpdateText it is the localization term to translate.
        /// </summary>
        public string argument = string.Empty;

        /// <summary>
        /// Original depths keyed by object name, written when the step activates and read back and
        /// emptied when it clears; for a widget target every child widget gets an entry.
        /// </summary>
        [HideInInspector]
        public Dictionary<string, int> prevdata = new Dictionary<string, int>();
    }

    [System.Serializable]
    public class StepData
    {
        public GameObject objRoot;
        public GameObject btnNext;
        public GameObject btnCancel;

        public CommandData[] commandData;

        private System.Action<bool> m_callback;

        [HideInInspector] public int prevdepth;

        /// <summary>
        /// Both buttons share one handler, which reports true for the next button and false for the
        /// cancel button to the given callback.
        /// </summary>
        public void Init(System.Action<bool> callback)
        {
            if (btnNext != null)
                UIEventListener.Get(btnNext).onClick = OnClickBtn;
            if (btnCancel != null)
                UIEventListener.Get(btnCancel).onClick = OnClickBtn;

            m_callback = callback;
        }

        public void Clear()
        {
            objRoot.SetActive(false);
        }

        public void Activate()
        {
            objRoot.SetActive(true);
        }

        private void OnClickBtn(GameObject obj)
        {
            MonoSingleton<SoundManager>.Instance.PlayBtnSE();

            if (btnNext == obj)
            {
                Utility.SafeInvoke(m_callback, true);
            }
            else if (btnCancel == obj)
            {
                Utility.SafeInvoke(m_callback, false);
            }
        }
    }

    [SerializeField] private StepData[] stepData;
    [SerializeField] private UIPanel selfPanel;

    /// <summary>
    /// The page currently shown, or null before the first page or after a reset; ClearCurrStep,
    /// SetNext and IsLastStep return early while it is null.
    /// </summary>
    private StepData m_activatedStep;
    private Dictionary<string, GameObject> m_dicTargetData = new Dictionary<string, GameObject>();
    /// <summary>
    /// One-based count of pages shown since the last reset, used to build the tutorial event step
    /// number.
    /// </summary>
    private int m_stepindex;

    void Awake()
    {
        for (int i = 0, max = stepData.Length; i < max; i++)
            stepData[i].Init(OnClickBtn);
    }

    /// <summary>
    /// Resets any page left from a previous showing, then activates page 0, so targets must already
    /// be registered for page 0's commands to find them.
    /// </summary>
    protected override void OnIn(bool isFirstCall)
    {
        base.OnIn(isFirstCall);

        ClearSteps();
        SetNextStep();
    }

    /// <summary>
    /// Restores the active page's changes and forgets the registered targets, so the next showing
    /// needs a fresh SetData.
    /// </summary>
    protected override void OnOut()
    {
        base.OnOut();

        Clear();
    }

    /// <summary>
    /// Keys are GameObject names, matched against CommandData.argument; null entries are skipped
    /// and a repeated name makes Dictionary.Add throw an ArgumentException.
    /// </summary>
    public void SetData(params GameObject[] data)
    {
        m_dicTargetData.Clear();

        for (int i = 0, max = data.Length; i < max; i++)
        {
            if (data[i] == null)
                continue;

            m_dicTargetData.Add(data[i].gameObject.name, data[i]);
        }
    }

    private void ClearSteps()
    {
        // ClearCurrStep must run while m_activatedStep is still set; nulling it first would skip
        // the depth restore.
        ClearCurrStep();
        m_stepindex = 0;
        m_activatedStep = null;

        for (int i = 0, max = stepData.Length; i < max; i++)
        {
            stepData[i].Clear();
        }
    }

    private void Clear()
    {
        ClearSteps();
        m_dicTargetData.Clear();
    }

    public void SetNext()
    {
        if (m_activatedStep == null)
            return;

        SetNextStep();
    }

    /// <summary>
    /// Undoes the active page's commands and hides the page; commands whose target name is not
    /// registered are skipped.
    /// </summary>
    private void ClearCurrStep()
    {
        if (m_activatedStep == null)
            return;

        for (int i = 0, max = m_activatedStep.commandData.Length; i < max; i++)
        {
            CommandData data = m_activatedStep.commandData[i];

            switch (data.command)
            {
                case Command.UpdateDepth:
                    if (!m_dicTargetData.ContainsKey(data.argument))
                    {
                        continue;
                    }

                    UIWidget widget = m_dicTargetData[data.argument].GetComponent<UIWidget>();
                    if (widget != null)
                    {
                        var arrWidget = m_dicTargetData[data.argument].GetComponentsInChildren<UIWidget>();
                        for (int j = 0; j < arrWidget.Length; j++)
                        {
                            // Puts each child widget back to the depth saved under its name at
                            // activation.
                            arrWidget[j].depth = data.prevdata[arrWidget[j].name];
                        }
                    }
                    else
                    {
                        UIPanel uipanel = m_dicTargetData[data.argument].GetComponent<UIPanel>();
                        if (uipanel != null)
                        {
                            // No saved entry means SetNextStep added this UIPanel itself, so it is
                            // removed instead of re-leveled.
                            if (!data.prevdata.ContainsKey(uipanel.name))
                            {
                                Destroy(uipanel);
                            }
                            else
                            {
                                uipanel.depth = data.prevdata[uipanel.name];                                
                            }
                        }
                    }
                    
                    data.prevdata.Clear();
                    break;

                case Command.AttachPosTo:
                    if (!m_dicTargetData.ContainsKey(data.argument))
                    {
                        continue;
                    }
                    break;

                default:
                    break;
            }
            
        }

        m_activatedStep.Clear();
    }

    /// <summary>
    /// Hides the current page and shows the next one in array order, running its commands; returns
    /// false, with the current page left hidden, when that page is the last.
    /// </summary>
    private bool SetNextStep()
    {
        int nextindex = 0;

        if (m_activatedStep != null)
        {
            // Logged before leaving a page; with m_stepindex 2 the event number is 20.
            MonoSingleton<MCGoliathManager>.Instance.EventTutorial("equipment", m_stepindex * 10, 0);

            ClearCurrStep();

            for (int i = 0, max = stepData.Length; i < max; i++)
            {
                if (m_activatedStep == stepData[i])
                {
                    // The next index comes from the current page's position, so with no current
                    // page it stays 0 and the first page is shown.
                    nextindex = i + 1;
                    break;
                }
            }

            if (stepData.Length <= nextindex)
            {
                return false;
            }
        }

        m_stepindex++;

        m_activatedStep = stepData[nextindex];
        m_activatedStep.Activate();

        for (int i = 0, max = m_activatedStep.commandData.Length; i < max; i++)
        {
            CommandData data = m_activatedStep.commandData[i];

            switch (data.command)
            {
                case Command.UpdateDepth:
                    if (!m_dicTargetData.ContainsKey(data.argument))
                    {
                        continue;
                    }

                    GameObject obj = m_dicTargetData[data.argument];
                    UIWidget widget = obj.GetComponent<UIWidget>();

                    if (widget != null)
                    {
                        // Widgets are rebased so the target's own widget lands just above this
                        // popup while children keep their offsets: target depth 5, child 7 and
                        // selfPanel depth 20 give 21 and 23.
                        int prevObjdepth = widget.depth;
                        var arrWidget = obj.GetComponentsInChildren<UIWidget>();
                        for (int j = 0; j < arrWidget.Length; j++)
                        {
                            data.prevdata[arrWidget[j].name] = arrWidget[j].depth;
                            arrWidget[j].depth = arrWidget[j].depth - prevObjdepth + selfPanel.depth + 1;
                        }
                    }
                    else
                    {
                        // Without a UIWidget the target is raised as a whole panel; an existing
                        // UIPanel's depth is saved, otherwise a new UIPanel is added and later
                        // destroyed by ClearCurrStep.
                        UIPanel uipanel = obj.GetComponent<UIPanel>();
                        if(uipanel != null)
                            data.prevdata.Add(obj.name, uipanel.depth);
                        else
                        {
                            uipanel = obj.AddComponent<UIPanel>();
                        }
                            
                        uipanel.depth = selfPanel.depth + 1;
                        
                        // Deactivating and reactivating fires OnDisable and OnEnable on the
                        // object's components after the panel change.
                        obj.SetActive(false);
                        obj.SetActive(true);
                    }
                    break;

                case Command.UpdateText:
                    {
                        if (data.target != null)
                        {
                            UILabel label = data.target.GetComponent<UILabel>();
                            if (label == null)
                                break;

                            // A translation containing {0} gets the translated tutorial item name
                            // from TutorialManager filled in.
                            string result = I2.Loc.LocalizationManager.GetTermTranslation(data.argument);
                            if (result.Contains("{0}"))
                            {
                                label.text = string.Format(result, I2.Loc.LocalizationManager.GetTermTranslation(Singleton<TutorialManager>.Instance.GetEquipTutorialItemName()));
                            }
                            else
                            {
                                label.text = result;
                            }
                        }
                    }
                    break;

                case Command.AttachPosTo:
                    if (!m_dicTargetData.ContainsKey(data.argument))
                    {
                        continue;
                    }
                    if (data.target == null)
                    {
                        continue;
                    }
                    break;

                default:
                    break;
            }
        }

        return true;
    }

    /// <summary>
    /// True only while the shown page is the array's final element.
    /// </summary>
    bool IsLastStep()
    {
        if (m_activatedStep == null)
            return false;

        if (stepData[stepData.Length - 1] == m_activatedStep)
            return true;

        return false;
    }

    /// <summary>
    /// OK on a middle page just advances; OK on the last page and cancel on any page both mark the
    /// equipment tutorial complete and close.
    /// </summary>
    private void OnClickBtn(bool is_ok)
    {
        if(is_ok)
        {
            if (IsLastStep())
            {
                MonoSingleton<MCGoliathManager>.Instance.EventTutorial("equipment", m_stepindex * 10, 0);

                Singleton<TutorialManager>.Instance.CompleteTutorial(TutorialManager.Type.Equipment);

                Out();
            }
            else
                SetNextStep();

            return;
        }

        // Cancel adds 1 to tell it apart from an advance: cancelling on page 2 logs 21.
        MonoSingleton<MCGoliathManager>.Instance.EventTutorial("equipment", m_stepindex * 10 + 1, 0);

        Singleton<TutorialManager>.Instance.CompleteTutorial(TutorialManager.Type.Equipment);
        Out();
    }
}
