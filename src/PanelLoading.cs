using UnityEngine;

/// <summary>
/// Component with no behaviour; Start and Update are empty.
/// </summary>
public class PanelLoading : MonoBehaviour {

	// Use this for initialization
	private void Start () {
	}
	
	// Update is called once per frame
	private void Update () {
	}
}
