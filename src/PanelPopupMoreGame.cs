/*
 * Shows a web page in a native web view placed between two anchor transforms. A caller sets the
 * static _isMoreInfo to choose the information page; otherwise the more-games page is used. The
 * flag resets on every open.
 */
using UnityEngine;


public class PanelPopupMoreGame : UINetPopupPanel
{
	public static bool _isMoreInfo = false;

	[SerializeField] private GameObject btnClose = default;
	[SerializeField] private WebViewObject webView = default;
	[SerializeField] private Transform[] transPos = default;
	string URL = "";

	protected override void OnAwake()
	{
		base.OnAwake();
		UIEventListener.Get(btnClose).onClick = OnClickBtn;
	}

	protected override void OnIn(bool isFirstCall)
	{
		base.OnIn(isFirstCall);

		if( _isMoreInfo)
			URL = "http://www.gamepublisher.example/smartphone-information";
		else
			URL = "http://www.gamepublisher.example/mobile/moregames/?model=android";
		_isMoreInfo = false;

		webView.Init();
		webView.ClearView();

		UICamera uiCamera = UICamera.FindCameraForLayer(LayerMask.NameToLayer("UI"));
		if (uiCamera != null)
		{
			Vector3 textPos = uiCamera.GetComponent<Camera>().WorldToScreenPoint(transPos[0].position);
			Vector3 btnPos = uiCamera.GetComponent<Camera>().WorldToScreenPoint(transPos[1].position);

			// Margins are in screen pixels. Left is the text anchor's x and top is the screen
			// height minus its y, because screen y grows upward. Right is the width minus the
			// button anchor's x, and bottom is the button's y.
			webView.SetMargins((int)textPos.x, (int)(Screen.height - textPos.y), (int)(Screen.width - btnPos.x), (int)btnPos.y);
			webView.LoadURL(URL);
			webView.SetVisibility(true);
		}
		
	}

	protected override void OnOut()
	{
		base.OnOut();
	}

	protected override void OnEventEscape()
	{
		if (btnClose.activeInHierarchy)
			OnClickBtn(btnClose);
	}

	void OnClickBtn(GameObject obj)
	{
		MonoSingleton<SoundManager>.Instance.PlayBtnSE(obj);

		if (obj == btnClose)
		{
			// The native view is closed explicitly before the panel goes out.
			webView.CloseView();
			Out();
		}
	}
}
