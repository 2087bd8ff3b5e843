// Stand-in for Aldelix_Sdk.Common.Regexs of the outside SDK Aldelix_Sdk: only the member Frm calls.
using System.Text.RegularExpressions;

namespace Aldelix_Sdk.Common
{
    public static class Regexs
    {
        /// <summary>
        /// 本地部分、一个@、至少含一个点的域名，不含空白
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            return Regex.IsMatch(email, @"^[^@\s]+@[^@\s.]+(\.[^@\s.]+)+$");
        }
    }
}
