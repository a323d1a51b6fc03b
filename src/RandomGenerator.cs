using System;

/// <summary>
/// Seeded random numbers in independent sequences, one per index, so every client given the same
/// seed draws the same numbers for the same round.
/// </summary>
public class RandomGenerator
{
    private Random[] m_sequences;

    public void Init(int seed, int count)
    {
        m_sequences = new Random[count];
        for (int i = 0; i < count; ++i)
        {
            m_sequences[i] = new Random(seed + i);
        }
    }

    /// <summary>
    /// A number from min up to but not including max, from the sequence of the index.
    /// </summary>
    public int GetRange(int index, int min, int max)
    {
        return m_sequences[index % m_sequences.Length].Next(min, max);
    }
};
