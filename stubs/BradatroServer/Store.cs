// Stands in for the Bradatro web service: accounts, login tokens, albums, media and tracking
// events, kept in memory; uploaded files are stored under the uploads folder.
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace BradatroServer;

public sealed class Account
{
    public int Id { get; init; }
    public string Username { get; init; } = "";
    public string Password { get; set; } = "";
    public string AccountLevel { get; set; } = "Free";
    public string NextAccountLevel { get; set; } = "Pro";
    public bool Premium { get; set; }
    public bool Public { get; set; }
    public long MegabytesAllowed { get; set; }
    /// <summary>The upload size the account prefers: a width, or 0 for Original, which only premium plans offer.</summary>
    public int PreferredPictureSize { get; set; } = 1024;
    /// <summary>The accounts whose uploads make its activity feed.</summary>
    public List<Account> Following { get; } = new();
    public AlbumNode Root { get; init; } = null!;
}

public sealed class AlbumNode
{
    public string Name { get; init; } = "";
    public AlbumNode? Parent { get; init; }
    public Account Owner { get; set; } = null!;
    public List<AlbumNode> Children { get; } = new();
    public List<MediaItem> Media { get; } = new();
    public string Privacy { get; set; } = "Private";
    public string Password { get; set; } = "";

    /// <summary>Identifier from the user's root, e.g. "john/PC/Holidays".</summary>
    public string Path => Parent == null ? Name : Parent.Path + "/" + Name;

    /// <summary>Levels below the user's root album.</summary>
    public int Depth => Parent == null ? 0 : Parent.Depth + 1;

    public IEnumerable<AlbumNode> SelfAndDescendants() => new[] { this }.Concat(Children.SelectMany(c => c.SelfAndDescendants()));
}

public sealed class MediaItem
{
    public long Seq { get; init; }
    public string Name { get; init; } = "";
    public string Type { get; init; } = "image";
    public long Size { get; init; }
    public long UploadDate { get; init; }
    public string StoredPath { get; init; } = "";
    public AlbumNode Album { get; init; } = null!;
}

public sealed record TrackEvent(string? Username, string Action, int? Increment, long Time, IReadOnlyDictionary<string, string> Parameters);

public sealed class Store
{
    public static readonly Regex AlbumNameRule = new("^[a-zA-Z0-9_ -]{2,50}$");
    private static readonly Regex UsernameRule = new("^[a-zA-Z0-9_-][a-zA-Z0-9_.-]{0,49}$");
    public const int MaxAlbumDepth = 5;

    private readonly Settings _settings;
    private readonly List<Account> _accounts = new();
    private readonly Dictionary<string, (Account Account, string Secret)> _tokens = new(StringComparer.Ordinal);
    private readonly List<TrackEvent> _tracking = new();
    private long _mediaSeq;

    /// <summary>Taken for every read or change of the data above.</summary>
    public object Gate { get; } = new();

    public Store(Settings settings)
    {
        _settings = settings;
        Directory.CreateDirectory(settings.Uploads);
        foreach (var (username, password) in settings.Users)
            if (CreateAccount(username, password, out var error) == null)
                throw new ArgumentException(error);
    }

    public Account? CreateAccount(string username, string password, out string error)
    {
        lock (Gate)
        {
            error = "";
            if (!UsernameRule.IsMatch(username))
                error = "Username must be 1 to 50 letters, digits, '_', '-' or '.'.";
            else if (FindAccount(username) != null)
                error = "Username is already taken.";
            if (error.Length > 0)
                return null;
            var root = new AlbumNode { Name = username };
            var account = new Account { Id = _accounts.Count + 1, Username = username, Password = password, MegabytesAllowed = _settings.MegabytesAllowed, Root = root };
            root.Owner = account;
            _accounts.Add(account);
            return account;
        }
    }

