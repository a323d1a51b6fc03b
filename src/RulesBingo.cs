using System.Collections.Generic;
using TableHeader;

/// <summary>
/// Bingo: each player has a 4x4 card of target numbers (Pack_MatchInfo's number lists, row by
/// row) and marks the number of each hit. The players take turns for the game's arrows; the total
/// score holds the completed lines as BingoCompleteType flags. More lines win, equal lines draw,
/// and a player reaching EndScore lines ends the game at once.
/// </summary>
public class RulesBingo : PlayRule
{
    [System.Flags]
    public enum BingoCompleteType
    {
        Row1 = 1 << 0,
        Row2 = 1 << 1,
        Row3 = 1 << 2,
        Row4 = 1 << 3,
        Column1 = 1 << 4,
        Column2 = 1 << 5,
        Column3 = 1 << 6,
        Column4 = 1 << 7,
        Diagonal_1 = 1 << 8,    // bottom-left to top-right
        Diagonal_2 = 1 << 9,    // top-left to bottom-right
    }

    const int SIZE = 4;
    const int LINE_COUNT = 10;

    int m_endLines;

    public override void SetGameEnv(IngameData data, TableHeader_FieldData field_data, List<Player> players, int rand_seed, int rand_count)
    {
        base.SetGameEnv(data, field_data, players, rand_seed, rand_count);
        InGameManager manager = VolatileMonoSingleton<InGameManager>.Instance_noneCreate;
        int pvp_id = (manager != null) ? manager.GetPvPTableID() : Singleton<GlobalData>.Instance.selected_pvp_id;
        TableHeader_PvPStageInfo info = TableManager.GetData<TableHeader_PvPStageInfo>(TableManager.TableType.PvPStageInfo, pvp_id);
        m_endLines = (info != null) ? info.EndScore : 0;
        // Without the server's cards each player draws one from the match seed.
        for (int i = 0, max = m_players.Count; i < max; ++i)
        {
            if (m_players[i].GetRandomData().Count >= SIZE * SIZE)
            {
                continue;
            }
            List<short> card = new List<short>();
            for (short n = 1; n <= SIZE * SIZE; ++n)
            {
                card.Insert(m_random.GetRange(i, 0, card.Count + 1), n);
            }
            m_players[i].AddRandomData(card);
        }
    }

    static int GetCell(int line, int i)
    {
        if (line < SIZE) return line * SIZE + i;
        if (line < SIZE * 2) return i * SIZE + (line - SIZE);
        return (line == SIZE * 2) ? (i + 1) * (SIZE - 1) : i * (SIZE + 1);
    }

    static int GetLine(BingoCompleteType type)
    {
        int line = 0;
        while ((1 << line) != (int)type) ++line;
        return line;
    }

    static int GetCompleteLines(Player player)
    {
        List<short> card = player.GetRandomData();
        int lines = 0;
        if (card.Count < SIZE * SIZE)
        {
            return lines;
        }
        for (int line = 0; line < LINE_COUNT; ++line)
        {
            int i = 0;
            while (i < SIZE && player.IsGained(card[GetCell(line, i)])) ++i;
            if (i == SIZE) lines |= 1 << line;
        }
        return lines;
    }

    public static int GetBingoCount(Player player)
    {
        int count = 0;
        for (int lines = GetCompleteLines(player); lines != 0; lines &= lines - 1) ++count;
        return count;
    }

    /// <summary>
    /// The number still missing when the line lacks exactly one; 0 otherwise.
    /// </summary>
    public static int GetEmptyScore(BingoCompleteType type, Player player)
    {
        List<short> card = player.GetRandomData();
        if (card.Count < SIZE * SIZE)
        {
            return 0;
        }
        int line = GetLine(type), empty = 0, empty_count = 0;
        for (int i = 0; i < SIZE; ++i)
        {
            short number = card[GetCell(line, i)];
            if (!player.IsGained(number))
            {
                empty = number;
                ++empty_count;
            }
        }
        return (empty_count == 1) ? empty : 0;
    }

    protected override void OnRecord(Player player, int score)
    {
        player.AddToTotalRecord(GetCompleteLines(player) - player.GetTotalScore());
    }

    protected override bool IsRoundOver()
    {
        return m_endLines > 0 && m_players.Exists(r => GetBingoCount(r) >= m_endLines);
    }

    protected override int GetResult(Player player)
    {
        return GetBingoCount(player);
    }

    public override float GetRoundStartDelay() { return 3f; }
}
