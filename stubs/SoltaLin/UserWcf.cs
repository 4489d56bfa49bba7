// Stand-in for the user centre's app-user agent (SoltaLin.UserWcf.Agent.Common, a remote service not
// available here): the app a wallet holder uses (id and secret) and the holder's page addresses, from the store's AppUsers
// (seed.json).
using System.Linq;
using Stubs;

namespace SoltaLin.UserWcf.Agent.Common
{
    public class MUserModel
    {
        public string AppId { get; set; }
        public string AppSecret { get; set; }
        public string RequestUrl { get; set; }
        public string ReceivedCodeUrl { get; set; }
        public string SweepCodeUrl { get; set; }
    }

    public static class UserService
    {
        /// <summary>The app user of the wallet; null when the wallet has none.</summary>
        public static MUserModel GetModelByWalletId(string walletId)
        {
            lock (Store.Lock)
            {
                var user = Store.Data.AppUsers.FirstOrDefault(u => u.WalletID == walletId);
                return user == null ? null : new MUserModel { AppId = user.AppId, AppSecret = user.AppSecret, RequestUrl = user.RequestUrl, ReceivedCodeUrl = user.ReceivedCodeUrl, SweepCodeUrl = user.SweepCodeUrl };
            }
        }
    }
}
