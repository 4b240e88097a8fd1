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

        // The caller named by oauth_token, when the request is signed with that token's secret; else the reply that refuses the call.
        async Task<(RequestParams P, Account? Caller, IResult? Refusal)> Authenticated(HttpContext context)
        {
            var p = await RequestParams.ReadAsync(context.Request);
            var caller = store.AccountByToken(p["oauth_token"]) is { } login && p.SignedWith(login.Secret) ? login.Account : null;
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

        // ---- fixed host: account, community feed, tracking, upgrade

        api.MapPost("/login/direct/!", async (HttpContext context) =>
        {
            var p = await RequestParams.ReadAsync(context.Request);
            // Signed without a token, so with an empty token secret.
            if (!p.SignedWith(""))
                return Replies.Unauthorized();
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

        // The activity of the accounts the user follows (view=following): their uploads after since_id, one row per album.
        api.MapGet("/user/{username}/activity", async (HttpContext context, string username) =>
        {
            var (p, _, refusal) = await Authenticated(context);
            if (refusal != null)
                return refusal;
            if (store.FindAccount(username) is not { } account)
                return Replies.NotFound("User not found.");
            if (p["view"] != "following")
                return Replies.Error(400, 400, "Unknown view.");
            var sinceId = long.TryParse(p["since_id"], out var since) ? since : 0;
            var uploads = store.FollowedMedia(account).Where(m => m.Seq > sinceId).Take(Math.Max(p.Int("limit", 20), 0)).ToList();
            var rows = uploads
                .GroupBy(m => m.Album)
                .Select(g =>
                {
                    var time = g.Max(m => m.UploadDate);
                    var actor = new { name = g.Key.Owner.Username, type = "user", timestamp = time, url = replies.HostUrl(g.Key.Owner) };
                    return new
                    {
                        actor,
                        target = new { name = g.Key.Name, type = "album", timestamp = time, url = replies.HostUrl(g.Key.Owner) + "album/" + Uri.EscapeDataString(Uri.EscapeDataString(g.Key.Path)) + "/url" },
                        targetOwner = actor,
                        time,
                        totalUploads = g.Count(),
                        uploads = g.Select(m => new
                        {
                            actor,
                            @object = new { icon = replies.MediaUrl(m), name = m.Name, type = m.Type, timestamp = m.UploadDate, url = replies.MediaUrl(m) },
                            time = m.UploadDate,
                            type = "upload"
                        }).ToArray()
                    };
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

        // ---- the browser's signed link: log in and go where redirecturl says

        site.MapGet("/sitelogin", async (HttpContext context) =>
        {
            var (p, _, refusal) = await Authenticated(context);
            if (refusal != null)
                return refusal;
            var target = p["redirecturl"];
            return string.IsNullOrEmpty(target) ? Replies.Error(400, 400, "redirecturl is required.") : Results.Redirect(target);
        });

        // ---- the account's own host: user details, profile picture, albums, privacy, uploads

        // The client asks for "user/user<name>" (its path has no slash before the name).
        own.MapGet("/user/{name}", async (HttpContext context, string name) =>
        {
            var (_, _, refusal) = await OwnHost(context);
            if (refusal != null)
                return refusal;
            name = RequestParams.DecodeUntilStable(name);
            var account = name.StartsWith("user", StringComparison.Ordinal) ? store.FindAccount(name[4..]) : null;
            return account != null ? Replies.Ok(replies.User(account)) : Replies.NotFound("User not found.");
        });

        own.MapGet("/profile_pic.png", (HttpContext context) =>
            store.AccountByHost(context.Request.Host.Host) != null ? Results.File(Replies.ProfilePicture, "image/png") : Replies.NotFound("Unknown host."));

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
            if (type != "image" && type != "video")
                return Replies.Error(400, 400, "type must be Image or Video.");
            var upload = p.Files?.GetFile("uploadfile");
            var fileName = SafeFileName(upload?.FileName);
            if (upload == null || fileName == null)
                return Replies.Error(400, 400, "The uploadfile part with a file name is required.");
            var media = await store.AddMediaAsync(album, fileName, type, stream => upload.CopyToAsync(stream));
            return media != null ? Replies.Done("upload") : Replies.Error(403, 403, "Not enough storage space left on this account.");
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
