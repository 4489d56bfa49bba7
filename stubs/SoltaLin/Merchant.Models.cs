// Stand-in for the maker's integral and merchant model libraries (SoltaLin.Integral.Model,
// SoltaLin.ModelExtension, not available here): the rows of the merchant database (Stubs.MerchantDb) with
// the members the merchant home page reads.
using System;

namespace SoltaLin.Integral.Model
{
    public enum SettleStatus { Unsettled = 0, Settled = 1 }

    public class MerchantReward
    {
        public int ID { get; set; }
        public decimal RewardMoney { get; set; }
        public SettleStatus SettleStatus { get; set; }
        public string RewardNoteID { get; set; }
        public decimal TotalAmount { get; set; }
        public DateTime AddTime { get; set; }
        public int RecommendMerchantID { get; set; }
        public int BussinsID { get; set; }
    }

    public class PopularizePosition { public int ID { get; set; } public string WalletId { get; set; } }

    public class MRangeMerchant { public decimal RewardMoney { get; set; } }
}

namespace SoltaLin.ModelExtension
{
    public class PResult<T> { public T Content { get; set; } }

    public class MApp_L_ComMerchants { public int ID { get; set; } public string Name { get; set; } }
}
