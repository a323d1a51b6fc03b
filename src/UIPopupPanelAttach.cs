/*
 * Creates one instance of each configured prefab under its target transform when the panel wakes,
 * and indexes the instances by prefab name. Subclasses then fetch these instances, or a component
 * on them, by that name. Entries with no prefab are skipped.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIPopupPanelAttach : UINetPopupPanel
{
    [System.Serializable]
    private class AttachData
    {
        public Transform transTarget;
        public GameObject objPrefab;
    }
    
    [SerializeField]
    private AttachData[] attachedData;
    private Dictionary <string, GameObject> m_dicAttached = new Dictionary <string, GameObject>();
    
    protected override void OnAwake()
    {
        base.OnAwake();
        MakeAttachData();
    }

    private void MakeAttachData()
    {
        for (int i = 0, max = attachedData.Length; i < max; ++i)
        {
            if (attachedData[i].objPrefab == null) continue;
            Transform transPrefab = attachedData[i].objPrefab.transform;
            // Prefab names are the dictionary keys, so a later entry whose prefab has the same
            // name is skipped and not instantiated.
            if (m_dicAttached.ContainsKey(transPrefab.name)) continue;

            GameObject objCreate = (GameObject)GameObject.Instantiate(attachedData[i].objPrefab);
            Transform transCreate = objCreate.transform;
            // Assigning parent keeps the world pose, so the prefab root's local position, rotation
            // and scale are copied afterwards to place the instance relative to its target.
            transCreate.parent = attachedData[i].transTarget;
            transCreate.localPosition = transPrefab.localPosition;
            transCreate.localRotation = transPrefab.localRotation;
            transCreate.localScale = transPrefab.localScale;

            m_dicAttached.Add(transPrefab.name, objCreate);
        }
    }

    protected GameObject GetAttachedObject(string name)
    {
        if (m_dicAttached.ContainsKey(name) == false) return null;
        return m_dicAttached[name];
    }
    
    protected T GetAttachedScript <T> (string name)
    {
        GameObject objAttached = GetAttachedObject(name);
        if (objAttached == null) return default(T);

        return objAttached.GetComponent <T>();
    }
}
