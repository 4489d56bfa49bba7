// Stand-in for the wallet service's security-check SMS (Go.Wallet.WcfHelper, a remote service not available
// here): a code for the named check sent to the phone of the operation's wallet (Stubs.SmsOutbox), checked
// later for that purpose (e.g. an SmsType name through the user centre's IsValidateCodeCorrect).
using Go.Wallet.Model.Assist;
using Go.Wallet.Model.Response;
using Stubs;

namespace Go.Wallet.Model
{
    /// <summary>The signed request data of a security check: data names the check.</summary>
    public class MRequestSafeData { public string data { get; set; } }
}

namespace Go.Wallet.WcfHelper
{
    public static partial class WalletManageHelper
    {
        public static MWalletResult SendSecurityCheckSMS(string data, MWalletOperation operation)
        {
            if (string.IsNullOrWhiteSpace(data)) return new MWalletResult { IsSuccessed = false, Message = "参数错误" };
            string phone;
            lock (Store.Lock)
            {
                var wallet = Store.Wallet(operation?.WalletId);
                if (wallet == null) return new MWalletResult { IsSuccessed = false, Message = "钱包不存在" };
                phone = wallet.Cellphone;
            }
            if (string.IsNullOrWhiteSpace(phone)) return new MWalletResult { IsSuccessed = false, Message = "钱包未绑定手机号" };
            SmsOutbox.Send(phone, data);
            LogFile.Write("SMS", "SendSecurityCheckSMS", phone, operation.WalletId, data);
            return new MWalletResult { IsSuccessed = true, Message = "验证码已发送" };
        }
    }
}
