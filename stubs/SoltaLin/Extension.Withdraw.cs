// Stand-in for the maker's SoltaLin.NetFrameWork.Common.Extension library (not available here): the MD5
// extension the withdraw controller calls (lower-case hex of the UTF-8 bytes).
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SoltaLin.NetFrameWork.Common.Extension
{
    public static class EncryptExtension
    {
        public static string ToMD5String(this string value)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(value ?? "")).Select(b => b.ToString("x2")));
        }
    }
}
