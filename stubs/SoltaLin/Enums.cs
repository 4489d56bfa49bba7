// Stand-in for the maker's SoltaLin.NetFrameWork.Enum library (not available here): the enum members
// the code names.
namespace SoltaLin.NetFrameWork.Enum
{
    public enum CompanyType { ObvoNia = 1, BusinessPartner = 2, Merchant = 3, TmallCity = 4, UmPay = 5, Administration = 6, Jigou = 7, Platform = 8, Wallet = 9, 学校 = 10, 易出行 = ObvoNia, 写长 = ObvoNia }

    public enum UserType { 普通用户 = 1, MemberVip = 2, Employee = 3, Salesman = 4, square = 5, 后台用户 = 6, 用户 = MemberVip }

    public enum SmsType { Unknown = 0, 登陆验证码 = 1, Register = 2, Withdraw = 3, SetPayPassword = 4, NullPwdSmsCode = 5, NullPwdBindCardCode = 6, WalletYiBao = 7, ActivityRegister = 8 }

    public enum SrcType { 电脑端 = 1 }

    public enum PlatformType { WebUser = 1, PC = 2, WeChatMall = 3, WeChatOpenData = 4 }

    public enum MenuType { WebUser = 6 }

    public enum SecretAccountType { ChannelAlipayUser = 1, WeiXinWithdraw = 2, MerchantHeadOfficeBankCard = 3 }

    public enum SupplierStatus { Normal = 0, WaitAudit = 1, AuditFail = 2, Forbit = 3 }
}
