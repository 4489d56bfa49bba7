// The store's lists for the merchant pages: the wallet holders' app users (user centre), the alliance
// merchants of the schools (campus-card service) and the business categories of the merchant data service.
using System.Collections.Generic;
using SoltaLin.UserWcf.Agent.Common;

namespace Stubs
{
    internal class AppUserRow : MUserModel
    {
        public string WalletID { get; set; }
    }

    internal class SchoolPartnerRow
    {
        public int SchoolId { get; set; }
        public int MerchantId { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Discount { get; set; }
    }

    internal class BussinsRow
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    internal partial class StoreData
    {
        public List<AppUserRow> AppUsers { get; set; } = new List<AppUserRow>();
        public List<SchoolPartnerRow> SchoolPartners { get; set; } = new List<SchoolPartnerRow>();
        public List<BussinsRow> MerchantBussins { get; set; } = new List<BussinsRow>();
    }
}
