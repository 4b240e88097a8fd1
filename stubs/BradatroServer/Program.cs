// Stands in for the Bradatro web service. The app and its tests reach it through the proxy setting of
// their config file (system.net/defaultProxy -> http://127.0.0.1:PORT): it answers proxy-form
// requests for the fixed hosts api.mediahost.example and api.media.example and for each account's
// own host u<id>.<suffix>, keeps accounts, albums and media in memory and stores uploaded files in
// the uploads folder. See Settings.Usage for the command line.
using System.Net;
using BradatroServer;
using Microsoft.AspNetCore.Http.Features;

Settings settings;
try
{
    settings = Settings.Parse(args);
}
catch (Exception e) when (e is ArgumentException or FormatException)
{
    Console.Error.WriteLine(e.Message);
    Console.Error.WriteLine(Settings.Usage);
    return 2;
}

var store = new Store(settings);
var replies = new Replies(settings, store);

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = Array.Empty<string>() });
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.Listen(IPAddress.Loopback, settings.Port);
    kestrel.Limits.MaxRequestBodySize = null;
    // A proxy-form request is routed on the host of its absolute target, whatever its Host header says.
    kestrel.AllowHostHeaderOverride = true;
});
builder.Services.Configure<FormOptions>(form =>
{
    form.MultipartBodyLengthLimit = long.MaxValue;
    form.ValueLengthLimit = int.MaxValue;
});

var app = builder.Build();

// With --verbose, one line per request, for reading what the client asked.
if (settings.Verbose)
    app.Use(async (context, next) =>
    {
        await next();
        Console.WriteLine($"{context.Request.Method} http://{context.Request.Host}{context.Request.Path}{context.Request.QueryString} -> {context.Response.StatusCode}");
    });

ServiceEndpoints.Map(app, settings, store, replies);
ControlEndpoints.Map(app, settings, store, replies);
app.MapFallback(() => Replies.NotFound("No such endpoint."));

app.Lifetime.ApplicationStarted.Register(() =>
    Console.WriteLine($"Listening on http://127.0.0.1:{settings.Port}/ (uploads in {settings.Uploads}, per-user hosts u<id>.{settings.UserHostSuffix})"));
app.Run();
return 0;
