/*
 * Recycles a fixed pool of child transforms under an NGUI scroll view so they can show a longer
 * data list, either in one line or in a grid of columnLimit columns, and optionally looping. Start
 * caches the panel, lays out the children and installs OnMove as the panel's clip-move handler, so
 * every scroll runs WrapContent. WrapContent jumps any child that drifts past half the pool span
 * to the opposite end, culls children, and reports each child's data index (from GetRealIndex)
 * through UpdateItem and onInitializeItem. ResetContents, RefreshContents and SetCenter rebuild
 * the layout with mFirstTime held true, so every child is reinitialised.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("GALNEVEX/UTIL/Custom Wrap Content")]
public class CustomUIWrapContent : MonoBehaviour
{
	/// <summary>
	/// Without looping, IsInIndexRange accepts minIndex to maxIndex inclusive; the reset methods
	/// set maxIndex to count minus one.
	/// </summary>
	[HideInInspector]
	public int minIndex;
	[HideInInspector]
	public int maxIndex;
	/// <summary>
	/// Called from UpdateItem with the child, its slot in mChildren and the data index it shows.
	/// </summary>
	[HideInInspector]
	public OnInitializeItem onInitializeItem;
	/// <summary>
	/// When set, range checks always pass, no child is culled by index, and ResetContents keeps
	/// every child active.
	/// </summary>
	public bool IsLoop;
	/// <summary>
	/// Zero gives a single line. Above zero, each step along the scroll axis holds columnLimit
	/// children spaced otherItemSize apart.
	/// </summary>
	public int columnLimit;
	
	// 메인 아이템으로 체크되는 값
	public int itemSize = 100;
	
	// 옆에 줄 측정용
	public int otherItemSize = 0;

	/// <summary>
	/// When set, WrapContent deactivates children with an out-of-range index (without looping) or
	/// lying beyond the panel widened by itemSize on each side.
	/// </summary>
	public bool cullContent = true;
	
	Transform mTrans;
	UIPanel mPanel;
	
	UIScrollView mScroll;
	
	bool mHorizontal;
	
	Transform mTransWrapContent;
	
	/// <summary>
	/// While true, UpdateItem reinitialises every child, not only those WrapContent just moved.
	/// </summary>
	bool mFirstTime = true;
	
	float mAddOffsetValue = 0f;
	
	/// <summary>
	/// Centres the columns on 0: three columns 100 apart give 100, so x is -100, 0 and 100.
	/// </summary>
	float mColumnLimitedHalfSize;
	
	List<Transform> mChildren = new List<Transform>();

	/// <summary>
	/// The data index last centred by SetCenter, or -1; the single-line index mapping adds it times
	/// itemSize.
	/// </summary>
	int mCenterIndex = -1;
	
	Vector2 mDefaultClipOffset;

	Vector3 mDefaultPos;

	protected virtual void Start()
	{		
		Awaken(true);
	}

	/// <summary>
	/// Installed as the panel's onClipMove in Awaken, so each clip move rewraps.
	/// </summary>
	protected virtual void OnMove (UIPanel panel)
	{
		WrapContent();
	}	

	[ContextMenu("Sort Based on Scroll Movement")]
	public void SortBasedOnScrollMovement ()
	{
		if (!CacheScrollView()) return;
		
		// Cache all children and place them in order
		mChildren.Clear();

        for (int i = 0; i < mTrans.childCount; ++i)
		{
			mChildren.Add(mTrans.GetChild(i));
		}

		if(mChildren.Count > 0)
		{
			mTransWrapContent = mChildren[0].parent;
		}

		// Sort the list of children so that they are in order
		if (mHorizontal)
			mChildren.Sort(UIGrid.SortHorizontal);
		else
			mChildren.Sort(UIGrid.SortVertical);

		ResetChildPositions(0);
	}
	
	/// <summary>
	/// Returns false when there is no scroll view, or when it moves on neither a purely horizontal
	/// nor a purely vertical axis.
	/// </summary>
	protected bool CacheScrollView ()
	{
		mTrans = transform;
		mPanel = NGUITools.FindInParents<UIPanel>(gameObject);		
		mScroll = mPanel.GetComponent<UIScrollView>();
		if (mScroll == null) return false;
		
		if (mScroll.movement == UIScrollView.Movement.Horizontal)
		{
			mHorizontal = true;
		}
		else if (mScroll.movement == UIScrollView.Movement.Vertical)
		{
			mHorizontal = false;
		}
		else return false;
		
		return true;
	}
	
	void ResetChildPositions(int target_start_index = 0)
	{
		// Top pivots for vertical lists and right pivots for horizontal ones lay the content out
		// in the negative direction.
		bool ReverseDir = false;
		if(!mHorizontal)
		{
			switch(mScroll.contentPivot)
			{
			case UIWidget.Pivot.Top:
			case UIWidget.Pivot.TopLeft:
			case UIWidget.Pivot.TopRight:
				ReverseDir = true;
				break;
			}
		}
		else
		{
			switch(mScroll.contentPivot)
			{
			case UIWidget.Pivot.Right:
			case UIWidget.Pivot.TopRight:
			case UIWidget.Pivot.BottomRight:
				ReverseDir = true;
				break;
			}
		}
		
		float fXPos = 0;
		float fYPos = 0;
		
		if(columnLimit == 0)
		{
			for (int i = 0, imax = mChildren.Count; i < imax; ++i)
			{
				Transform t = mChildren[i];
				if (mHorizontal)
				{
					fXPos = (i+target_start_index) * itemSize;
					fYPos = 0;
					
					if(ReverseDir)
					{
						fXPos = -fXPos;
					}				
				}
				else
				{
					fXPos = 0;
					// Example: with a Top pivot, itemSize 100 and start index 2, child 0 goes to y
					// -200 and child 1 to -300.
					fYPos = (i+target_start_index) * itemSize;
					
					if(ReverseDir)
					{
						fYPos = -fYPos;
					}				
				}
				
				t.localPosition = new Vector3(fXPos, fYPos, 0f);
			}				
		}
		else
		{
			// Slot i goes to row i / columnLimit and column i % columnLimit, and
			// target_start_index is not applied. With 3 columns, both sizes 100 and a Top pivot,
			// slot 4 lands at (0, -100).
			for (int i = 0, imax = mChildren.Count; i < imax; ++i)
			{
				Transform t = mChildren[i];
				if (mHorizontal)
				{
					fXPos = (i/columnLimit) * itemSize;
					fYPos = (i%columnLimit)*otherItemSize - mColumnLimitedHalfSize;
					
					if(ReverseDir)
					{
						fXPos = -fXPos;
					}
				}
				else
				{
					fXPos = (i%columnLimit)*otherItemSize  - mColumnLimitedHalfSize;
					fYPos = (i/columnLimit) * itemSize;
					
					if(ReverseDir)
					{
						fYPos = -fYPos;
					}
				}
				
				t.localPosition = new Vector3(fXPos, fYPos, 0f);
			}				
		}
	}

	void Awaken(bool is_first)
	{
		if (mPanel != null) return;
		
		CacheScrollView();
	
		// Computed before SortBasedOnScrollMovement, whose grid layout reads it.
		if (columnLimit > 0)
		{
			mColumnLimitedHalfSize = otherItemSize*(columnLimit-1)*0.5f;
		}

		if (is_first)
		{
			SortBasedOnScrollMovement();
			WrapContent();
			mFirstTime = false;
		}
		else if(mChildren.Count == 0)
		{
			for(int i=0; i < mTrans.childCount; ++i)
			{
				Transform t = mTrans.GetChild(i);
				mChildren.Add(t);				
			}			
		}

		if(mChildren.Count > 0)
		{
            mTransWrapContent = mChildren[0].parent;
		}

		if (mScroll != null)
		{
           // This assignment replaces any earlier onClipMove handler on that panel.
           mScroll.GetComponent<UIPanel>().onClipMove = OnMove;
		}
		
		mPanel.UpdateAnchors();

		mDefaultClipOffset = mPanel.clipOffset;
		mDefaultPos = mScroll.gameObject.transform.localPosition;
	}

	public void SetLoop(bool is_loop)
	{
		IsLoop = is_loop;
	}

	/// <summary>
	/// Without looping, children past max_count - 1 are deactivated and left out of the pool, so a
	/// count of 0 disables all of them. The view then returns to its start and the pool is laid out
	/// from index 0 and wrapped, so each active child receives onInitializeItem.
	/// </summary>
	public void ResetContents(int max_count)
	{
		if (mPanel == null) Awaken(false);

		maxIndex = max_count - 1;
		mFirstTime = true;

		if (mScroll != null)
		{
			// Sent without requiring a receiver; CustomScrollView.OnUpdateItemCount uses the count
			// to size its scrollbars.
			mScroll.gameObject.SendMessage("OnUpdateItemCount", max_count, SendMessageOptions.DontRequireReceiver);
		}

		mChildren.Clear();

        for (int i = 0; i < mTrans.childCount; ++i)
		{
			Transform t = mTrans.GetChild(i);
			if(!IsLoop && (i > maxIndex))
			{				
				t.gameObject.SetActive(false);
			}
			else
			{
				t.gameObject.SetActive(true);
				mChildren.Add(t);								
			}
		}

		if(mChildren.Count > 0)
		{
			mTransWrapContent = mChildren[0].parent;
		}

		ResetPosition();
		ResetChildPositions();
		WrapContent();
		mFirstTime = false;
		
		mScroll.Stop ();		
	}	

	void ResetPosition()
	{
		mPanel.clipOffset = mDefaultClipOffset;
		mScroll.gameObject.transform.localPosition = mDefaultPos;
		mScroll.Stop ();		
		// Horizontal lists only recompute the position; other lists go through the scroll view's
		// full reset.
		if (mScroll.movement == UIScrollView.Movement.Horizontal)
		{			
			mScroll.UpdatePosition();
		}
		else
		{
			mScroll.ResetPosition();
		}

	}
	
	/// <summary>
	/// Keeps the scroll position and repacks only when shown indexes exceed the new count. If
	/// children show 5 to 9 and the count becomes 8, two exceed 7 and the layout restarts at 5 - 2
	/// = 3. If they show 0 to 4 with a count of 3, the start is -2, so two children are dropped
	/// from the front and the layout starts at 0.
	/// </summary>
	public void RefreshContents(int max_count)
	{
		mFirstTime = true;	

		maxIndex = max_count - 1;
		if (mScroll != null)
		{
			mScroll.gameObject.SendMessage("OnUpdateItemCount", max_count, SendMessageOptions.DontRequireReceiver);
		}

		if(IsLoop == false)
		{
			int remove_count = 0;
			// This local hides the field of the same name and collects the smallest shown index.
			int minIndex = int.MaxValue;

            for (int i = 0, max = mTrans.childCount; i < max; ++i)
			{
                Transform t = mTrans.GetChild(i);
				
				if(t.gameObject.activeSelf == false)
				{
					continue;
				}
				
				int realIndex = GetRealIndex(t.localPosition);
				minIndex = Mathf.Min(minIndex, realIndex);
				
				if(realIndex > maxIndex)
				{
					remove_count++;
				}
			}
			
			if(remove_count > 0)
			{
				bool is_on_drag = false;
				
				int start_index = (minIndex) - remove_count;
				while(start_index < 0 && mChildren.Count > 0)
				{
					mChildren[0].gameObject.SetActive(false);
					mChildren.RemoveAt(0);
					start_index++;
					is_on_drag = true;
				}
				
				if(mScroll.restrictWithinPanel == false)
				{
					mScroll.restrictWithinPanel = is_on_drag;
				}
				
				ResetChildPositions(start_index);
				mScroll.Press (false);
			}
		}

		this.WrapContent();
		mFirstTime = false;		
	}
	
	public GameObject SetCenter(int max_count, int data_index, bool reset = true)
	{
		maxIndex = max_count - 1;
		
		if (mScroll != null)
		{
			mScroll.gameObject.SendMessage("OnUpdateItemCount", max_count, SendMessageOptions.DontRequireReceiver);
		}
		
		return SetCenter(data_index, reset);
	}

	public GameObject SetCenter(int data_index, bool reset = true)
	{
		if (mPanel == null) Awaken(false);
		
		// The pool must be non-empty, since its count is a divisor. For example, 5 children and
		// data_index 12 give half_count 2 and center_idx 12 % 5 - 2 = 0.
		int half_count = (int)(mChildren.Count*0.5f);

		int center_idx = (data_index % mChildren.Count) - half_count;

		// Asking for the same index without reset only rewraps and keeps the scroll position.
		if(reset == false && mCenterIndex == data_index)
		{
			WrapContent();
		}
		else
		{
			mCenterIndex = data_index;
			mFirstTime = true;
			ResetPosition();

			// Read after ResetPosition: clipOffset.y for vertical lists and the clip centre x for
			// horizontal ones.
			if (mScroll.movement == UIScrollView.Movement.Vertical)
			{
				mAddOffsetValue = mPanel.clipOffset.y;
			}
			else if (mScroll.movement == UIScrollView.Movement.Horizontal)
			{				
				mAddOffsetValue = mPanel.finalClipRegion.x;
			}
			else
			{
				mAddOffsetValue = 0;
			}

			ResetChildPositions(center_idx);
			WrapContent();
			mFirstTime = false;
		}

		mScroll.Stop ();	

		return mChildren[half_count].gameObject;
	}
	
    /// <summary>
    /// Maps a child position, shifted by the parent's, to a data index. For a single line, the
    /// index is round((pos + mCenterIndex * itemSize - mAddOffsetValue) / itemSize), negated for
    /// top or right pivots. With a Top pivot, itemSize 100 and no centring, y -300 gives 3.
    /// </summary>
    int GetRealIndex(Vector3 pos)
    {
        int realPos = 0;

        pos += mTransWrapContent != null ? mTransWrapContent.localPosition : Vector3.zero;

        if (mScroll.movement == UIScrollView.Movement.Vertical)
        {
            switch (mScroll.contentPivot)
            {
            case UIWidget.Pivot.Top:
            case UIWidget.Pivot.TopLeft:
            case UIWidget.Pivot.TopRight:
                {
                    if (columnLimit == 0)
                    {
                        realPos = Mathf.RoundToInt((pos.y + (mCenterIndex == -1 ? 0 : (mCenterIndex * itemSize)) - mAddOffsetValue) / itemSize);
                        realPos = -realPos;
                    }
                    else
                    {
                        // In a grid, the row comes from y and the column from x plus half the row
                        // width. With 3 columns and sizes of 100, (0, -100) gives row -1 and
                        // column 1, so the index is 4.
                        int multi = Mathf.RoundToInt((pos.y - mAddOffsetValue) / itemSize);
                        int next = Mathf.RoundToInt((pos.x - mAddOffsetValue + mColumnLimitedHalfSize) / otherItemSize);
                        realPos = -columnLimit * multi + next;
                    }
                }
                break;
            case UIWidget.Pivot.Bottom:
            case UIWidget.Pivot.BottomLeft:
            case UIWidget.Pivot.BottomRight:
                {
                    if (columnLimit == 0)
                    {
                        realPos = Mathf.RoundToInt((pos.y + (mCenterIndex == -1 ? 0 : (mCenterIndex * itemSize)) - mAddOffsetValue) / itemSize);
                    }
                    else
                    {
                        int multi = Mathf.RoundToInt((pos.y - mAddOffsetValue) / itemSize);
                        int next = Mathf.RoundToInt((pos.x - mAddOffsetValue + mColumnLimitedHalfSize) / otherItemSize);
                        realPos = columnLimit * multi + next;
                    }
                }
                break;
            }
        }
        else
        {
			if(columnLimit == 0)
            {
                realPos = Mathf.RoundToInt((pos.x + (mCenterIndex == -1 ? 0 : (mCenterIndex * itemSize)) - mAddOffsetValue) / itemSize);
                if (mScroll.contentPivot == UIWidget.Pivot.BottomRight ||
                    mScroll.contentPivot == UIWidget.Pivot.Right ||
                    mScroll.contentPivot == UIWidget.Pivot.TopRight)
                {
                    realPos = -realPos;
                }
            }
		}
        
        return realPos;
    }
	
	bool IsInIndexRange(int index)
	{
		if(IsLoop)
		{
			return true;
		}
		
		if(minIndex <= index && index <= maxIndex)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Moves t only when next_pos maps to a valid index. The flag is also set when t's current
	/// index is still valid, so edge children that cannot wrap are still refreshed.
	/// </summary>
	bool CheckItem(Transform t, Vector3 next_pos, int index, ref bool is_update_item)
	{
		int real_index = GetRealIndex(next_pos);
		
		if(IsInIndexRange(real_index))
		{
			t.localPosition = next_pos;
			is_update_item = true;
			return true;
		}
		
		real_index = GetRealIndex(t.localPosition);		
		if(IsInIndexRange(real_index))
		{
			is_update_item = true;
		}
		
		return false;
	}
	
	void WrapContent()
	{
		// threshold is half the pool span along the axis. For example, 10 children of 100 give
		// threshold 500 and extents 1000, so a child 600 behind the centre jumps 1000 forward to
		// 400 ahead.
		float threshold = 0;
		if(columnLimit == 0)
		{
			threshold = itemSize*0.5f*mChildren.Count; 
		}
		else
		{
			int remainder = mChildren.Count%columnLimit;
			// Rows per column span for grids; with 7 children in 3 columns, (7 + 2) / 3 = 3 rows.
			threshold = itemSize*0.5f*((mChildren.Count + (remainder > 0 ? columnLimit - remainder : 0))/columnLimit);
		}
		
		float extents = threshold * 2f;

        // Panel corners are converted into this transform's space; corners 0 and 2 are opposite,
        // so their midpoint is the view centre.
        Vector3[] corners =mPanel.worldCorners;
		
		for (int i = 0; i < 4; ++i)
		{
			Vector3 v = corners[i];
			v = mTrans.InverseTransformPoint(v);
			corners[i] = v;
		}
		
        Vector3 center = Vector3.Lerp(corners[0], corners[2], 0.5f);
		
		float update_range = itemSize;
		
		bool is_out_of_bound;
		
		if (mHorizontal)
		{
			float minX = corners[0].x - update_range;
			float maxX = corners[2].x + update_range;
			for (int i = 0, imax = mChildren.Count; i < imax; ++i)
			{
				Transform t = mChildren[i];
				float distance = t.localPosition.x - center.x;
				is_out_of_bound = false;
				
				if (distance < -threshold)
				{
					Vector3 pos = t.localPosition;
					pos.x += extents;
					distance = pos.x - center.x;
					CheckItem(t, pos, i, ref is_out_of_bound);
				}
				else if (distance > threshold)
				{
					Vector3 pos = t.localPosition;
					pos.x -= extents;
					distance = pos.x - center.x;

					CheckItem(t, pos, i, ref is_out_of_bound);
                }

                if (cullContent)
                {
					bool is_culled = false;
					if(IsLoop == false)
					{
                        int index = GetRealIndex(t.localPosition);
                    	if (index > maxIndex || index < 0)
                    	{
                        	NGUITools.SetActive(t.gameObject, false);
                        	is_culled = true;
						}
					}						
							
					if (!is_culled)
					{
						distance += mPanel.clipOffset.x + mPanel.baseClipRegion.x - mTrans.localPosition.x;

						// A pressed child is never toggled, so an item under a touch stays active.
						if (UICamera.IsPressed (t.gameObject) == false)														
							NGUITools.SetActive(t.gameObject, (distance > minX) && (distance < maxX), false);					
					}
				}
				UpdateItem(is_out_of_bound || mFirstTime, t, i);
			}
		}
		else
		{
			float minY = corners[0].y - update_range;
			float maxY = corners[2].y + update_range;
			
			for (int i = 0, imax = mChildren.Count; i < imax; ++i)
			{
				Transform t = mChildren[i];
				float distance = t.localPosition.y - center.y;
				is_out_of_bound = false;
				
				if (distance < -threshold)
				{
					Vector3 pos = t.localPosition;
					pos.y += extents;
					distance = pos.y - center.y;

					CheckItem(t, pos, i, ref is_out_of_bound);
				}
				else if (distance > threshold)
				{
					Vector3 pos = t.localPosition;
					pos.y -= extents;
					distance = pos.y - center.y;

					CheckItem(t, pos, i, ref is_out_of_bound);
				}
								
				if (cullContent)
				{
					bool is_culled = false;
					if(IsLoop == false)
					{
                        int index = GetRealIndex(t.localPosition);
						if (index > maxIndex || index < 0)
						{
							NGUITools.SetActive(t.gameObject, false);
							is_culled = true;
						}
					}
			
					if (!is_culled)
					{
						distance += mPanel.clipOffset.y + mPanel.baseClipRegion.y - mTrans.localPosition.y;

						if (UICamera.IsPressed (t.gameObject) == false)														
							NGUITools.SetActive(t.gameObject, (distance > minY) && (distance < maxY), false);
					}
				}
				
				UpdateItem(is_out_of_bound || mFirstTime, t, i);
			}
		}
		
		// Every pass leaves restrictWithinPanel on, whatever RefreshContents set before.
		mScroll.restrictWithinPanel = true;
	}

	void OnValidate()
	{
		if(maxIndex < minIndex)
			maxIndex = minIndex;		
		
		if(minIndex > maxIndex)
			maxIndex = minIndex;
	}
	
	/// <summary>
	/// Picks the child whose axis position plus the parent's is nearest the panel clip offset. The
	/// pool must be non-empty, and any other movement type returns child 0.
	/// </summary>
	public GameObject GetCenterItem()
	{
		int center_idx = 0;
		float minPos = 999999f;
		for (int i=0; i< mChildren.Count; ++i)
		{
			if(mScroll.movement == UIScrollView.Movement.Horizontal)
			{
				if(Mathf.Abs(mChildren[i].localPosition.x + mTransWrapContent.localPosition.x - mPanel.clipOffset.x) < Mathf.Abs(minPos))
				{
					minPos = Mathf.Abs(mChildren[i].localPosition.x+mTransWrapContent.localPosition.x-mPanel.clipOffset.x);
					center_idx = i;		 
				}
			}
			else if (mScroll.movement == UIScrollView.Movement.Vertical)
			{
				if(Mathf.Abs(mChildren[i].localPosition.y + mTransWrapContent.localPosition.y - mPanel.clipOffset.y) < Mathf.Abs(minPos))
				{
					minPos = Mathf.Abs(mChildren[i].localPosition.y + mTransWrapContent.localPosition.y - mPanel.clipOffset.y);
					center_idx = i;		 
				}
			}				
		}
		
		return mChildren[center_idx].gameObject;	
	}

	/// <summary>
	/// Without looping, children mapped outside 0 to maxIndex are deactivated and not reported.
	/// Otherwise, when isUpdate is set, the child is renamed to its index and onInitializeItem is
	/// called.
	/// </summary>
	protected virtual void UpdateItem(bool isUpdate, Transform item, int index)
	{		
		int real_index = GetRealIndex(item.localPosition);
					
		if(IsLoop == false)
		{			
			if (real_index > maxIndex || real_index < 0)
			{
				NGUITools.SetActive(item.gameObject, false);
				return;		
			}				
		}
		
		if (isUpdate)
		{
			item.name = real_index.ToString();

			if (onInitializeItem!= null)
			{
				onInitializeItem(item.gameObject, index, real_index);
			}
		}						
	}
	
	public delegate void OnInitializeItem(GameObject go, int wrapIndex, int realIndex);
}
