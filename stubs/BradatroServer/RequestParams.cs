// Stands in for the Bradatro web service: the parameters of a request, read from its query and
// its form body (url-encoded or multipart).
namespace BradatroServer;

public sealed class RequestParams
{
    private readonly Dictionary<string, string> _values = new(StringComparer.Ordinal);

    public IFormFileCollection? Files { get; private set; }

    public string? this[string key] => _values.TryGetValue(key, out var value) ? value : null;

    public IReadOnlyDictionary<string, string> Values => _values;

    public static async Task<RequestParams> ReadAsync(HttpRequest request)
    {
        var result = new RequestParams();
        foreach (var pair in request.Query)
            result._values[pair.Key] = pair.Value.ToString();
        if (request.HasFormContentType)
        {
            var form = await request.ReadFormAsync();
            foreach (var pair in form)
                result._values[pair.Key] = pair.Value.ToString();
            result.Files = form.Files;
        }
        return result;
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
