// Stand-in for the maker's user-centre models (SoltaLin.User.Service.Model, not available here): the
// members the code reads and writes.
using System;
using System.Collections.Generic;
using SoltaLin.NetFrameWork.Enum;

namespace SoltaLin.User.Service.Model.Model
{
    public class EmployeeAndVipInfo
    {
        public int UserID { get; set; }
        public int CompanyID { get; set; }
        public CompanyType CompanyType { get; set; }
        public UserType UserType { get; set; }
        public bool IsAdmin { get; set; }
        public string LoginID { get; set; }
        public string UserName { get; set; }
        public string Telephone { get; set; }
        public string UserTel { get; set; }
        public string BackUp4 { get; set; }
    }

    public class Partner
    {
        public int CompanyID { get; set; }
        public string PartnerName { get; set; }
        public CompanyType CompanyType { get; set; }
    }

    public class UpdateLoginPasswordInfo
    {
        public int UserId { get; set; }
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }

    public class LogInWithCodeInfo
    {
        public string BrowserHead { get; set; }
        public string Code { get; set; }
        public string Md5Key { get; set; }
        public string Phone { get; set; }
        public int ReferenceUserId { get; set; }
        public string SrcIp { get; set; }
        public SrcType SrcType { get; set; }
        public string Token { get; set; }
    }

    public class Operational
    {
        public string Operator { get; set; }
        public DateTime OperationDateTime { get; set; }
        public string OperationContent { get; set; }
        public string OperatorName { get; set; }
    }
}

namespace SoltaLin.User.Service.Model.View
{
    using SoltaLin.User.Service.Model.Model;

    public class Employee
    {
        public bool IsSucceed { get; set; }
        public string Message { get; set; }
        public int ErrorCode { get; set; }
        public string Token { get; set; }
        public DateTime TokenExpiration { get; set; }
        public EmployeeAndVipInfo Model { get; set; }
        public UserAuthorMenu_NoEnum UserMenu_NoEnum { get; set; }
        public UserAuthorMenu UserMenu { get; set; }
    }

    public class SupplierManager
    {
        public int IsPartner { get; set; }
        public int MerchantID { get; set; }
        public string MerchantName { get; set; }
        public SupplierStatus MerchantStatus { get; set; }
        public CompanyType CompanyType { get; set; }
        public CompanyType HeadType { get; set; }
    }

    public class SupplerListView : SupplierManager { }

    public class MenuManage_NoEnum
    {
        public string MenuName { get; set; }
        public string MenuIco { get; set; }
        public int Sort { get; set; }
        public string MenuUrl { get; set; }
        public string MenuDescribe { get; set; }
        public int MenuType { get; set; }
        public List<MenuManage_NoEnum> SubMenu { get; set; } = new List<MenuManage_NoEnum>();
    }

    public class UserAuthorMenu_NoEnum
    {
        public bool IsSucceed { get; set; }
        public List<MenuManage_NoEnum> UserMenuList { get; set; } = new List<MenuManage_NoEnum>();
    }

    public class MenuManage : MenuManage_NoEnum { }

    public class UserAuthorMenu
    {
        public bool IsSucceed { get; set; }
        public List<MenuManage> UserMenuList { get; set; } = new List<MenuManage>();
    }
}
