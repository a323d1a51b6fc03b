/*
 * Carries a list of PeriodRewardItem entries, empty by default.
 */
using System.Collections.Generic;

namespace NetworkCommon
{
    public class Pack_PeriodRewardItem : Packable
    {
        public List<PeriodRewardItem> list = new List<PeriodRewardItem>();
    }
}
