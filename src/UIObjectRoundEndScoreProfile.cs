/*
 * One player's row on the round-end board: name, one label per set score and a total. SetData
 * writes the scores of sets 0 to set_count-1 and writes the total alongside each one. Sets beyond
 * the available labels are skipped.
 */
using UnityEngine;

public class UIObjectRoundEndScoreProfile : MonoBehaviour {
    [SerializeField]
    private UILabel                 labelPlayerName;

    [SerializeField]
    private UILabel                 labelSetPoints;

    [SerializeField]
    private UILabel[]               labelScores;

    //--------------------------------------------------------------------------------
	void Awake () {
        labelPlayerName.text        = string.Empty;
        // The labels start blank, so sets that are never reported stay empty.
        Clear();
	}

    //--------------------------------------------------------------------------------
    public void SetData(Player player, byte set_count) {
        labelPlayerName.text        = player.NickName;
        for (byte i=0; i<set_count; i++) {
            // The same total is rewritten on every pass; with set_count 0 only the name changes.
            UpdateScore(i, player.GetScore(i), player.GetTotalScore());
        }
    }

    private void Clear() {
        labelSetPoints.text         = string.Empty;

        for(int i=0; i<labelScores.Length; i++) {
            labelScores[i].text     = string.Empty;
        }
    }

    private void UpdateScore(byte set_num, int round_score, int set_point) {
        // With 5 labels and set_count 7, sets 5 and 6 return here and are not shown.
        if (set_num >= labelScores.Length) {
            return;
        }

        labelScores[set_num].text   = round_score.ToString();
        labelSetPoints.text         = set_point.ToString();
    }
}
