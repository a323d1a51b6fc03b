/*
 * Lists each public field of AimHelper's aimData, found by reflection, as a button showing its
 * name and value, and lets the user retype a value on the touch keyboard. A click records the
 * target field and opens the keyboard. Update polls the keyboard, writes the parsed float back by
 * reflection, saves through AimHelper and tells any AimController in the scene to reload. The type
 * buttons switch AimHelper's data set and rebuild the list. The default button resets the data and
 * relabels the existing buttons.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class PanelEditor : UIPopupPanel
{
    TouchScreenKeyboard keyboard;

    GameObject currGo;
    /// <summary>
    /// This holds a field name, because each button is named after its field in SetAimDataInfos.
    /// </summary>
    string currFieldName = string.Empty;
    float currFieldValue = 100000f;

    public GameObject restoreDefault;
    public GameObject form;
    public GameObject close;
    public GameObject anchor;
    public GameObject type_org;
    public GameObject type_new;
    public GameObject type_new_b;

	List<GameObject> listButton = new List<GameObject>();


    void Awake ()
	{
		UIEventListener.Get(close).onClick += OnClose;
        UIEventListener.Get(restoreDefault).onClick += OnDefault;
        UIEventListener.Get(type_org).onClick += OnClickTypeChange;
        UIEventListener.Get(type_new).onClick += OnClickTypeChange;
        UIEventListener.Get(type_new_b).onClick += OnClickTypeChange;

        SetAimDataInfos();
	}

    /// <summary>
    /// Old buttons are detached from the anchor before Destroy so that they leave the hierarchy
    /// immediately. Destroy itself only takes effect at the end of the frame.
    /// </summary>
    void SetAimDataInfos()
    {
        foreach (var go in listButton)
        {
            go.transform.parent = null;
            Destroy(go);
        }
        listButton.Clear();

        System.Type type = Singleton<AimHelper>.Instance.aimData.GetType();
        FieldInfo[] fields = type.GetFields();
        float posY = -50f;
        foreach (var field in fields)
        {
            GameObject go = Instantiate(form, Vector3.zero, Quaternion.identity) as GameObject;
            FieldInfo localfield = type.GetField(field.Name);
            // The unboxing cast requires every public field of aimData to be a float. A field of
            // any other type throws.
            float value = (float)localfield.GetValue(Singleton<AimHelper>.Instance.aimData);

            go.transform.parent = anchor.transform;
            go.name = field.Name;
            go.GetComponentInChildren<UILabel>().text = field.Name + " : " + value.ToString();
            // Rows stack downward 36 units apart starting at y = -50, so the third row sits at
            // -122.
            go.transform.localPosition = new Vector3(-180f, posY, 0f);
            go.transform.localScale = Vector3.one;
            posY -= 36f;
            UIEventListener.Get(go).onClick += OnClicked;
            listButton.Add(go);
        }
    }

    private void OnClicked(GameObject go)
    {
        currGo = go;
        currFieldName = go.name;
        System.Type type = Singleton<AimHelper>.Instance.aimData.GetType();
        FieldInfo field = type.GetField(currFieldName);
        float value = (float)field.GetValue(Singleton<AimHelper>.Instance.aimData);
        currFieldValue = value;
        // The field name and value are kept so that Update applies the keyboard result to the same
        // field.
        keyboard = TouchScreenKeyboard.Open(value.ToString(), TouchScreenKeyboardType.ASCIICapable);
    }

	void OnClose(GameObject go)
	{
		Out();
	}

    void OnClickTypeChange(GameObject go)
    {
        if (go == type_org)
        {
            Singleton<AimHelper>.Instance.ChangeType(AimHelper.Type.ORG);
            SetAimDataInfos();
        }
        else if (go == type_new)
        {
            Singleton<AimHelper>.Instance.ChangeType(AimHelper.Type.NEW);
            // NEW and NEW_B load the same type and differ only in the static str_ext_motion
            // suffix, which is set before the rebuild.
            AimHelper.str_ext_motion = string.Empty;
            SetAimDataInfos();
        }
        else if (go == type_new_b)
        {
            Singleton<AimHelper>.Instance.ChangeType(AimHelper.Type.NEW);
            AimHelper.str_ext_motion = "_B";
            SetAimDataInfos();
        }

        AimController aim = FindObjectOfType<AimController>();
        if (null != aim)
        {
            aim.LoadAimData();
        }
    }

    /// <summary>
    /// Buttons are not recreated. They are looked up with GameObject.Find by field name, so the
    /// label update depends on those names being unique in the scene.
    /// </summary>
    void OnDefault(GameObject go)
    {
        Singleton<AimHelper>.Instance.Reset();

        AimController aim = FindObjectOfType<AimController>();
        if (null != aim)
        {
            aim.LoadAimData();
        }

        System.Type type = Singleton<AimHelper>.Instance.aimData.GetType();
        FieldInfo[] fields = type.GetFields();
        foreach (var field in fields)
        {
            GameObject o = GameObject.Find(field.Name);
            if (null != o)
            {
                FieldInfo localfield = type.GetField(field.Name);
                float value = (float)localfield.GetValue(Singleton<AimHelper>.Instance.aimData);

                o.transform.parent = anchor.transform;
                o.name = field.Name;
                o.GetComponentInChildren<UILabel>().text = field.Name + " : " + value.ToString();
            }
        }
    }

    private void Update()
    {
        if (keyboard != null)
        {
            if (keyboard.done == true)
            {
                bool canceled = keyboard.wasCanceled;
                float finalValue;
                // If the final text doesn't parse, the value is the last one parsed while typing,
                // or else the value shown when the button was clicked.
                if (!canceled && float.TryParse(keyboard.text, out finalValue))
                {
                    currFieldValue = finalValue;
                }

                // keyboard is cleared here, so the live-tracking block below is skipped on this
                // frame.
                keyboard = null;

                TouchScreenKeyboard.hideInput = false;

                if (null != currGo && !canceled)
                {
                    System.Type type = Singleton<AimHelper>.Instance.aimData.GetType();
                    FieldInfo field = type.GetField(currFieldName);
                    field.SetValue(Singleton<AimHelper>.Instance.aimData, currFieldValue);
                    float value = (float)field.GetValue(Singleton<AimHelper>.Instance.aimData);
                    currGo.GetComponentInChildren<UILabel>().text = currFieldName + " : " + value.ToString();

                    Singleton<AimHelper>.Instance.Save();

                    AimController aim = FindObjectOfType<AimController>();
                    if (null != aim)
                    {
                        aim.LoadAimData();
                    }
                }

                // The edit state is reset after every finished session, whether or not it was
                // canceled.
                currGo = null;
                currFieldName = string.Empty;
                currFieldValue = 100000f;
            }

            float parsedValue;
            if (keyboard != null && float.TryParse(keyboard.text, out parsedValue) && currFieldValue != parsedValue)
            {
                currFieldValue = parsedValue;
            }

        }
    }
}
