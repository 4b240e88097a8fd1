// Stands in for the Bradatro web service: the endpoints the client calls, on the fixed hosts
// (api.mediahost.example, api.media.example) and on each account's own host (u<id>.<suffix>).
namespace BradatroServer;

public static class ServiceEndpoints
{
    public static void Map(WebApplication app, Settings settings, Store store, Replies replies)
    {
        var api = app.MapGroup("/").RequireHost(Settings.ApiHost);
        var site = app.MapGroup("/").RequireHost(Settings.SiteLoginHost);
        var own = app.MapGroup("/").RequireHost("*." + settings.UserHostSuffix);

        // The caller named by oauth_token, or the reply that refuses the call.
        async Task<(RequestParams P, Account? Caller, IResult? Refusal)> Authenticated(HttpContext context)
        {
            var p = await RequestParams.ReadAsync(context.Request);
            var caller = store.AccountByToken(p["oauth_token"]);
            return (p, caller, caller == null ? Replies.Unauthorized() : null);
        }

        // On an account's own host, only that account's token is let in.
        async Task<(RequestParams P, Account? Caller, IResult? Refusal)> OwnHost(HttpContext context)
        {
            var call = await Authenticated(context);
            if (call.Refusal != null)
                return call;
            var owner = store.AccountByHost(context.Request.Host.Host);
            if (owner == null)
                return (call.P, null, Replies.NotFound("Unknown host."));
            return owner == call.Caller ? call : (call.P, null, Replies.Error(403, 403, "This host belongs to another account."));
        }

        IResult AlbumNotFound() => Replies.Error(404, 107, "Album not found.");

        // ---- fixed host: account, registration, community feed, tracking, upgrade, search, media

        api.MapPost("/login/direct/!", async (HttpContext context) =>
        {
            var p = await RequestParams.ReadAsync(context.Request);
            if (store.Login(p["aid"], p["password"]) is not { } login)
                return Replies.Error(401, 401, "Invalid username or password.");
            return Replies.Ok(new
            {
                oauth_token = login.Token,
                oauth_token_secret = login.Secret,
                subdomain = settings.UserHost(login.Account),
                username = login.Account.Username
            });
        });

        api.MapPost("/user/{username}", async (HttpContext context, string username) =>
        {
            var p = await RequestParams.ReadAsync(context.Request);
            if (string.IsNullOrEmpty(p["password"]))
                return Replies.Error(400, 400, "A password is required.");
            if (!string.Equals(p["tosaccepted"], "true", StringComparison.OrdinalIgnoreCase))
                return Replies.Error(400, 400, "The terms of service must be accepted.");
            var account = store.CreateAccount(username, p["password"]!, out var error);
            if (account == null)
                return Replies.Error(400, 400, error);
            account.Email = p["email"] ?? "";
            return Replies.Ok(replies.User(account));
        });

        // The activity of the account: its uploads after since_id, one row per album.
        api.MapGet("/user/{username}/activity", async (HttpContext context, string username) =>
        {
            var (p, _, refusal) = await Authenticated(context);
            if (refusal != null)
                return refusal;
            if (store.FindAccount(username) is not { } account)
                return Replies.NotFound("User not found.");
            var sinceId = long.TryParse(p["since_id"], out var since) ? since : 0;
            var uploads = store.AllMedia(account).Where(m => m.Seq > sinceId).Take(Math.Max(p.Int("limit", 20), 0)).ToList();
            var actor = new { name = account.Username, type = "user", timestamp = 0L, url = replies.HostUrl(account) };
            var rows = uploads
                .GroupBy(m => m.Album)
                .Select(g => new
                {
                    actor,
                    target = new { name = g.Key.Name, type = "album", timestamp = g.Max(m => m.UploadDate), url = replies.HostUrl(account) + "album/" + Uri.EscapeDataString(Uri.EscapeDataString(g.Key.Path)) + "/url" },
                    targetOwner = actor,
                    time = g.Max(m => m.UploadDate),
                    totalUploads = g.Count(),
                    uploads = g.Select(m => new
                    {
                        actor,
                        @object = new { icon = replies.MediaUrl(m), name = m.Name, type = m.Type, timestamp = m.UploadDate, url = replies.MediaUrl(m) },
                        time = m.UploadDate,
                        type = "upload"
                    }).ToArray()
                })
                .ToArray();
            return Replies.Ok(new
            {
                count = uploads.Count,
                rollup_rows = rows,
                start_key = (uploads.Count > 0 ? uploads[^1].Seq : sinceId).ToString()
            });
        });

        api.MapPost("/track/{action}", async (HttpContext context, string action) =>
        {
            var (p, caller, refusal) = await Authenticated(context);
            if (refusal != null)
                return refusal;
            var parameters = p.Values.Where(v => v.Key != "format" && !v.Key.StartsWith("oauth_", StringComparison.Ordinal)).ToDictionary(v => v.Key, v => v.Value);
            store.Track(new TrackEvent(caller!.Username, action, int.TryParse(p["increment"], out var increment) ? increment : null, DateTimeOffset.UtcNow.ToUnixTimeSeconds(), parameters));
            return Replies.Done("track");
        });

        api.MapGet("/mobile/windows-desktop/upgrade", async (HttpContext context) =>
        {
            var (_, _, refusal) = await Authenticated(context);
            return refusal ?? Replies.Ok(new { url = settings.UpgradeUrl, version = settings.NewestVersion.ToString(), bodytext = settings.UpgradeText });
        });

        // Images of public albums whose name contains the search term.
        api.MapGet("/search/{term}/image", async (HttpContext context, string term) =>
        {
            var p = await RequestParams.ReadAsync(context.Request);
            term = RequestParams.DecodeUntilStable(term);
            var found = store.AllMedia()
                .Where(m => m.Type == "image" && m.Album.Privacy == "Public" && m.Name.Contains(term, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(m => m.Seq)
                .ToList();
            var (attribs, media) = replies.MediaPage(found, p.Int("page", 1), p.Int("perpage", p.Int("num", 20)));
            return Replies.Ok(new { result = new { _attribs = attribs, primary = new { media } } });
        });

        // The stand-in keeps no browsing categories.
        api.MapGet("/findstuff/-/category", () => Replies.Ok(new { category = Array.Empty<object>() }));
        api.MapGet("/findstuff/{name}/category", (string name) => Replies.NotFound("Category not found."));

        // Media urls hold escapes of their own, so both sides are compared fully decoded.
        MediaItem? FindMedia(string? url) =>
            url == null ? null : store.AllMedia().FirstOrDefault(m => RequestParams.DecodeUntilStable(replies.MediaUrl(m)) == RequestParams.DecodeUntilStable(url));

        api.MapGet("/media/!", async (HttpContext context) =>
        {
            var p = await RequestParams.ReadAsync(context.Request);
            return FindMedia(p.Id("id")) is { } media ? Replies.Ok(new { media = replies.Media(media) }) : Replies.NotFound("Media not found.");
        });

        api.MapGet("/media/{url}/meta", (string url) =>
        {
            if (FindMedia(RequestParams.DecodeUntilStable(url)) is not { } media)
                return Replies.NotFound("Media not found.");
            return ImageSize.Read(media.StoredPath) is { } size
                ? Replies.Ok(new { width = size.Width, height = size.Height })
                : Replies.Error(415, 415, "The media is not an image of a known format.");
        });

        // ---- the browser's signed link: log in and go where redirecturl says

        site.MapGet("/sitelogin", async (HttpContext context) =>
        {
            var (p, _, refusal) = await Authenticated(context);
            if (refusal != null)
                return refusal;
            var target = p["redirecturl"];
            return string.IsNullOrEmpty(target) ? Replies.Error(400, 400, "redirecturl is required.") : Results.Redirect(target);
        });

        // ---- the account's own host: user details, recent uploads, albums, privacy, uploads

        // The client asks for "user/user<name>" (its path has no slash before the name).
        Account? NamedUser(string name) =>
            store.FindAccount(name) ?? (name.StartsWith("user", StringComparison.OrdinalIgnoreCase) ? store.FindAccount(name[4..]) : null);

        async Task<IResult> GetUser(HttpContext context, string name)
        {
            var (_, _, refusal) = await OwnHost(context);
            if (refusal != null)
                return refusal;
            return NamedUser(RequestParams.DecodeUntilStable(name)) is { } account ? Replies.Ok(replies.User(account)) : Replies.NotFound("User not found.");
        }

        own.MapGet("/user/{name}", GetUser);
        own.MapGet("/user/user/{name}", GetUser);

        // Recent uploads of a user ("-": the caller).
        own.MapGet("/user/{name}/search", async (HttpContext context, string name) =>
        {
            var (p, caller, refusal) = await OwnHost(context);
            if (refusal != null)
                return refusal;
            var account = name == "-" ? caller : NamedUser(RequestParams.DecodeUntilStable(name));
            if (account == null)
                return Replies.NotFound("User not found.");
            var (attribs, media) = replies.MediaPage(store.AllMedia(account).OrderByDescending(m => m.Seq).ToList(), p.Int("page", 1), p.Int("perpage", p.Int("num", 20)));
            return Replies.Ok(new { _attribs = attribs, media });
        });

        own.MapGet("/album/!", async (HttpContext context) =>
        {
            var (p, caller, refusal) = await OwnHost(context);
            if (refusal != null)
                return refusal;
            if (store.FindAlbum(caller!, p.Id("id")) is not { } album)
                return AlbumNotFound();
            var page = p.Int("page", 0);
            var view = new Replies.AlbumView(page, page > 0 ? p.Int("perpage", 20) : 0, p["media"] ?? "all", p.Flag("recurse"), p["view"] == "flat");
            return Replies.Ok(new { album = replies.Album(album, view) });
        });

        own.MapPost("/album/!", async (HttpContext context) =>
        {
            var (p, caller, refusal) = await OwnHost(context);
            if (refusal != null)
                return refusal;
            var (album, code, message, suggestion) = store.CreateAlbum(caller!, p.Id("id"), p["name"]);
            return album != null ? Replies.Done("createAlbum") : Replies.Error(code == 107 ? 404 : code == 116 ? 409 : 400, code, message, suggestion);
        });

        own.MapGet("/album/{id}/url", async (HttpContext context, string id) =>
        {
            var (_, caller, refusal) = await OwnHost(context);
            if (refusal != null)
                return refusal;
            return store.FindAlbum(caller!, RequestParams.DecodeUntilStable(id)) is { } album ? Replies.Ok(replies.AlbumUrl(album)) : AlbumNotFound();
        });

        own.MapGet("/album/{id}/privacy", async (HttpContext context, string id) =>
        {
            var (_, caller, refusal) = await OwnHost(context);
            if (refusal != null)
                return refusal;
            return store.FindAlbum(caller!, RequestParams.DecodeUntilStable(id)) is { } album
                ? Replies.Ok(new { privacy = album.Privacy, password = album.Password })
                : AlbumNotFound();
        });

        own.MapPost("/album/{id}/privacy", async (HttpContext context, string id) =>
        {
            var (p, caller, refusal) = await OwnHost(context);
            if (refusal != null)
                return refusal;
            if (store.FindAlbum(caller!, RequestParams.DecodeUntilStable(id)) is not { } album)
                return AlbumNotFound();
            var privacy = PrivacyNames.FirstOrDefault(n => string.Equals(n, p["privacy"], StringComparison.OrdinalIgnoreCase));
            if (privacy == null)
                return Replies.Error(400, 400, "Unknown privacy setting.");
            lock (store.Gate)
            {
                album.Privacy = privacy;
                album.Password = p["password"] ?? "";
            }
            return Replies.Ok(new { privacy = album.Privacy, password = album.Password });
        });

        own.MapPost("/album/{id}/upload", async (HttpContext context, string id) =>
        {
            var (p, caller, refusal) = await OwnHost(context);
            if (refusal != null)
                return refusal;
            if (store.FindAlbum(caller!, RequestParams.DecodeUntilStable(id)) is not { } album)
                return AlbumNotFound();
            var type = p["type"]?.ToLowerInvariant();
            MediaItem? media;
            if (type == "url")
            {
                var source = p.Id("imageUrl");
                var known = FindMedia(source);
                if (known == null && !Uri.TryCreate(source, UriKind.Absolute, out _))
                    return Replies.Error(400, 400, "imageUrl is not a url.");
                var fileName = SafeFileName(known?.Name ?? Path.GetFileName(new Uri(source!).AbsolutePath));
                if (fileName == null)
                    return Replies.Error(400, 400, "The url names no file.");
                media = await store.AddMediaAsync(album, fileName, "image", async stream =>
                {
                    if (known != null)
                    {
                        await using var file = File.OpenRead(known.StoredPath);
                        await file.CopyToAsync(stream);
                    }
                    else
                    {
                        using var http = new HttpClient();
                        await using var download = await http.GetStreamAsync(source);
                        await download.CopyToAsync(stream);
                    }
                });
            }
            else
            {
                if (type != "image" && type != "video")
                    return Replies.Error(400, 400, "type must be Image, Video or url.");
                var upload = p.Files?.GetFile("uploadfile");
                var fileName = SafeFileName(upload?.FileName);
                if (upload == null || fileName == null)
                    return Replies.Error(400, 400, "The uploadfile part with a file name is required.");
                media = await store.AddMediaAsync(album, fileName, type, stream => upload.CopyToAsync(stream));
            }
            return media != null ? Replies.Done("upload") : Replies.Error(403, 403, "Not enough storage space left on this account.");
        });

        own.MapDelete("/media/!", async (HttpContext context) =>
        {
            var (p, caller, refusal) = await OwnHost(context);
            if (refusal != null)
                return refusal;
            if (FindMedia(p.Id("id")) is not { } media || media.Album.Owner != caller)
                return Replies.NotFound("Media not found.");
            store.RemoveMedia(media);
            return Replies.Done("delete");
        });

        // The files behind the media urls: files/<album id>/<file name>.
        own.MapGet("/files/{**path}", (HttpContext context, string path) =>
        {
            var slash = path.LastIndexOf('/');
            var owner = store.AccountByHost(context.Request.Host.Host);
            var album = owner == null || slash < 0 ? null : store.FindAlbum(owner, path[..slash]);
            MediaItem? media;
            lock (store.Gate)
                media = album?.Media.FirstOrDefault(m => m.Name == path[(slash + 1)..]);
            return media == null ? Replies.NotFound("File not found.") : Results.File(media.StoredPath, "application/octet-stream", media.Name);
        });
    }

    private static readonly string[] PrivacyNames =
        { "Default", "Public", "Private", "Protected", "Password", "PasswordProtected", "ProtectedWithPassword", "ProtectedWithoutPassword" };

    /// <summary>The last part of a file name as the client sends it; null for none.</summary>
    private static string? SafeFileName(string? name)
    {
        var fileName = Path.GetFileName((name ?? "").Replace('\\', '/').Trim().Trim('"'));
        return fileName.Length == 0 || fileName == "." || fileName == ".." || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ? null : fileName;
    }
}
