// Stand-in for the campus-card service (Go.WechatBusiness.Common.WechatBusiness.Service, a remote service not
// available here): the alliance merchants of a school, from the store's SchoolPartners (seed.json); and the
// JSON reader that goes with it.
using System.Collections.Generic;
using System.Linq;
using Go.Wallet.Model.UserGrid.SchoolPartner;
using SoltaLin.NetFrameWork.Common.Code;
using Stubs;

namespace Go.Wallet.Model.UserGrid.SchoolPartner
{
    public class SchoolInfo { public string SchoolGuid { get; set; } public int SignMethod { get; set; } }

    public class SchoolPartnerView
    {
        public int MerchantId { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Discount { get; set; }
    }
}

namespace Go.WechatBusiness.Common.WechatBusiness
{
    public static class Service
    {
        /// <summary>The alliance merchants of the school (SchoolGuid: the school's company id); fails for an unknown school.</summary>
        public static object GetSchoolPartner(SchoolInfo school)
        {
            lock (Store.Lock)
            {
                if (!int.TryParse(school?.SchoolGuid, out var schoolId) || Store.Company(schoolId) == null) return new Result(false, "学校不存在");
                return new Result<List<SchoolPartnerView>>(true, "查询成功", Store.Data.SchoolPartners.Where(p => p.SchoolId == schoolId)
                    .Select(p => new SchoolPartnerView { MerchantId = p.MerchantId, Name = p.Name, Address = p.Address, Discount = p.Discount }).ToList());
            }
        }
    }

    public static class JsonStringSerializer
    {
        public static T GetModelByJsonString<T>(string json) => string.IsNullOrEmpty(json) ? default(T) : Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
    }
}
