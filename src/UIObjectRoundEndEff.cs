/*
 * Round-end banner that shows the round number and moves a turn cursor along a row. While enabled,
 * it redraws both players' per-round scores whenever the round-score event fires. Show records the
 * round and restarts the object, which re-registers the handler. The handler fills scores[0] from
 * the local user and scores[1] from the rival, up to the round stored by the last Show.
 */
using UnityEngine;

public class UIObjectRoundEndEff : MonoBehaviour {
    [SerializeField]
    private UILabel                 labelRound;

    [SerializeField]
    private GameObject              objActiveTurn;

    [SerializeField]
    private UIObjectRoundEndScoreProfile[] scores;

    [SerializeField]
    private float                   CursorWidth = 40.0f;

    private int                     m_currRound;

    private float                   m_orgActiveTurnPosX;

    //--------------------------------------------------------------------------------
	void Awake () {
        // The cursor's starting x is read once, so each Show offsets from the original spot and
        // not from the last one.
        m_orgActiveTurnPosX = objActiveTurn.transform.localPosition.x;
    }

    //--------------------------------------------------------------------------------
    private void OnEnable() {
        // Registration follows enable state, so the banner only reacts to round scores while it is
        // active.
        EventManager.SetRoundScoreEvent(OnRoundScore, true);
    }

    //--------------------------------------------------------------------------------
    private void OnDisable() {
        EventManager.SetRoundScoreEvent(OnRoundScore, false);
    }

    //--------------------------------------------------------------------------------
    private void OnRoundScore(PlayRule.RoundInfo info, Player player) {
        // Round scores come from UserManager rather than the event's arguments; the byte cast
        // wraps rounds above 255.
        scores[0].SetData(Singleton<UserManager>.Instance.LocalUser.playerData, (byte)m_currRound);
        scores[1].SetData(Singleton<UserManager>.Instance.RivalUser.playerData, (byte)m_currRound);
    }

    //--------------------------------------------------------------------------------
    public void Show(int round) {
        labelRound.text             = round.ToString();

        // Turning the object off and on forces OnDisable then OnEnable, re-registering the event
        // and restarting whatever plays on enable.
        gameObject.SetActive(false);
        gameObject.SetActive(true);

        m_currRound = round;

        Vector3 pos                 = objActiveTurn.transform.localPosition;
        // Round 1 stays at the original x; round 3 with CursorWidth 40 moves the cursor 80 units
        // right.
        pos.x                       = m_orgActiveTurnPosX + (m_currRound - 1)*CursorWidth;

        objActiveTurn.transform.localPosition = pos;
    }

    public void Clear() {
        gameObject.SetActive(false);
    }
}
