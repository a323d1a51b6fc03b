/*
 * Draws one player's bingo card as a row-major grid four cells wide. Load puts the player's
 * numbers into the cells, indexes the cells by number, and measures the grid from the label
 * positions. UpdateScores marks the most recently called number, and when the total score bitmask
 * changes it lays out one line sprite for each completed column, row and diagonal. Sprite slots
 * are filled in the fixed order Column1 to Column4, Row1 to Row4, then the two diagonals, so a
 * slot index is not tied to a line type. Clear has to run before another Load, because the number
 * index rejects duplicate keys.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIObjectBingoScoreProfile : MonoBehaviour {
	/// <summary>
	/// A square's diagonal is its side times about 1.4142, so diagonal lines are lengthened from
	/// the default width by this factor.
	/// </summary>
	const float ROOT_2 = 1.4142f;

	[System.Serializable]
	public class Data {
		public UILabel labelData;
		public GameObject objActivated;

		/// <summary>
		/// A fresh cell shows its number in white with the overlay hidden; Activate turns the text
		/// black.
		/// </summary>
		public void Init(short number) {
			if(labelData != null) {
				labelData.text = number.ToString();
				labelData.color = Color.white;
			}
			Clear();
		}

		public void Activate() {
			if(labelData != null)	{
				labelData.color = Color.black;
			}
			objActivated.SetActive(true);
		}

		public void Clear() {
			objActivated.SetActive(false);
		}
	}

	
	[SerializeField]
	Data[]          dataBingo;
	/// <summary>
	/// Maps a card number to its cell so that a called number can be found directly.
	/// </summary>
	Dictionary<short, Data>	m_dicData = new Dictionary<short, Data>();

	[SerializeField]
	UISprite[]      sprCompleteLines;

	[SerializeField]
	Animation[]     aniBingoScore;

	/// <summary>
	/// The last total score seen, tested bit by bit against the BingoCompleteType flags;
	/// m_nPrevBingoCount is how many lines were drawn for it.
	/// </summary>
	int	m_nTotalScoreState = 0;
	int m_nPrevBingoCount = 0;

	float   m_fDefaultLineWidth;
	float   m_fXLineCenterPos;
	float   m_fYLineCenterPos;
	float   m_fRowStartPos;
	float   m_fColumnStartPos;
	float   m_fCellWidthSize;
	float   m_fCellHeightSize;

	public void Load(Player data) {
		// Cell i gets list[i]. A number that appears twice in the list makes Dictionary.Add throw.
		List<short> list = data.GetRandomData();
		for(int i=0, count=list.Count; i<count; ++i) {
			dataBingo[i].Init(list[i]);
			m_dicData.Add(list[i], dataBingo[i]);
		}

		ClearLines();

		// The width of the first line sprite is the length used for rows and columns.
		m_fDefaultLineWidth = sprCompleteLines[0].width;

		// With cell 0 at x -90 and cell 1 at x -30 the cell width is 60; with cell 0 at y 90 and
		// cell 4 at y 30 the cell height is 60.
		m_fCellWidthSize = (dataBingo[1].labelData).transform.localPosition.x - (dataBingo[0].labelData).transform.localPosition.x;
		m_fCellHeightSize = (dataBingo[0].labelData).transform.localPosition.y - (dataBingo[4].labelData).transform.localPosition.y;

		// The centres lie midway between the first and last cells, so cell 0 at x -90 and cell 3
		// at x 90 give an x centre of 0.
		m_fXLineCenterPos = ((dataBingo[0].labelData).transform.localPosition.x + (dataBingo[3].labelData).transform.localPosition.x) * 0.5f;
		m_fYLineCenterPos = ((dataBingo[0].labelData).transform.localPosition.y + (dataBingo[12].labelData).transform.localPosition.y) * 0.5f;


		m_fColumnStartPos = (dataBingo[0].labelData).transform.localPosition.x;
		m_fRowStartPos = (dataBingo[0].labelData).transform.localPosition.y;
	}	

	public int UpdateScores(Player data) {
		int totalCount = data.GetTotalCount();
		if(totalCount > 0) {
			// Only the latest score entry is marked on each call; cells marked earlier stay
			// marked, and a number that is not on the card is ignored.
			short number = (short)data.GetScoreAt((byte)(totalCount-1));
			if(m_dicData.ContainsKey(number)) {
				m_dicData[number].Activate();
			}
		}
		int added = 0;
		int index = 0;
		int totalScore = data.GetTotalScore();
		// Lines are redrawn only when the bitmask changes, and slots are filled again from 0, so a
		// newly completed column can move an existing row line to a later sprite.
		if(totalScore != m_nTotalScoreState) {
			m_nTotalScoreState = totalScore;
			if(m_nTotalScoreState > 0) {
				if(ApplyCompleteType(index, RulesBingo.BingoCompleteType.Column1)) {
					index++;
				}
				if(ApplyCompleteType(index, RulesBingo.BingoCompleteType.Column2)) {
					index++;
				}
				if(ApplyCompleteType(index, RulesBingo.BingoCompleteType.Column3)) {
					index++;
				}
				if(ApplyCompleteType(index, RulesBingo.BingoCompleteType.Column4)) {
					index++;
				}
				if(ApplyCompleteType(index, RulesBingo.BingoCompleteType.Row1)) {
					index++;
				}
				if(ApplyCompleteType(index, RulesBingo.BingoCompleteType.Row2)) {
					index++;
				}
				if(ApplyCompleteType(index, RulesBingo.BingoCompleteType.Row3)) {
					index++;
				}
				if(ApplyCompleteType(index, RulesBingo.BingoCompleteType.Row4)) {
					index++;
				}
				if(ApplyCompleteType(index, RulesBingo.BingoCompleteType.Diagonal_1)) {
					index++;
				}
				if(ApplyCompleteType(index, RulesBingo.BingoCompleteType.Diagonal_2)) {
					index++;
				}
				// If 1 line was drawn before and the Column2 and Row3 bits are now set, index ends
				// at 2 and added is 1.
				added = index - m_nPrevBingoCount;

				m_nPrevBingoCount = index;
			} else {
				// A score of zero hides every line and resets the count; added stays 0.
				m_nPrevBingoCount = 0;
				ClearLines();
			}
		}
		return added;
	}

	bool ApplyCompleteType(int index, RulesBingo.BingoCompleteType type) {
		// Returns false for an unset flag or when no sprite slot is left, so the caller's index
		// counts only the lines actually drawn.
		if((m_nTotalScoreState & (int)type) == 0) {
			return false;
		}
		if(index >= sprCompleteLines.Length) {
			return false;
		}

		UISprite	targetObj = sprCompleteLines[index];

		Vector3		position = Vector3.zero;
		Quaternion 	rotation = Quaternion.identity;
		float 		width	 = m_fDefaultLineWidth;

		switch(type) {
		case RulesBingo.BingoCompleteType.Column1:
			// A column is a line turned 90 degrees and centred vertically; each later column moves
			// one cell width to the right.
			position	= new Vector3(m_fColumnStartPos, m_fYLineCenterPos, 0);
			rotation    = Quaternion.Euler(new Vector3(0,0,90));
			break;

		case RulesBingo.BingoCompleteType.Column2:
			position	= new Vector3(m_fColumnStartPos + m_fCellWidthSize, m_fYLineCenterPos, 0);
			rotation    = Quaternion.Euler(new Vector3(0,0,90));
			break;

		case RulesBingo.BingoCompleteType.Column3:
			position    = new Vector3(m_fColumnStartPos + m_fCellWidthSize * 2, m_fYLineCenterPos, 0);
			rotation    = Quaternion.Euler(new Vector3(0,0,90));
			break;

		case RulesBingo.BingoCompleteType.Column4:
			position    = new Vector3(m_fColumnStartPos + m_fCellWidthSize * 3, m_fYLineCenterPos, 0);
			rotation    = Quaternion.Euler(new Vector3(0,0,90));
			break;

		// A row is not rotated; each later row moves one cell height down, because y falls toward
		// the bottom of the card.
		case RulesBingo.BingoCompleteType.Row1:
			position	= new Vector3(m_fXLineCenterPos, m_fRowStartPos, 0);
			break;

		case RulesBingo.BingoCompleteType.Row2:
			position	= new Vector3(m_fXLineCenterPos, m_fRowStartPos - m_fCellHeightSize, 0);
			break;

		case RulesBingo.BingoCompleteType.Row3:
			position    = new Vector3(m_fXLineCenterPos, m_fRowStartPos - (m_fCellHeightSize * 2), 0);
			break;

		case RulesBingo.BingoCompleteType.Row4:
			position    = new Vector3(m_fXLineCenterPos, m_fRowStartPos - (m_fCellHeightSize * 3) , 0);
			break;

		// Both diagonals pass through the grid centre, one at 45 degrees and the other at -45
		// degrees.
		case RulesBingo.BingoCompleteType.Diagonal_1:
			position		= new Vector3(m_fXLineCenterPos, m_fYLineCenterPos, 0);
			rotation        = Quaternion.Euler(new Vector3(0,0,45));
			width 			= m_fDefaultLineWidth * ROOT_2;
			break;

		case RulesBingo.BingoCompleteType.Diagonal_2:
			position		= new Vector3(m_fXLineCenterPos, m_fYLineCenterPos, 0);
			rotation        = Quaternion.Euler(new Vector3(0,0,-45));
			width 			= m_fDefaultLineWidth * ROOT_2;
			break;
		}

		targetObj.gameObject.SetActive(true);
		// The width is truncated to a whole number, so a default of 240 gives a diagonal of 339.
		targetObj.width = (int)width;
		Transform tr 		 = targetObj.transform;
		tr.localRotation = rotation;
		tr.localPosition = position;

		// A slot plays its score animation only if it has one.
		if(index < aniBingoScore.Length) {
			aniBingoScore[index].Play();
		}

		return true;
	}

	void ClearLines() {
		for(int i=0, count=sprCompleteLines.Length; i<count; ++i)
		{
			sprCompleteLines[i].gameObject.SetActive(false);
		}

		for(int i=0, count=aniBingoScore.Length; i<count; ++i) {
			AniUtility.Reset(aniBingoScore[i]);
		}
	}

	/// <summary>
	/// Hides the cell overlays but leaves their text and colour; the next Load's Init sets them
	/// again.
	/// </summary>
	public void Clear() {
		m_nTotalScoreState = 0;
		m_nPrevBingoCount = 0;

		m_dicData.Clear();


		for(int i=0, count = dataBingo.Length; i<count; ++i) {
			dataBingo[i].Clear();
		}

		ClearLines();		
	}

}
