// Stand-in for the maker's user centre (SoltaLin.User.Service.WcfHelper, not available here): users by
// login id, over the shared store (Stubs.Store).
using System.Collections.Generic;
using System.Linq;
using SoltaLin.User.Service.Model.Model;
using Stubs;

namespace SoltaLin.User.Service.WcfHelper
{
    public static partial class UserHelper
    {
        /// <summary>The users whose login id is or contains the text; an empty list when none.</summary>
        public static List<EmployeeAndVipInfo> QueryUserListByLoginId(string loginId)
        {
            lock (Store.Lock)
                return Store.Data.Users.Where(u => !string.IsNullOrEmpty(loginId) && u.LoginID != null && u.LoginID.Contains(loginId)).Select(ToInfo).ToList();
        }
    }
}
