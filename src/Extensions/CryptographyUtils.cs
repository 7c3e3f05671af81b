using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Brarovo.Front.Api.DeliverySms.Extensions
{
    internal static class CryptographyUtils
    {
        /// <summary>
        /// The lower-case hex MD5 of the text's UTF-8 bytes.
        /// </summary>
        public static string CalculateMd5Hash(string text)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }
    }
}
