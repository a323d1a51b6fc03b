/*
 * Per-player score panel during a match, with a points label, set-trophy slots that each have an
 * animation, and a shoot-off distance readout. m_stateScore is a bitmask of the trophy slots that
 * reached GainTrophy. PlayShootoffStartEffects later uses it to replay the entry effect only on
 * those slots. SetPlayState switches between normal play (empty trophies, no shoot-off) and
 * extended mode (trophies hidden, shoot-off shown at 0), and Clear resets both plus the mask.
 */
using UnityEngine;

public class UIObjectRoundScoreProfile : MonoBehaviour {
    [SerializeField]
    private UILabel                 labelPoints;

    [SerializeField]
    private Animation               aniSetScore;

    [SerializeField]
    private TrophyData[]            dataTrophy;

    [SerializeField]
    private ShootoffData            dataShootOff;

    /// <summary>
    /// Bit i is set once trophy slot i has played GainTrophy; cleared only by Clear.
    /// </summary>
    private int                     m_stateScore;

    //--------------------------------------------------------------------------------
    [System.Serializable]
    public class TrophyData {
        public enum GainState {
            None = 0,
            GainTrophy,
            GainFail,
            ShootoffEnterEff,
        };

        public GameObject[]          objTrophy;
        public Animation             aniCtrl;
        public GameObject            objRoot;

        /// <summary>
        /// Shared clip names: index 0 serves GainTrophy and the reset pose, 1 serves GainFail, 2
        /// serves the shoot-off entry effect.
        /// </summary>
        private static string[]      GAIN_TROPHY_ANI_NAMES   = new string[] { "TrophyGetUi", "TrophyDraw", "TrophyShootOff" };

        public void SetActive(GainState state) {
            // The slot's root is shown for every state, None included.
            objRoot.SetActive(true);

            switch (state) {
                // None hides the trophy objects and rewinds the gain clip to its start without
                // playing it.
                case GainState.None: {
                    for (int i=0, loop=objTrophy.Length; i<loop; i++) {
                        objTrophy[i].SetActive(false);
                    }

                    AniUtility.Reset(aniCtrl, GAIN_TROPHY_ANI_NAMES[0]);
                } break;

                case GainState.GainFail: {
                    for (int i = 0, loop = objTrophy.Length; i < loop; i++) {
                        objTrophy[i].SetActive(true);
                    }

                    AniUtility.ResetPlay(aniCtrl, GAIN_TROPHY_ANI_NAMES[1]);
                } break;

                case GainState.GainTrophy: {
                    for (int i = 0, loop = objTrophy.Length; i < loop; i++) {
                        objTrophy[i].SetActive(true);
                    }

                    AniUtility.ResetPlay(aniCtrl, GAIN_TROPHY_ANI_NAMES[0]);
                } break;

                case GainState.ShootoffEnterEff: {
                    for (int i = 0, loop = objTrophy.Length; i < loop; i++) {
                        objTrophy[i].SetActive(true);
                    }

                    AniUtility.ResetPlay(aniCtrl, GAIN_TROPHY_ANI_NAMES[2]);
                } break;
            }
        }

        /// <summary>
        /// Rewinds the gain clip before hiding so the slot starts from its first frame when shown
        /// again.
        /// </summary>
        public void Clear() {
            AniUtility.Reset(aniCtrl, GAIN_TROPHY_ANI_NAMES[0]);
            objRoot.SetActive(false);
        }
    }

    //--------------------------------------------------------------------------------
    [System.Serializable]
    public class ShootoffData {
        public GameObject            objRoot;
        public UILabel               labelScore;

        public void Clear() {
            objRoot.SetActive(false);
        }

        public void SetData(float score) {
            objRoot.SetActive(true);
            // "F2" keeps two decimals, so 3.14159 shows as "3.14".
            labelScore.text         = string.Format("{0:F2}", score);
        }
    }

    //--------------------------------------------------------------------------------
    public Vector3 GetEffDestPos(Player player) {
        // Gives the world position of the points label, for an effect to travel to.
        return labelPoints.transform.position;
    }

    public void UpdateScore(int score) {
        labelPoints.text            = score.ToString();
    }

    public void UpdateScore(ushort distance) {
        // ushort.MaxValue is treated as no distance, leaving the shoot-off readout unchanged.
        if (distance == ushort.MaxValue) {
            return;
        }

        // The raw distance is converted through CommonDefines.GetShootoffDistance before display,
        // which also shows the shoot-off root.
        dataShootOff.SetData(CommonDefines.GetShootoffDistance(distance));
    }

    public void UpdateRound() {
        // Unlike Clear, this keeps trophies and the shoot-off root as they are and only resets the
        // two texts.
        labelPoints.text            = "0";
        dataShootOff.labelScore.text = "-";

    }

    public void PlayTurnAni(string ani_name) {
        AniUtility.ResetPlay(aniSetScore, ani_name);
    }

    public void Clear() {
        labelPoints.text            = "0";
        aniSetScore.Stop();

        for (int i = 0, loop = dataTrophy.Length; i < loop; i++) {
            dataTrophy[i].Clear();
        }

        dataShootOff.Clear();

        // Forgets every won slot, so no shoot-off entry effect plays until GainTrophy is played
        // again.
        m_stateScore = 0;
    }

    public void SetPlayState(bool is_extended_mode) {
        if (!is_extended_mode) {
            dataShootOff.Clear();

            for (int i=0, loop=dataTrophy.Length; i<loop; i++) {
                dataTrophy[i].SetActive(TrophyData.GainState.None);
            }
        }
        else {
            for (int i = 0, loop = dataTrophy.Length; i < loop; i++) {
                dataTrophy[i].Clear();
            }

            dataShootOff.SetData(0);
        }
    }

    public void PlayGainSetScoreAni(int index, TrophyData.GainState state) {
        // Indexes past the end are ignored; the index must not be negative, as it is used directly
        // below.
        if (dataTrophy.Length <= index) {
            return;
        }

        dataTrophy[index].SetActive(state);

        if (state == TrophyData.GainState.GainTrophy) {
            // Masking with 0x1F keeps the shift within 0–31; index 2 sets the bit of value 4.
            m_stateScore |= (1 << (index & 0x1F));
        }
    }

    public void PlayShootoffStartEffects() {
        for (int i=0, loop=dataTrophy.Length; i<loop;i++) {
            // Slots that never reached GainTrophy are skipped.
            if ((m_stateScore & (1 << (i & 0x1F))) == 0) {
                continue;
            }

            dataTrophy[i].SetActive(TrophyData.GainState.ShootoffEnterEff);
        }
    }
}
