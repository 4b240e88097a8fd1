// Stands in for the Bradatro web service: the control calls a test makes to set up and inspect the
// stand-in, under the path prefix /_control/ on any host (no client call uses that prefix).
// Parameters come from the query or a form body; replies are plain JSON (no envelope).
namespace BradatroServer;

public static class ControlEndpoints
{
    public static void Map(WebApplication app, Settings settings, Store store, Replies replies)
    {
        var control = app.MapGroup("/_control");

        object State(Account account) => new
        {
            username = account.Username,
            user_id = account.Id,
            subdomain = settings.UserHost(account),
            account_level = account.AccountLevel,
            next_account_level = account.NextAccountLevel,
            premium = account.Premium,
            @public = account.Public,
            megabytes_allowed = account.MegabytesAllowed,
            megabytes_used = store.MegabytesUsed(account),
            bytes_used = store.BytesUsed(account),
            preferred_picture_size = account.PreferredPictureSize,
            following = account.Following.Select(a => a.Username).ToArray()
        };

        // Sets what the parameters name; returns an error message for a value that does not parse.
        string? Apply(Account account, RequestParams p)
        {
            lock (store.Gate)
            {
                if (p["password"] is { Length: > 0 } password)
                    account.Password = password;
                if (p["account_level"] is { Length: > 0 } level)
                    account.AccountLevel = level;
                if (p["next_account_level"] is { } next)
                    account.NextAccountLevel = next;
                if (p["premium"] is { } premium)
                {
                    if (!bool.TryParse(premium, out var value))
                        return "premium must be true or false.";
                    account.Premium = value;
                }
                if (p["public"] is { } isPublic)
                {
                    if (!bool.TryParse(isPublic, out var value))
                        return "public must be true or false.";
                    account.Public = value;
                }
                if (p["megabytes_allowed"] is { } quota)
                {
                    if (!long.TryParse(quota, out var value) || value < 0)
                        return "megabytes_allowed must be a whole number.";
                    account.MegabytesAllowed = value;
                }
                if (p["preferred_picture_size"] is { } size)
                {
                    if (!int.TryParse(size, out var value) || value < 0)
                        return "preferred_picture_size must be a whole number.";
                    account.PreferredPictureSize = value;
                }
                // The names of the accounts it follows, comma-separated; empty for none.
                if (p["following"] is { } following)
                {
                    var followed = following.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(n => (Name: n, Account: store.FindAccount(n))).ToList();
                    if (followed.FirstOrDefault(f => f.Account == null).Name is { } unknown)
                        return "following names an unknown account: " + unknown + ".";
                    account.Following.Clear();
                    account.Following.AddRange(followed.Select(f => f.Account!));
                }
                return null;
            }
        }

        control.MapPost("/accounts", async (HttpContext context) =>
        {
            var p = await RequestParams.ReadAsync(context.Request);
            if (string.IsNullOrEmpty(p["password"]))
                return Replies.Error(400, 400, "password is required.");
            var account = store.CreateAccount(p["username"] ?? "", p["password"]!, out var error);
            if (account == null)
                return Replies.Error(409, 409, error);
            return Apply(account, p) is { } invalid ? Replies.Error(400, 400, invalid) : Results.Json(State(account), Replies.Json);
        });

        control.MapGet("/accounts/{username}", (string username) =>
            store.FindAccount(username) is { } account ? Results.Json(State(account), Replies.Json) : Replies.NotFound("User not found."));

        control.MapPost("/accounts/{username}", async (HttpContext context, string username) =>
        {
            if (store.FindAccount(username) is not { } account)
                return Replies.NotFound("User not found.");
            var p = await RequestParams.ReadAsync(context.Request);
            return Apply(account, p) is { } invalid ? Replies.Error(400, 400, invalid) : Results.Json(State(account), Replies.Json);
        });

        control.MapGet("/accounts/{username}/albums", (string username) =>
        {
            if (store.FindAccount(username) is not { } account)
                return Replies.NotFound("User not found.");
            lock (store.Gate)
                return Results.Json(account.Root.SelfAndDescendants().Select(a => new
                {
                    id = a.Path,
                    name = a.Name,
                    privacy = a.Privacy,
                    password = a.Password,
                    photo_count = a.Media.Count(m => m.Type == "image"),
                    video_count = a.Media.Count(m => m.Type == "video"),
                    subalbum_count = a.Children.Count
                }).ToArray(), Replies.Json);
        });

        control.MapGet("/accounts/{username}/media", (string username) =>
        {
            if (store.FindAccount(username) is not { } account)
                return Replies.NotFound("User not found.");
            return Results.Json(store.AllMedia(account).Select(m => new
            {
                seq = m.Seq,
                album = m.Album.Path,
                name = m.Name,
                type = m.Type,
                size = m.Size,
                uploaddate = m.UploadDate,
                file = m.StoredPath,
                url = replies.MediaUrl(m)
            }).ToArray(), Replies.Json);
        });

        control.MapGet("/tracking", (string? username) =>
            Results.Json(store.Tracking(username).Select(t => new
            {
                username = t.Username,
                action = t.Action,
                increment = t.Increment,
                time = t.Time,
                parameters = t.Parameters
            }).ToArray(), new System.Text.Json.JsonSerializerOptions(Replies.Json) { DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.Never }));

        object Version() => new { version = settings.NewestVersion, url = settings.UpgradeUrl, bodytext = settings.UpgradeText };

        control.MapGet("/version", () => Results.Json(Version(), Replies.Json));

        control.MapPost("/version", async (HttpContext context) =>
        {
            var p = await RequestParams.ReadAsync(context.Request);
            if (p["version"] is { } version)
            {
                if (!int.TryParse(version, out var value))
                    return Replies.Error(400, 400, "version must be a whole number, e.g. 10203 for 1.2.3.");
                settings.NewestVersion = value;
            }
            if (p["url"] is { } url)
                settings.UpgradeUrl = url;
            if (p["bodytext"] is { } text)
                settings.UpgradeText = text;
            return Results.Json(Version(), Replies.Json);
        });
    }
}
