// Stand-in for the maker's user centre (SoltaLin.User.Service.WcfHelper, a remote service not available
// here): the user and company look-ups of the credit controller, over the shared in-memory store.
using System.Collections.Generic;
using System.Linq;
using SoltaLin.NetFrameWork.Common.Code;
using SoltaLin.User.Service.Model.View;
using Stubs;

namespace SoltaLin.User.Service.Model.View
{
    /// <summary>A user (UserType 2: UserID, LoginID, UserName, CompanyID) or a company (UserType 1: CompanyID,
    /// its admin's LoginID, the company name).</summary>
    public class UserIdsInfo
    {
        public int UserID { get; set; }
        public int CompanyID { get; set; }
        public string LoginID { get; set; }
        public string UserName { get; set; }
        public int UserType { get; set; }
    }
}

namespace SoltaLin.User.Service.WcfHelper
{
    public static partial class UserHelperV2
    {
        public static Result<List<UserIdsInfo>> GetUserIdsInfo(List<int> userIds, List<int> companyIds)
        {
            lock (Store.Lock)
            {
                var list = companyIds.Distinct().Select(Store.Company).Where(c => c != null).Select(ToInfo)
                    .Concat(userIds.Distinct().Select(Store.User).Where(u => u != null).Select(ToInfo)).ToList();
                return new Result<List<UserIdsInfo>>(true, "查询成功", list);
            }
        }

        /// <summary>Companies, then users, whose name and login contain the given non-empty filters.</summary>
        public static Result<List<UserIdsInfo>> GetUserInfo(string name, string account)
        {
            bool Match(UserIdsInfo i) => (string.IsNullOrEmpty(name) || (i.UserName ?? "").Contains(name)) && (string.IsNullOrEmpty(account) || (i.LoginID ?? "").Contains(account));
            lock (Store.Lock)
            {
                var list = Store.Data.Companies.Select(ToInfo).Concat(Store.Data.Users.Select(ToInfo)).Where(Match).ToList();
                return new Result<List<UserIdsInfo>>(true, "查询成功", list);
            }
        }

        static UserIdsInfo ToInfo(UserRow user) => new UserIdsInfo { UserID = user.UserID, CompanyID = user.CompanyID, LoginID = user.LoginID, UserName = user.UserName, UserType = 2 };

        static UserIdsInfo ToInfo(CompanyRow company) => new UserIdsInfo { CompanyID = company.CompanyID, LoginID = CreditStore.CompanyAdmin(company.CompanyID)?.LoginID, UserName = company.Name, UserType = 1 };
    }
}
