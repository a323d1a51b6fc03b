/*
 * MonoBehaviour with an itemPrefab field, an empty constructor and an empty addItem method.
 */
using UnityEngine;

public class UIGridAddItem : MonoBehaviour {

	public GameObject itemPrefab;

	public UIGridAddItem() {

	}

	public void addItem() {

	}
}
