// Stands in for the Bradatro web service: the parameters of a request, read from its query and
// its form body (url-encoded or multipart), and the check of its OAuth 1.0 signature.
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http.Features;

namespace BradatroServer;

public sealed class RequestParams
{
    private readonly Dictionary<string, string> _values = new(StringComparer.Ordinal);

    /// <summary>The signed parameters: the query's and a url-encoded body's, not a multipart body's parts.</summary>
    private readonly List<KeyValuePair<string, string>> _signed = new();

    private string _method = "", _address = "";

    public IFormFileCollection? Files { get; private set; }

    public string? this[string key] => _values.TryGetValue(key, out var value) ? value : null;

    public IReadOnlyDictionary<string, string> Values => _values;

    public static async Task<RequestParams> ReadAsync(HttpRequest request)
    {
        // The address as sent, without its query: the whole target of a proxy-form request, else host and path.
        var target = request.HttpContext.Features.Get<IHttpRequestFeature>()!.RawTarget.Split('?')[0];
        var result = new RequestParams { _method = request.Method, _address = target.StartsWith('/') ? "http://" + request.Host + target : target };
        foreach (var pair in request.Query)
        {
            result._values[pair.Key] = pair.Value.ToString();
            result._signed.AddRange(pair.Value.Select(v => KeyValuePair.Create(pair.Key, v ?? "")));
        }
        if (request.HasFormContentType)
        {
            var form = await request.ReadFormAsync();
            foreach (var pair in form)
            {
                // A multipart body's parts are not signed; the query's oauth_* values stay the ones checked.
                if (request.ContentType!.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase))
                    result._values.TryAdd(pair.Key, pair.Value.ToString());
                else
                {
                    result._values[pair.Key] = pair.Value.ToString();
                    result._signed.AddRange(pair.Value.Select(v => KeyValuePair.Create(pair.Key, v ?? "")));
                }
            }
            result.Files = form.Files;
        }
        return result;
    }

    /// <summary>
    /// Whether oauth_signature is the HMAC-SHA1 signature (OAuth 1.0, no consumer secret) of the method, the
    /// address without its query and the signed parameters but oauth_signature, keyed with the token secret.
    /// </summary>
    public bool SignedWith(string tokenSecret)
    {
        var parameters = _signed.Where(p => p.Key != "oauth_signature")
            .Select(p => (Key: Uri.EscapeDataString(p.Key), Value: Uri.EscapeDataString(p.Value)))
            .OrderBy(p => p.Key, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal)
            .Select(p => p.Key + "=" + p.Value);
        var baseString = _method.ToUpperInvariant() + "&" + Uri.EscapeDataString(_address) + "&" + Uri.EscapeDataString(string.Join("&", parameters));
        var signature = HMACSHA1.HashData(Encoding.ASCII.GetBytes("&" + Uri.EscapeDataString(tokenSecret)), Encoding.ASCII.GetBytes(baseString));
        return this["oauth_signature"] == Convert.ToBase64String(signature);
    }

    /// <summary>A value the client escapes twice (album ids, media urls), decoded until stable.</summary>
    public string? Id(string key) => this[key] is { } value ? DecodeUntilStable(value) : null;

    public int Int(string key, int fallback) => int.TryParse(this[key], out var value) ? value : fallback;

    public bool Flag(string key) => string.Equals(this[key], "true", StringComparison.OrdinalIgnoreCase);

    public static string DecodeUntilStable(string value)
    {
        while (true)
        {
            var decoded = Uri.UnescapeDataString(value);
            if (decoded == value)
                return decoded;
            value = decoded;
        }
    }
}
