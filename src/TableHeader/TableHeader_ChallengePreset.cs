/*
 * Row shape for ChallengePreset; ChallengeIds stays one unsplit string.
 */
namespace TableHeader
{
    public class TableHeader_ChallengePreset
    {
        public int ID { get; set; }
        public string ChallengeIds { get; set; }
    }
}