    public Account? FindAccount(string? username)
    {
        lock (Gate)
            return username == null ? null : _accounts.FirstOrDefault(a => string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase));
    }

    public Account? AccountByHost(string host)
    {
        var suffix = "." + _settings.UserHostSuffix;
        if (!host.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            return null;
        var label = host[..^suffix.Length];
        lock (Gate)
            return label.Length > 1 && (label[0] == 'u' || label[0] == 'U') && int.TryParse(label[1..], out var id)
                ? _accounts.FirstOrDefault(a => a.Id == id)
                : null;
    }

    /// <summary>Issues a new token and token secret for a right username and password.</summary>
    public (Account Account, string Token, string Secret)? Login(string? username, string? password)
    {
        lock (Gate)
        {
            var account = FindAccount(username);
            if (account == null || password == null || account.Password != password)
                return null;
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            var secret = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            _tokens[token] = (account, secret);
            return (account, token, secret);
        }
    }

    /// <summary>The account and token secret of an issued token.</summary>
    public (Account Account, string Secret)? AccountByToken(string? token)
    {
        lock (Gate)
            return token != null && _tokens.TryGetValue(token, out var entry) ? entry : null;
    }

    /// <summary>Finds an album by its identifier ("john/PC"); an empty identifier is the root.</summary>
    public AlbumNode? FindAlbum(Account account, string? identifier)
    {
        var segments = (identifier ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
        lock (Gate)
        {
            if (segments.Length == 0)
                return account.Root;
            if (!string.Equals(segments[0], account.Username, StringComparison.OrdinalIgnoreCase))
                return null;
            var album = account.Root;
            foreach (var segment in segments.Skip(1))
            {
                album = album.Children.FirstOrDefault(c => string.Equals(c.Name, segment, StringComparison.OrdinalIgnoreCase));
                if (album == null)
                    return null;
            }
            return album;
        }
    }

    /// <summary>Creates a sub-album; returns the new album or the error code, message and suggestion.</summary>
    public (AlbumNode? Album, int Code, string Message, string? Suggestion) CreateAlbum(Account account, string? parentIdentifier, string? name)
    {
        lock (Gate)
        {
            var parent = FindAlbum(account, parentIdentifier);
            if (parent == null)
                return (null, 107, "Parent album does not exist.", null);
            if (name == null || !AlbumNameRule.IsMatch(name))
                return (null, 115, "Album name must be between 2 and 50 alphanumeric characters.", null);
            if (parent.Depth + 1 > MaxAlbumDepth)
                return (null, 166, "Albums can be at most " + MaxAlbumDepth + " levels deep.", null);
            if (parent.Children.Any(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                string suggestion;
                var n = 2;
                do
                {
                    var number = n++.ToString();
                    suggestion = name[..Math.Min(name.Length, 50 - number.Length)] + number;
                } while (parent.Children.Any(c => string.Equals(c.Name, suggestion, StringComparison.OrdinalIgnoreCase)));
                return (null, 116, "An album with this name already exists.", suggestion);
            }
            var album = new AlbumNode { Name = name, Parent = parent, Owner = account };
            parent.Children.Add(album);
            return (album, 0, "", null);
        }
    }

    public long BytesUsed(Account account)
    {
        lock (Gate)
            return account.Root.SelfAndDescendants().SelectMany(a => a.Media).Sum(m => m.Size);
    }

    /// <summary>Megabytes used, rounded up, so any stored byte shows.</summary>
    public long MegabytesUsed(Account account) => (BytesUsed(account) + (1 << 20) - 1) >> 20;

    public string StoragePath(AlbumNode album, string fileName) =>
        System.IO.Path.Combine(new[] { _settings.Uploads }.Concat(album.Path.Split('/')).Append(fileName).ToArray());

    /// <summary>
    /// Stores an uploaded file in an album: a file of the same name in that album is replaced.
    /// Returns null when the account's quota has no room for it.
    /// </summary>
    public async Task<MediaItem?> AddMediaAsync(AlbumNode album, string fileName, string type, Func<Stream, Task> writeContent)
    {
        var target = StoragePath(album, fileName);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target)!);
        var incoming = target + "." + Guid.NewGuid().ToString("N") + ".part";
        try
        {
            await using var stream = File.Create(incoming);
            await writeContent(stream);
        }
        catch
        {
            File.Delete(incoming);
            throw;
        }
        var size = new FileInfo(incoming).Length;
        lock (Gate)
        {
            var previous = album.Media.FirstOrDefault(m => string.Equals(m.Name, fileName, StringComparison.OrdinalIgnoreCase));
            if (BytesUsed(album.Owner) - (previous?.Size ?? 0) + size > album.Owner.MegabytesAllowed << 20)
            {
                File.Delete(incoming);
                return null;
            }
            if (previous != null)
            {
                album.Media.Remove(previous);
                File.Delete(previous.StoredPath);
            }
            File.Move(incoming, target, true);
            var media = new MediaItem
            {
                Seq = ++_mediaSeq,
                Name = fileName,
                Type = type,
                Size = size,
                UploadDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                StoredPath = target,
                Album = album
            };
            album.Media.Add(media);
            return media;
        }
    }

    public IEnumerable<MediaItem> AllMedia(Account account)
    {
        lock (Gate)
            return account.Root.SelfAndDescendants().SelectMany(a => a.Media).OrderBy(m => m.Seq).ToList();
    }

    /// <summary>The uploads of the accounts the account follows, oldest first.</summary>
    public IEnumerable<MediaItem> FollowedMedia(Account account)
    {
        lock (Gate)
            return account.Following.SelectMany(AllMedia).OrderBy(m => m.Seq).ToList();
    }

    public void Track(TrackEvent trackEvent)
    {
        lock (Gate)
            _tracking.Add(trackEvent);
    }

    public IReadOnlyList<TrackEvent> Tracking(string? username)
    {
        lock (Gate)
            return _tracking.Where(t => username == null || string.Equals(t.Username, username, StringComparison.OrdinalIgnoreCase)).ToList();
    }
}
