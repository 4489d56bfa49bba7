// Stand-in for the user centre's range-merchant service (SoltaLin.User.Service.WcfHelper.UserManagerService,
// a remote service not available here): the reward money of a promoter's range merchants, read from the
// merchant database (Stubs.MerchantDb).
using System.Linq;
using SoltaLin.Integral.Model;

namespace SoltaLin.User.Service.WcfHelper
{
    public static class UserManagerService
    {
        public static class RangeMerchantService
        {
            /// <summary>The range-merchant record of the wallet or the phone; null when there is none.</summary>
            public static MRangeMerchant GetModel(string walletId, string phone) =>
                Stubs.MerchantDb.Select<MRangeMerchant>("SELECT RewardMoney FROM MRangeMerchant WHERE WalletId = @p0 OR Phone = @p1", walletId, phone).FirstOrDefault();
        }
    }
}
