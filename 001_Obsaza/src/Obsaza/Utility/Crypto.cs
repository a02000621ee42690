/*
 * Signs a string with HMAC-SHA1 under a UTF-8 key and returns the Base64 digest URL-encoded with
 * uppercase percent escapes.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Text.RegularExpressions;


namespace Obsaza.Utility
{
    class Crypto
    {
        
        private static MatchEvaluator eval = delegate(Match match)
        {
            return match.ToString().ToUpper();
        };


        public static string doHMacSH1(string input, string key)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);

            using(var hmacsha1 = new HMACSHA1(keyBytes))
            {
                byte[] hash = hmacsha1.ComputeHash(Encoding.UTF8.GetBytes(input));
                // Base64 output can contain +, / and =, which is why the URL encoding step
                // follows.
                string b64hash = Convert.ToBase64String(hash);
                return UrlEncodeUpperCase(b64hash);
            }
        }

        public static string UrlEncodeUpperCase(string value)
        {
            value = System.Web.HttpUtility.UrlEncode(value);
            // UrlEncode yields lowercase escapes such as %2b; the pattern matches those and the
            // evaluator rewrites each as %2B.
            return Regex.Replace(value, "(%[0-9a-f][0-9a-f])", eval);
        }
    }
}
