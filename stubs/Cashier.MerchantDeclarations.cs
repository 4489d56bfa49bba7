// Compile-level declarations only, for the three cashier routes with no native body
// (QueryMerchantFirstPageInfo, SendSmsCodeV3, GetSchoolPartner): the outside services they call - the
// merchant database client, the merchant, points and range-merchant services, the QR-with-logo helper,
// the storage upload, the campus-card service and the security-check SMS - declared with the members the
// routes name so that they build. Each member fails with NotSupportedException until a working
// stand-in replaces it; the small cache helpers they use work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Caching;
using Go.Wallet.Model;
using Go.Wallet.Model.Admin;
using Go.Wallet.Model.Assist;
using Go.Wallet.Model.Response;
using Go.Wallet.Model.UserGrid.SchoolPartner;
using SoltaLin.Integral.Model;
using SoltaLin.ModelExtension;
using SoltaLin.NetFrameWork.Common.Code;

namespace com.gbicc.database.udao
{
    public class AddressDBUtil
    {
        public static AddressDBUtil GetClient() => throw new NotSupportedException("AddressDBUtil");
        public IList getInfoList(Type type, string where) => throw new NotSupportedException("AddressDBUtil");
    }
}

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

namespace Go.Wallet.Model
{
    public class MWorkerIntegral
    {
        public string WalletID { get; set; }
        public string MobilePhone { get; set; }
        public decimal Withdraw_Amount { get; set; }
        public long AdditionIntegral { get; set; }
        public int AdditionIntegralOriginDecimal { get; set; }
        public long Surplus { get; set; }
    }

    public class MRequestSafeData { public string data { get; set; } }
}

namespace Go.Wallet.Model.Admin
{
    public class MerchantBusinessCenter { public int ID { get; set; } public string LogoImg { get; set; } }
}

namespace Go.Wallet.Model.UserGrid.SchoolPartner
{
    public class SchoolInfo { public string SchoolGuid { get; set; } public int SignMethod { get; set; } }
}

namespace Go.WechatBusiness.Common.WechatBusiness
{
    public static class Service
    {
        public static object GetSchoolPartner(SchoolInfo school) => throw new NotSupportedException("Service.GetSchoolPartner");
    }

    public static class JsonStringSerializer
    {
        public static T GetModelByJsonString<T>(string json) => string.IsNullOrEmpty(json) ? default(T) : Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
    }
}

namespace Go.Wallet.BaseService.WcfHelper
{
    public static class ManagerService
    {
        public static class ProService
        {
            public static PResult<MApp_L_ComMerchants> GetMerchant(int merchantId) => throw new NotSupportedException("ProService");
        }

        public static class WorkIntegralService
        {
            public static MWorkerIntegral GetModel(string walletId, string phone) => throw new NotSupportedException("WorkIntegralService");
            public static void CreateData(MWorkerIntegral model) => throw new NotSupportedException("WorkIntegralService");
        }

        public static class MerchantBCService
        {
            public static void AddMerchantsReportQrCode(int merchantId, string address) => throw new NotSupportedException("MerchantBCService");
        }
    }

    public static class DB_InfoManageService
    {
        public static Result<object> GetModelByMyRecommendationCodeV3(string mc, string s) => throw new NotSupportedException("DB_InfoManageService");
    }
}

namespace SoltaLin.User.Service.WcfHelper
{
    public static class UserManagerService
    {
        public static class RangeMerchantService
        {
            public static MRangeMerchant GetModel(string walletId, string phone) => throw new NotSupportedException("RangeMerchantService");
        }
    }
}

namespace SoltaLin.UserWcf.Agent.Common
{
    public class MUserModel { public string AppId { get; set; } }

    public static class UserService
    {
        public static MUserModel GetModelByWalletId(string walletId) => throw new NotSupportedException("UserService");
    }
}

namespace Go.Wallet.WcfHelper
{
    public static partial class WalletManageHelper
    {
        public static MWalletResult SendSecurityCheckSMS(string data, MWalletOperation operation) => throw new NotSupportedException("SendSecurityCheckSMS");
    }
}

namespace Go.Wallet.Common
{
    public static class Common
    {
        public static bool J_bool(object value) => value != null && (value.ToString() == "1" || value.ToString().Equals("true", StringComparison.OrdinalIgnoreCase));
    }
}

namespace SoltaLin.NetFrameWork.Common.Extension
{
    public static class MoneyExtension
    {
        public static decimal ToMoney(this long value, int decimals) => throw new NotSupportedException("ToMoney");
    }
}

namespace SoltaLin.NetFrameWork.Common
{
    public class OnceHelper { public static readonly OnceHelper onceHelper = new OnceHelper(); }

    public static partial class CacheHelper
    {
        public static T OnceGeValueForDb<T>(string key, OnceHelper once, Func<T> load)
        {
            lock (once)
            {
                if (MemoryCache.Default.Get(key) is T value) return value;
                value = load();
                if (value != null) MemoryCache.Default.Set(key, value, DateTimeOffset.Now.AddMinutes(10));
                return value;
            }
        }

        public static object Get(string key) => MemoryCache.Default.Get(key);

        public static void Set(string key, object value, int minutes) => MemoryCache.Default.Set(key, value, DateTimeOffset.Now.AddMinutes(minutes));
    }
}

namespace SoltaLin.NetFrameWork.Common.Web
{
    public static partial class HttpHelper
    {
        public static string NetAddress => throw new NotSupportedException("HttpHelper.NetAddress");
        public static string HttpGet(string url, string contentType, bool cache, object headers, object data) => throw new NotSupportedException("HttpHelper.HttpGet");
    }
}

namespace SoltaLin.NetFrameWork.QrCode.Core
{
    public static class QrCodeLogoHelper
    {
        public static void QRCodeGeneratePicWithLogoNoAnti(string content, out MemoryStream stream) => throw new NotSupportedException("QrCodeLogoHelper");
    }
}

namespace SoltaLin.NetFrameWork.Common.FileService
{
    public enum MyUploadDir { allimg = 0 }

    public class UploadImageResponse { public int code { get; set; } public string imgurl { get; set; } }

    public static class ALiYunOSSHelp
    {
        public static UploadImageResponse UploadFileByClient(MemoryStream stream, MyUploadDir dir) => throw new NotSupportedException("ALiYunOSSHelp");
    }
}
