using UnityEngine;

/// <summary>
/// Forwards press, drag and scroll events from this widget to a UIScrollView, optionally recentring
/// a UICenterOnChild when the press is released.
/// </summary>
public class CustomDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;		// Scroll view that will be dragged by the script
	
	public bool isOnlyCheckDrag = false;
	public UICenterOnChild centerChild;
	
	// This functionality has been moved to UIDragScrollView
	[SerializeField,HideInInspector] UIScrollView draggablePanel;

	Transform mTrans;
	UIScrollView mScroll;
	bool mAutoFind = false;
	bool mStarted = false;

	/// <summary>
	/// Find the scroll view.
	/// </summary>

	void OnEnable ()
	{
		mTrans = transform;

		// Automatically upgrade
		if (scrollView == null && draggablePanel != null)
		{
			scrollView = draggablePanel;
			draggablePanel = null;
		}
		
		// Only re-resolve after Start has run, since mTrans and the parent hierarchy are first
		// settled there.
		if (mStarted && (mAutoFind || mScroll == null))
			FindScrollView();
	}
	
	/// <summary>
	/// Find the scroll view.
	/// </summary>

	void Start ()
	{
		mStarted = true;
		FindScrollView();
	}
	
	/// <summary>
	/// Automatically find the scroll view.
	/// </summary>

	void FindScrollView ()
	{
		UIScrollView sv = NGUITools.FindInParents<UIScrollView>(mTrans);
		
		// An explicitly assigned view is kept; mAutoFind is set only when the view came from, or
		// matches, the nearest parent.
		if (scrollView == null)
		{
			scrollView = sv;
			mAutoFind = true;
		}
		else if (scrollView == sv)
		{
			mAutoFind = true;
		}
		mScroll = scrollView;
	}
	
	/// <summary>
	/// Forward the press to the scroll view.
	/// </summary>

	void OnPress (bool pressed)
	{
		// If the view was reassigned from outside, stop auto-finding so the new assignment is not
		// overwritten on release.
		if (mAutoFind && mScroll != scrollView)
		{
			mScroll = scrollView;
			mAutoFind = false;
		}

		if (scrollView && enabled && NGUITools.GetActive(gameObject))
		{
			scrollView.Press(pressed);

			// On release, re-resolve the parent view in case this object was moved under another
			// scroll view during the press.
			if (!pressed && mAutoFind)
			{
				scrollView = NGUITools.FindInParents<UIScrollView>(mTrans);
				mScroll = scrollView;
			}
		}

		// Runs even when no scroll view was found, so the centring still snaps back after a
		// release.
		if (isOnlyCheckDrag &&
		    centerChild != null &&
		    !pressed)
		{
			centerChild.Recenter();
		}
	}
	
	/// <summary>
	/// Drag the scroll view.
	/// </summary>

	void OnDrag (Vector2 delta)
	{
		if (scrollView && NGUITools.GetActive(this)) scrollView.Drag();
	}
	
	/// <summary>
	/// Scroll the object.
	/// </summary>

	void OnScroll (float delta)
	{
		if (scrollView && NGUITools.GetActive(this)) scrollView.Scroll(delta);
	}
}
