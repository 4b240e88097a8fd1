using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Bradatro.Entities;

namespace Bradatro.Client.Extensions
{
    /// <summary>
    /// OAuth 1.0 (HMAC-SHA1) request parameters. No consumer key or secret is configured, so a
    /// request carries only the login's token and is signed with its token secret.
    /// </summary>
    internal static class OAuthSignature
    {
        /// <summary>
        /// Returns the oauth_* parameters of a request; the signature covers the method, the
        /// address without its query and the request parameters. A null login signs without token.
        /// </summary>
        public static IDictionary<string, string> Create(string method, Uri uri, IEnumerable<KeyValuePair<string, string>> requestParameters, BradatroLogin login)
        {
            var oauthParameters = new Dictionary<string, string>
            {
                { "oauth_nonce", Guid.NewGuid().ToString("N") },
                { "oauth_timestamp", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString(CultureInfo.InvariantCulture) },
                { "oauth_signature_method", "HMAC-SHA1" },
                { "oauth_version", "1.0" }
            };
            if (login != null)
                oauthParameters["oauth_token"] = login.SessionToken;

            var normalizedParameters = requestParameters
                .Concat(oauthParameters)
                .Where(p => p.Value != null)
                .Select(p => new { Key = Encode(p.Key), Value = Encode(p.Value) })
                .OrderBy(p => p.Key, StringComparer.Ordinal)
                .ThenBy(p => p.Value, StringComparer.Ordinal)
                .Select(p => p.Key + "=" + p.Value);
            var baseString = method.ToUpperInvariant() + "&" + Encode(uri.GetLeftPart(UriPartial.Path)) + "&" + Encode(string.Join("&", normalizedParameters));
            var key = "&" + Encode(login == null ? string.Empty : login.SessionTokenSecret ?? string.Empty);

            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
                oauthParameters["oauth_signature"] = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
            return oauthParameters;
        }

        private static string Encode(string value)
        {
            return Uri.EscapeDataString(value);
        }
    }
}
