// Stand-in for the user centre's services (SoltaLin.User.Service.WcfHelper.UserManagerService, a remote
// service not available here): the holder of a wallet from the store, and the reward money of a promoter's
// range merchants, read from the merchant database (Stubs.MerchantDb).
using System.Linq;
using SoltaLin.Integral.Model;
using SoltaLin.User.Service.Model;
using Stubs;

namespace SoltaLin.User.Service.WcfHelper
{
    public static class UserManagerService
    {
        public static class UserService
        {
            /// <summary>The user who holds the wallet, with the wallet's phone; null when the wallet is unknown.</summary>
            public static MUserModel GetModelByWalletId(string walletId)
            {
                lock (Store.Lock)
                {
                    var wallet = Store.Wallet(walletId);
                    return wallet == null ? null : new MUserModel { ID = wallet.UserID, WalletID = wallet.ID, CellPhone = wallet.Cellphone };
                }
            }
        }

        public static class RangeMerchantService
        {
            /// <summary>The range-merchant record of the wallet or the phone; null when there is none.</summary>
            public static MRangeMerchant GetModel(string walletId, string phone) =>
                Stubs.MerchantDb.Select<MRangeMerchant>("SELECT RewardMoney FROM MRangeMerchant WHERE WalletId = @p0 OR Phone = @p1", walletId, phone).FirstOrDefault();
        }
    }
}
