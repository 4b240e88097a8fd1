// Stands in for the Bradatro web service: the stand-in's command-line settings.
namespace BradatroServer;

public sealed class Settings
{
    public const string Usage =
        "usage: BradatroServer --port N --uploads DIR [--user NAME:PASSWORD]... [--megabytes-allowed N]\n" +
        "                      [--newest-version N] [--upgrade-url URL] [--user-host-suffix NAME] [--verbose]";

    public int Port { get; private set; }
    public string Uploads { get; private set; } = "";
    public List<(string Username, string Password)> Users { get; } = new();
    public long MegabytesAllowed { get; private set; } = 2048;
    public int NewestVersion { get; set; }
    public string UpgradeUrl { get; set; } = "http://upgrade.example/windows-desktop";
    public string UpgradeText { get; set; } = "";
    public string UserHostSuffix { get; private set; } = "users.mediahost.example";
    public bool Verbose { get; private set; }

    public const string ApiHost = "api.mediahost.example";
    public const string SiteLoginHost = "api.media.example";

    /// <summary>The per-user host named in the login reply's subdomain, e.g. u1.users.mediahost.example.</summary>
    public string UserHost(Account account) => "u" + account.Id + "." + UserHostSuffix;

    public static Settings Parse(string[] args)
    {
        var settings = new Settings();
        for (var i = 0; i < args.Length; i++)
        {
            var name = args[i];
            if (name == "--verbose")
            {
                settings.Verbose = true;
                continue;
            }
            if (i + 1 >= args.Length)
                throw new ArgumentException("missing value for " + name);
            var value = args[++i];
            switch (name)
            {
                case "--port": settings.Port = int.Parse(value); break;
                case "--uploads": settings.Uploads = Path.GetFullPath(value); break;
                case "--user":
                    var colon = value.IndexOf(':');
                    if (colon <= 0)
                        throw new ArgumentException("--user takes NAME:PASSWORD");
                    settings.Users.Add((value[..colon], value[(colon + 1)..]));
                    break;
                case "--megabytes-allowed": settings.MegabytesAllowed = long.Parse(value); break;
                case "--newest-version": settings.NewestVersion = int.Parse(value); break;
                case "--upgrade-url": settings.UpgradeUrl = value; break;
                case "--user-host-suffix": settings.UserHostSuffix = value.Trim('.').ToLowerInvariant(); break;
                default: throw new ArgumentException("unknown option " + name);
            }
        }
        if (settings.Port <= 0 || settings.Uploads.Length == 0)
            throw new ArgumentException("--port and --uploads are required");
        return settings;
    }
}
