/*
 * Extends the NGUI scroll view so that its scrollbars follow the item count reported by
 * CustomUIWrapContent, not the measured bounds of the recycled children. OnUpdateItemCount is sent
 * by the wrap content through SendMessage and turns a count into a content length.
 * UpdateScrollbars turns the current clip region into a view range, measured from the clip corner
 * captured in Start. It then passes that range, along with the scrollbar stored in m_targetBar, to
 * UpdateScrollBarPos.
 */
using UnityEngine;

public class CustomScrollView : UIScrollView
{
	public CustomUIWrapContent targetWrapContent;
	Vector2 m_diff = Vector2.zero;

	int m_itemSize = 0;
	float m_maxSize = 0f;
	UIProgressBar m_targetBar = null;

	protected override void Awake()
	{
		base.Awake();

		if(targetWrapContent != null)
		{
			m_itemSize = targetWrapContent.itemSize;
		}
	}

	protected override void Start()
	{
		base.Start();

		if(mPanel != null)
		{
			// m_diff is the starting clip region's far corner, its centre plus half its size. For
			// example, width 400 at x 0 gives 200, so viewMax starts near 0 and turns negative as
			// the view moves along the content.
			m_diff.x = mPanel.finalClipRegion.z * 0.5f + mPanel.finalClipRegion.x;
			m_diff.y = mPanel.finalClipRegion.w * 0.5f + mPanel.finalClipRegion.y;
		}		
	}

	void OnUpdateItemCount(int count)
	{
		if(targetWrapContent == null || targetWrapContent.columnLimit == 0)
		{
			// Rows are count divided by columnLimit, rounded up: 7 items in 3 columns give 3 rows,
			// which is 300 for itemSize 100.
			m_maxSize = count * m_itemSize;
		}
		else
		{
			int result = count / targetWrapContent.columnLimit;
			if(count % targetWrapContent.columnLimit > 0)
			{
				result += 1;
			}
			m_maxSize = result * m_itemSize;
		}
	}

	public override void UpdateScrollbars (bool recalculateBounds)
	{
		if (mPanel == null)
		{
			return;
		}

		if (horizontalScrollBar != null || verticalScrollBar != null)
		{
			   if (recalculateBounds)
			   {
				   mCalculatedBounds = false;
				   mShouldMove = shouldMove;
			   }

			   Bounds b = bounds;
			   Vector2 min = b.min;
			   Vector2 max = b.max;

			   if (horizontalScrollBar != null && max.x > min.x)
			   {
		
				   Vector4 clip = mPanel.finalClipRegion;
				   int intViewSize = Mathf.RoundToInt(clip.z);
				   if ((intViewSize & 1) != 0) intViewSize -= 1;
				   float halfViewSize = intViewSize * 0.5f;
				   halfViewSize = Mathf.Round(halfViewSize);
				   if (mPanel.clipping == UIDrawCall.Clipping.SoftClip) halfViewSize -= mPanel.clipSoftness.x;
				   float viewMin = clip.x - halfViewSize-m_diff.x;
				   float viewMax = clip.x + halfViewSize-m_diff.x;
                   m_targetBar = horizontalScrollBar;
                   UpdateScrollBarPos(viewMin,viewMax,intViewSize);
			   }

			   if (verticalScrollBar != null && max.y > min.y)
			   {
				   Vector4 clip = mPanel.finalClipRegion;

				   int intViewSize = Mathf.RoundToInt(clip.w);
				   if ((intViewSize & 1) != 0) intViewSize -= 1;

				   float halfViewSize = intViewSize * 0.5f;
				   halfViewSize = Mathf.Round(halfViewSize);
				   if (mPanel.clipping == UIDrawCall.Clipping.SoftClip) halfViewSize -= mPanel.clipSoftness.y;

				   float viewMin = clip.y - halfViewSize-m_diff.y;
				   float viewMax = clip.y + halfViewSize-m_diff.y;

                   m_targetBar = verticalScrollBar;
                   UpdateScrollBarPos(viewMin, viewMax, intViewSize);
			   }
		}
		else if (recalculateBounds)
		{
			mCalculatedBounds = false;
		}
	}

	void UpdateScrollBarPos(float view_min,float view_max,float view_size)
	{
		// A zero length means no count has been reported yet, or the count was zero, so the bars
		// keep their values.
		if(m_maxSize == 0)
		{
			return;
		}

		mIgnoreCallbacks = true;
		float fData = 0f;

		if(m_maxSize > view_size)
		{
			float diff = m_maxSize - view_size;
			if(Mathf.Abs(diff) < 0.001f)
			{
				fData = 0;
			}
			else
			{
				// Example: length 1000, view 400 and viewMax -300 give 300 / 600 = 0.5.
				fData = - view_max / diff;
			}
				
		}
		else if(view_max >= 0f)
		{
			fData = 0f;	
		}
		else
		{
			fData = 1f;
		}

		m_targetBar.value = Mathf.Clamp01(fData);

		UIScrollBar sb = m_targetBar as UIScrollBar;
		if(sb != null)
		{
			float max = Mathf.Max(view_max,0);
			float min = Mathf.Min(view_min,-m_maxSize);			
			// Content is taken to span 0 to -m_maxSize. With viewMax -300 and viewMin -700, the
			// span is 1000, the scale is 2.5 and barSize is 0.4.
			float fScale = Mathf.Max(1f, (max - min) / view_size);
			sb.barSize = 1f / fScale;
		}

		mIgnoreCallbacks = false;
	}
}
