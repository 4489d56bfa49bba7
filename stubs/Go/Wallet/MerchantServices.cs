// Stand-in for the maker's merchant back end (Go.Wallet.BaseService.WcfHelper: ManagerService and
// DB_InfoManageService, remote services not available here): merchants, work points, merchant business
// centres and their report QR codes, on the merchant database (Stubs.MerchantDb, parameterised SQL).
using System.Linq;
using Go.Wallet.Model;
using Go.Wallet.Model.Admin;
using SoltaLin.ModelExtension;
using SoltaLin.NetFrameWork.Common.Code;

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
}

namespace Go.Wallet.Model.Admin
{
    public class MerchantBusinessCenter { public int ID { get; set; } public string LogoImg { get; set; } }
}

namespace Go.Wallet.BaseService.WcfHelper
{
    public static class ManagerService
    {
        public static class ProService
        {
            /// <summary>The merchant of the id; Content null when there is none.</summary>
            public static PResult<MApp_L_ComMerchants> GetMerchant(int merchantId) =>
                new PResult<MApp_L_ComMerchants> { Content = Stubs.MerchantDb.Select<MApp_L_ComMerchants>("SELECT ID, Name FROM MApp_L_ComMerchants WHERE ID = @p0", merchantId).FirstOrDefault() };
        }

        public static class WorkIntegralService
        {
            /// <summary>The work points of the wallet; null when it has none yet.</summary>
            public static MWorkerIntegral GetModel(string walletId, string phone) =>
                Stubs.MerchantDb.Select<MWorkerIntegral>("SELECT * FROM MWorkerIntegral WHERE WalletID = @p0", walletId).FirstOrDefault();

            public static void CreateData(MWorkerIntegral model) =>
                Stubs.MerchantDb.Execute("INSERT INTO MWorkerIntegral (WalletID, MobilePhone, Withdraw_Amount, AdditionIntegral, AdditionIntegralOriginDecimal, Surplus) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                    model.WalletID, model.MobilePhone, model.Withdraw_Amount, model.AdditionIntegral, model.AdditionIntegralOriginDecimal, model.Surplus);
        }

        public static class MerchantBCService
        {
            /// <summary>Saves the address of the business centre's report QR code.</summary>
            public static void AddMerchantsReportQrCode(int merchantId, string address)
            {
                if (Stubs.MerchantDb.Execute("UPDATE MerchantBusinessCenter SET ReportQrCode = @p1 WHERE ID = @p0", merchantId, address) == 0)
                    throw new System.ArgumentException("商户不存在：" + merchantId);
            }
        }
    }

    public static class DB_InfoManageService
    {
        /// <summary>The merchant business centre of a recommendation code, with the check code handed out with it.</summary>
        public static Result<object> GetModelByMyRecommendationCodeV3(string mc, string s)
        {
            var center = Stubs.MerchantDb.Select<MerchantBusinessCenter>("SELECT ID, LogoImg FROM MerchantBusinessCenter WHERE MyRecommendationCode = @p0 AND CheckCode = @p1", mc, s).FirstOrDefault();
            return center == null ? new Result<object>(false, "推荐码无效") : new Result<object>(true, "查询成功", center);
        }
    }
}
