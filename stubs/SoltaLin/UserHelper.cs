// Stand-in for the maker's user centre (SoltaLin.User.Service.WcfHelper, a remote service not available
// here): sign-in, sessions, menus and companies over the shared in-memory store (Stubs.Store).
using System;
using System.Collections.Generic;
using System.Linq;
using SoltaLin.NetFrameWork.Common.Code;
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
            return Store.Data.Menus.Where(m => (m.CompanyID == 0 || m.CompanyID == companyId) && (menuType == null || m.MenuType.ToString() == menuType))
                .OrderBy(m => m.Sort).Select(Copy).ToList();
        }

        /// <summary>A copy of a stored menu, so that callers that prune the tree leave the store as it is.</summary>
        static MenuManage_NoEnum Copy(MenuManage_NoEnum m) => new MenuManage_NoEnum { MenuName = m.MenuName, MenuIco = m.MenuIco, Sort = m.Sort, MenuUrl = m.MenuUrl, MenuDescribe = m.MenuDescribe, MenuType = m.MenuType, SubMenu = m.SubMenu.Select(Copy).ToList() };

        public static Result SendValidateCode(string phone, SmsType type)
        {
            if (type != SmsType.Register && !Store.Data.Users.Any(u => u.Phone == phone)) return new Result(false, "手机号未注册");
            SmsOutbox.Send(phone, type.ToString());
            return new Result(true, "验证码已发送");
        }

        public static bool IsValidateCodeCorrect(string phone, string code, SmsType type) => SmsOutbox.Check(phone, type.ToString(), code);

        public static Result UpdateLoginPassword(UpdateLoginPasswordInfo info, Operational operation)
        {
            lock (Store.Lock)
            {
                var user = Store.User(info.UserId);
                if (user == null) return new Result(false, "用户不存在");
                if (user.Password != info.OldPassword) return new Result(false, "原密码错误");
                if (string.IsNullOrEmpty(info.NewPassword)) return new Result(false, "新密码不能为空");
                user.Password = info.NewPassword;
                LogFile.Write("USER", "UpdateLoginPassword", info.UserId, operation);
                return new Result(true, "修改成功");
            }
        }

        public static bool IsExistByLoginId(string loginId) => Store.Data.Users.Any(u => u.LoginID == loginId || u.Phone == loginId);

        public static Employee LoginWithValidateCode(LogInWithCodeInfo info)
        {
            lock (Store.Lock)
            {
                var user = Store.Data.Users.FirstOrDefault(u => u.Phone == info.Phone || u.LoginID == info.Phone);
                if (user == null) return new Employee { IsSucceed = false, Message = "该账号不存在" };
                if (!IsValidateCodeCorrect(user.Phone, info.Code, SmsType.登陆验证码)) return new Employee { IsSucceed = false, Message = "验证码错误" };
                return NewSession(user);
            }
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
            UserMenu_NoEnum = new UserAuthorMenu_NoEnum { IsSucceed = true, UserMenuList = GetMenusList(user.UserID, user.CompanyID, null) },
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

namespace SoltaLin.User.Service.WcfHelper
{
    public static partial class UserHelperV2
    {
        public static SupplerListView QuerySupplierInfoByUserIdWithShop(int userId)
        {
            var company = Store.Company(Store.User(userId)?.CompanyID ?? 0);
            return company == null ? null : new SupplerListView { MerchantID = company.CompanyID, MerchantName = company.Name, IsPartner = company.IsPartner, MerchantStatus = company.MerchantStatus, CompanyType = company.CompanyType, HeadType = company.CompanyType };
        }

        public static Partner GetPartnerModelByCompanyId(int companyId)
        {
            var company = Store.Company(companyId);
            return company == null ? null : new Partner { CompanyID = company.CompanyID, PartnerName = company.Name, CompanyType = company.CompanyType };
        }
    }
}

namespace SoltaLin.User.Service.UserHelper
{
    public static class UserData
    {
        /// <summary>Ends the session of the current Authorization token, in Redis and in the user centre.</summary>
        public static void Logoff()
        {
            var token = System.Web.HttpContext.Current?.Request.Headers["Authorization"];
            if (string.IsNullOrEmpty(token)) return;
            Go.WechatBusiness.Common.Redis.RemoveKey(token, "redisUserConfiguration");
            lock (Store.Lock) Store.Data.Sessions.RemoveAll(s => s.Token == token);
        }
    }
}
