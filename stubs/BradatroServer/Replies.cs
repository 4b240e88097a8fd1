// Stands in for the Bradatro web service: the reply envelope, the bare error body and the JSON
// shapes of users, albums and media as the client reads them.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BradatroServer;

public sealed class Replies
{
    public static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = null,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    private readonly Settings _settings;
    private readonly Store _store;

    public Replies(Settings settings, Store store)
    {
        _settings = settings;
        _store = store;
    }

    public static IResult Ok(object content) =>
        Results.Json(new { status = "OK", message = "", code = 0, content }, Json);

    /// <summary>Body of a failed request: not wrapped in the envelope.</summary>
    public static IResult Error(int httpStatus, int code, string message, string? suggestion = null) =>
        suggestion == null
            ? Results.Json(new { message, code }, Json, statusCode: httpStatus)
            : Results.Json(new { message, code, extras = new { suggestion } }, Json, statusCode: httpStatus);

    public static IResult Unauthorized() => Error(401, 401, "Invalid or missing oauth_token, or a wrong oauth_signature.");

    public static IResult NotFound(string message) => Error(404, 404, message);

    /// <summary>A BradatroResponse for calls whose reply the client does not read.</summary>
    public static IResult Done(string method) =>
        Ok(new { status = "OK", format = "json", method, timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() });

    public string HostUrl(Account account) => "http://" + _settings.UserHost(account) + "/";

    /// <summary>Every account's profile picture: a blank 1x1 PNG, served from its own host.</summary>
    public static readonly byte[] ProfilePicture = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");

    public object User(Account account) => new
    {
        username = account.Username,
        album_url = HostUrl(account) + "album/" + Uri.EscapeDataString(account.Username) + "/url",
        user_id = (long)account.Id,
        megabytes_used = _store.MegabytesUsed(account),
        megabytes_allowed = account.MegabytesAllowed,
        premium = account.Premium,
        @public = account.Public,
        preferred_picture_size = account.PreferredPictureSize,
        profile_pic = HostUrl(account) + "profile_pic.png",
        profile_pic_large = HostUrl(account) + "profile_pic.png",
        account_level = account.AccountLevel,
        next_account_level = account.NextAccountLevel
    };

    public string MediaUrl(MediaItem media) =>
        HostUrl(media.Album.Owner) + "files/" + string.Join("/", media.Album.Path.Split('/').Append(media.Name).Select(Uri.EscapeDataString));

    public object Media(MediaItem media)
    {
        var url = MediaUrl(media);
        return new
        {
            _attribs = new { name = media.Name, username = media.Album.Owner.Username, type = media.Type, uploaddate = media.UploadDate },
            browseurl = url,
            url,
            mobileurl = url,
            sourceurl = url,
            thumb = url,
            description = "",
            title = Path.GetFileNameWithoutExtension(media.Name)
        };
    }

    public object AlbumUrl(AlbumNode album)
    {
        var host = HostUrl(album.Owner);
        return new
        {
            username = album.Owner.Username,
            subDomain = new { album = host + "album", image = host + "files", api = host, feed = "http://" + Settings.ApiHost + "/user/" + Uri.EscapeDataString(album.Owner.Username) + "/activity" },
            path = album.Path
        };
    }

    public sealed record AlbumView(int Page, int PerPage, string MediaFilter, bool Recurse, bool Flat);

    /// <summary>
    /// An album as GET album/! gives it: its sub-albums (with their own contents when recursive),
    /// its media (of the whole subtree when flat; one page of them when a page is asked for) and,
    /// for a sub-album, its parents, so the client can build the album's identifier.
    /// </summary>
    public object Album(AlbumNode album, AlbumView view)
    {
        lock (_store.Gate)
        {
            var result = AlbumContents(album, view, true);
            if (album.Parent != null)
                result["parentAlbum"] = Parent(album.Parent);
            return result;
        }
    }

    private Dictionary<string, object> AlbumContents(AlbumNode album, AlbumView view, bool top)
    {
        var result = new Dictionary<string, object> { ["_attribs"] = Attribs(album, top ? view : null) };
        if (!view.Flat)
            result["album"] = album.Children.Select(c => view.Recurse ? AlbumContents(c, view, false) : new Dictionary<string, object> { ["_attribs"] = Attribs(c, null) }).ToArray();
        IEnumerable<MediaItem> media = (view.Flat ? album.SelfAndDescendants().SelectMany(a => a.Media) : album.Media)
            .Where(m => view.MediaFilter switch { "none" => false, "images" => m.Type == "image", "videos" => m.Type == "video", _ => true });
        if (top && view.Page > 0 && view.PerPage > 0)
            media = media.Skip((view.Page - 1) * view.PerPage).Take(view.PerPage);
        result["media"] = media.Select(Media).ToArray();
        return result;
    }

    private Dictionary<string, object> Parent(AlbumNode album)
    {
        var result = new Dictionary<string, object> { ["_attribs"] = Attribs(album, null) };
        if (album.Parent != null)
            result["parentAlbum"] = Parent(album.Parent);
        return result;
    }

    private Dictionary<string, object> Attribs(AlbumNode album, AlbumView? view)
    {
        var result = new Dictionary<string, object>
        {
            ["name"] = album.Name,
            ["photo_count"] = album.Media.Count(m => m.Type == "image"),
            ["subalbum_count"] = album.Children.Count,
            ["username"] = album.Owner.Username,
            ["video_count"] = album.Media.Count(m => m.Type == "video"),
            ["title"] = album.Name,
            ["privacy"] = album.Privacy,
            ["perPage"] = view?.PerPage ?? 0,
            ["page"] = view?.Page ?? 0
        };
        if (album.Media.FirstOrDefault(m => m.Type == "image") is { } first)
            result["thumb"] = MediaUrl(first);
        return result;
    }
}
