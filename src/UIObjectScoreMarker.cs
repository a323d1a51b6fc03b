/*
 * Fills a fixed set of labels from a list of scores. Labels past the end of the list are blanked,
 * and list entries beyond the label count are ignored. For example, 3 labels with the list [5, 7]
 * show "5", "7" and "".
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIObjectScoreMarker : MonoBehaviour
{
	[SerializeField]
	private UILabel[] labelScores;

	public void SetData(List<short> list)
	{
		int i = 0;
		int num = this.labelScores.Length;
		while (i < num)
		{
			if (i < list.Count)
			{
				this.labelScores[i].text = list[i].ToString();
			}
			else
			{
				this.labelScores[i].text = string.Empty;
			}
			i++;
		}
	}

	public void Clear()
	{
		int i = 0;
		int num = this.labelScores.Length;
		while (i < num)
		{
			this.labelScores[i].text = string.Empty;
			i++;
		}
	}
}
