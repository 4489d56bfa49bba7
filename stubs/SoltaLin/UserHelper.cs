// Stand-in for the maker's user centre (SoltaLin.User.Service.WcfHelper, a remote service not available
// here): sign-in, sessions, menus and companies over the shared in-memory store (Stubs.Store).
using System;
using System.Collections.Generic;
using System.Linq;
using SoltaLin.NetFrameWork.Enum;
using SoltaLin.User.Service.Model.Model;
using SoltaLin.User.Service.Model.View;
using Stubs;

namespace SoltaLin.User.Service.WcfHelper
{
    public static partial class UserHelper
    {
        static readonly TimeSpan SessionLifetime = TimeSpan.FromHours(24);

        public static Employee Login(string userName, string password, string ip, string userAgent, string host, int platformType)
        {
            lock (Store.Lock)
            {
                var user = Store.Data.Users.FirstOrDefault(u => u.LoginID == userName || u.Phone == userName);
                if (user == null || user.Password != password)
                    return new Employee { IsSucceed = false, ErrorCode = 400, Message = "用户名或密码错误" };
                return NewSession(user);
            }
        }

        public static Employee GetUserInfoByToken(string token, string ip, string userAgent, string host)
        {
            lock (Store.Lock)
            {
                var session = Store.Data.Sessions.FirstOrDefault(s => s.Token == token && s.Expiration > DateTime.Now);
                var user = session == null ? null : Store.User(session.UserID);
                return user == null ? null : ToEmployee(user, session);
            }
        }

        public static EmployeeAndVipInfo QueryEmployeeAndVipInfoByUserId(int userId)
        {
            lock (Store.Lock)
            {
                var user = Store.User(userId);
                return user == null ? null : ToInfo(user);
            }
        }

        public static SupplierManager QuerySupplierAppModel(int companyId)
        {
            var company = Store.Company(companyId);
            if (company == null || company.CompanyType != CompanyType.Merchant) return null;
            return new SupplierManager { MerchantID = company.CompanyID, MerchantName = company.Name, IsPartner = company.IsPartner, MerchantStatus = company.MerchantStatus, CompanyType = company.CompanyType, HeadType = company.CompanyType };
        }

        public static List<MenuManage_NoEnum> GetMenusList(int userId, int companyId, string menuType)
        {
            var user = Store.User(userId);
            if (user == null) return new List<MenuManage_NoEnum>();
            return Store.Data.Menus.Where(m => m.CompanyID == 0 || m.CompanyID == companyId)
                .OrderBy(m => m.Sort).Cast<MenuManage_NoEnum>().ToList();
        }

        internal static Employee NewSession(UserRow user)
        {
            var session = new SessionRow { Token = Guid.NewGuid().ToString("N"), UserID = user.UserID, Expiration = DateTime.Now.Add(SessionLifetime) };
            Store.Data.Sessions.Add(session);
            return ToEmployee(user, session);
        }

        static Employee ToEmployee(UserRow user, SessionRow session) => new Employee
        {
            IsSucceed = true,
            Message = "登录成功",
            Token = session.Token,
            TokenExpiration = session.Expiration,
            Model = ToInfo(user),
            UserMenu_NoEnum = new UserAuthorMenu_NoEnum { IsSucceed = true, UserMenuList = GetMenusList(user.UserID, user.CompanyID, ((int)MenuType.WebUser).ToString()) },
            UserMenu = new UserAuthorMenu { IsSucceed = true }
        };

        static EmployeeAndVipInfo ToInfo(UserRow user) => new EmployeeAndVipInfo
        {
            UserID = user.UserID,
            LoginID = user.LoginID,
            UserName = user.UserName,
            CompanyID = user.CompanyID,
            CompanyType = Store.Company(user.CompanyID)?.CompanyType ?? CompanyType.Merchant,
            UserType = user.UserType,
            IsAdmin = user.IsAdmin,
            UserTel = user.Phone,
            Telephone = user.Phone
        };
    }
}
