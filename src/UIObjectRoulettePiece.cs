/*
 * Fills the slices of a roulette wheel with panel rows. SetPieceItems turns the roulette row's
 * comma-separated panel ids into panel rows and keeps the DisplayPriority 2 ones aside. After the
 * given rotation, any slice landing in the 0–36 degree window gets one randomly chosen priority-2
 * panel and every other slice a random panel. SetRewardPiece later repaints the slice that lands
 * in that window after the rotation plus 216 degrees. It uses the panel whose RewardID matches the
 * won reward, so it is meant to follow SetPieceItems.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TableHeader;

public class UIObjectRoulettePiece : MonoBehaviour {
    [SerializeField]
    private UIObjectRoulettePieceItem[]     objPiece;

    /// <summary>
    /// Panels gathered by SetPieceItems; the shown code only appends, so a later call's random
    /// picks also draw from panels added by earlier calls.
    /// </summary>
    private List<TableHeader_RoulettePannel>   _list_pannel = new List<TableHeader_RoulettePannel>();

    //--------------------------------------------------------------------------------
	void Awake () {

    }

    //--------------------------------------------------------------------------------
    void OnIn(bool isFirstCall) {
		
	}

    //--------------------------------------------------------------------------------
    public void SetPieces(float rotate) {
        for (int i=0, loop=objPiece.Length; i<loop; i++) {
            float origin    = objPiece[i].transform.localEulerAngles.z;
            float dest      = origin + rotate;

            if (dest > 360) {
                dest -= 360;
            }
            else if (dest <= 0) {
                dest += 360;
            }
        }
    }

    public void SetPieceItems(TableHeader_Roulette roulette_data, float rotate) {
        List<TableHeader_RoulettePannel> list_only_high_rare = new List<TableHeader_RoulettePannel>();

        // Each id goes through int.Parse, which throws on an entry that is not a number, such as
        // the empty one left by a trailing comma.
        string[] pannel_ids = roulette_data.PannelIDs.Split(new char[]{ ',' });
        for(int i=0; i<pannel_ids.Length; ++i) {
            TableHeader_RoulettePannel pannel_data = TableManager.GetData<TableHeader_RoulettePannel>(TableManager.TableType.RoulettePannel, int.Parse(pannel_ids[i]));

            // Priority-2 panels are also added to the general list below, so they can still show
            // up on other slices by chance.
            if (pannel_data.DisplayPriority == 2) {
                list_only_high_rare.Add(pannel_data);
            }

            _list_pannel.Add(pannel_data);
        }

        // Random.Range with ints excludes the upper bound, so Count covers every high-priority
        // panel; with none, no slice gets a high-priority panel.
        TableHeader_RoulettePannel display_only_high = list_only_high_rare.Count > 0 ? list_only_high_rare[Random.Range(0, list_only_high_rare.Count)] : null;

        for (int i=0, loop=objPiece.Length; i<loop; i++) {
            float origin    = objPiece[i].transform.localEulerAngles.z;
            // localEulerAngles.z lies in [0, 360), and one wrap step keeps dest in (0, 360] for
            // rotate within (-360, 360]; origin 330 plus rotate 50 gives 380, wrapped to 20.
            float dest      = origin + rotate;

            if (dest > 360) {
                dest -= 360;
            }
            else if(dest <= 0) {
                dest += 360;
            }

            // The window spans one tenth of the circle with both ends inclusive; every slice that
            // lands inside it gets the same high-priority panel.
            if (display_only_high != null && dest >= 0 && dest <= 36) {
                objPiece[i].SetData(display_only_high);
            }
            else {
                // Picks are independent and uniform over all collected panels, so neighbouring
                // slices can repeat a panel.
                objPiece[i].SetData(_list_pannel[Random.Range(0, _list_pannel.Count)]);
            }
        }
    }

    public void SetRewardPiece(int reward_id, float rotate) {
        for (int i = 0, loop = objPiece.Length; i < loop; i++) {
            float origin    = objPiece[i].transform.localEulerAngles.z;
            // The 216-degree offset is added before the slice's own angle; rotate 180 gives 396,
            // wrapped to 36, so a slice at origin 0 ends at 36 and falls in the window.
            float move      = rotate + 216f;

            if (move > 360) {
                move -= 360;
            }
            else if (move <= 0) {
                move += 360;
            }

            float dest = origin + move;

            if (dest > 360) {
                dest -= 360;
            }
            else if (dest <= 0) {
                dest += 360;
            }

            // Slices outside the window keep the panels SetPieceItems gave them.
            if (dest >= 0 && dest <= 36) {
                // Walks the whole panel table, not only the panels listed for this roulette.
                IEnumerable<KeyValuePair<int, TableHeader_RoulettePannel>> enumable = Singleton<TableDataManager>.Instance.GetEnumerable<int, TableHeader_RoulettePannel>();

                if (enumable != null) {
                    foreach (KeyValuePair<int, TableHeader_RoulettePannel> pair in enumable) {
                        TableHeader_RoulettePannel roulette_data = pair.Value;

                        // Each matching panel overwrites the slice in turn, so when several share
                        // the reward id the last one enumerated stays.
                        if (roulette_data.RewardID == reward_id) {
                            // 최초에 걸려나온 보상에 관한 Pannel
                            TableHeader_RoulettePannel data = TableManager.GetData<TableHeader_RoulettePannel>(TableManager.TableType.RoulettePannel, roulette_data.ID);
                            objPiece[i].SetData(data);
                        }
                    }
                }
            }
        }
    }
}
