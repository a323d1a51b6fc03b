// Stand-in for the unity-webview plug-in's native web view: there is no browser, so it shows
// nothing; each page it is asked to load is written to the log.
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    public void Init() { }
    public void LoadURL(string url) => Debug.Log("WebView: load " + url);
    public void SetMargins(int left, int top, int right, int bottom) { }
    public void SetVisibility(bool visibility) { }
    public void ClearView() { }
    public void CloseView() { }
}
