using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Companion of a looping card scroll view: the view can be dragged only when there is another
/// entry to move to. The cards themselves are laid out by CustomUIWrapContent.
/// </summary>
public class UIScrollViewSmooth : MonoBehaviour
{
    public void Initialize(List<Transform> items, int count)
    {
        UIScrollView scrollView = GetComponent<UIScrollView>();
        if (scrollView != null)
        {
            scrollView.enabled = count > 1;
        }
    }
}
