/*
 * Keeps both players' in-game bingo boards, mapping each Player to a profile widget so that the
 * local player always uses slot 0. SetData has to run once per match before Activate and
 * UpdateScore. Clear has to run before SetData is called again, because Dictionary.Add throws on a
 * key that is already present.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIObjectBingoScoreBoard : MonoBehaviour {
	[SerializeField]
	UIObjectBingoScoreProfile[]	scores;

	[SerializeField]
	UISprite					sprTimer;

	bool						m_isAwaken = false;
	Dictionary<Player, UIObjectBingoScoreProfile>	m_dicScores = new Dictionary<Player, UIObjectBingoScoreProfile>();

	void Awake() {
		Awaken();
	}

	void Awaken() {
		if(m_isAwaken) {
			return;
		}
		
		m_isAwaken = true;
	}

	public void SetData(Player player1, Player player2) {
		Awaken();
		if(Singleton<UserManager>.Instance.IsLocalPlayer(player1)) {
			m_dicScores.Add(player1, scores[0]);
			m_dicScores.Add(player2, scores[1]);
		} else {
			m_dicScores.Add(player2, scores[0]);
			m_dicScores.Add(player1, scores[1]);
		}
	}



	public void Activate() {
		Dictionary<Player, UIObjectBingoScoreProfile>.Enumerator enumerator = m_dicScores.GetEnumerator();
		while(enumerator.MoveNext()) {
			var data = enumerator.Current;
			data.Value.Load(data.Key);
		}
	}

	public bool UpdateScore() {
		bool isAdded = false;
		Dictionary<Player, UIObjectBingoScoreProfile>.Enumerator enumerator = m_dicScores.GetEnumerator();
		while(enumerator.MoveNext()) {
			var data = enumerator.Current;
			// UpdateScores returns how many lines have newly been completed, so one line sound
			// plays however many lines either player completes in the same update.
			int count = data.Value.UpdateScores(data.Key);
			if(count > 0) {
				isAdded = true;
			}
		}
		
		if(isAdded)	{
			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_BINGOLINE);
		}
		return isAdded;
	}


	public virtual void Clear() {
		m_dicScores.Clear();

		for(int i=0, count=scores.Length; i<count; ++i) {
			scores[i].Clear();
		}
	}
}
