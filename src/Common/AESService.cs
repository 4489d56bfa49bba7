using System.Web;
using SoltaLin.NetFrameWork.Common.Encrypt;
using SoltaLin.NetFrameWork.Common.Extension;

namespace Go.Wallet.Api.Common
{
    /// <summary>
    /// Decrypts what the front end encrypts with the caller's key: the WalletKey header, else the
    /// Authorization header, cut to 32 characters.
    /// </summary>
    public static class AESService
    {
        public static string Decrypt(string cipher)
        {
            var headers = HttpContext.Current.Request.Headers;
            var key = headers["WalletKey"];
            if (key.IsNullOrEmpty()) key = headers["Authorization"];
            if (key.IsNullOrEmpty()) return null;
            return AES.Decrypt(cipher, key.Length > 32 ? key.Substring(0, 32) : key);
        }
    }
}
