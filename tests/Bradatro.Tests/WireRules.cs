/*
 * Checks the client's HTTP layer as strings and bytes: the query builder's output, double-escaped
 * album paths, OAuth-signed form posts, error bodies read as readable errors, reply
 * deserialisation and the upload auth injector. Tests that need the server sign in a user and wrap
 * their calls in a WireRecorder. The recorder sets itself as the process's default web proxy,
 * relays each connection to the fixture's server port and keeps a copy of what the client sent.
 * Requests then splits that copy into WireRequest objects. Parsing tests use Read, with the root
 * container's serializer, and Envelope to check the reply's status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ApplicationFramework.Contracts.BackgroundTransfer;
using Bradatro.Business.Contracts;
using Bradatro.Client.Contracts;
using Bradatro.Client.Extensions;
using Bradatro.Client.Services;
using Bradatro.Entities;
using Unity;
using velneNex.Umbrella.Patterns.Serialization;
using velneNex.Umbrella.Web;
using velneNex.Umbrella.Web.Query;
using Xunit;

namespace Bradatro.Tests
{
    /// <summary>
    /// The rules the HTTP side of every job rests on: how a request is built and signed, what reaches the wire,
    /// and how replies and error bodies are read.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class WireRules : IDisposable
    {
        readonly AppFixture _app;

        public WireRules(AppFixture app)
        {
            _app = app;
            // The fixture is shared, so its recordings are cleared before this test's requests
            // start.
            app.ClearRecorded();
        }

        /// <summary>What failed on the thread pool, which the product only logs, fails the test.</summary>
        public void Dispose() => Assert.Empty(_app.Schedulers.Errors);

        /// <summary>
        /// The JSON goes through the ISerializer the root container resolves, as UTF-8 bytes in a
        /// stream.
        /// </summary>
        T Read<T>(string json) => _app.Root.Resolve<ISerializer>().Deserialize<T>(new MemoryStream(Encoding.UTF8.GetBytes(json)));

        static EntityQueryResponse<T> Envelope<T>(EntityQueryResponse<T> reply)
        {
            // A status other than OK fails the test before the reply's content is read.
            Assert.Equal("OK", reply.Status);
            return reply;
        }

        [Fact]
        public void Query_url_sorts_parameters_ordinally_escapes_space_as_plus_and_keeps_the_last_value()
        {
            // Ordinal sorting puts "B" (0x42) before "a" and "b" (0x61, 0x62). The second "a"
            // replaces "first". "skipped", whose condition is false, and "none", whose value is
            // null, are dropped. The space becomes "+", and "/", "&" and "=" are percent-encoded.
            var uri = _app.Root.Resolve<IQueryBuilderFactory>().Get(new Uri("http://api.mediahost.example/media"))
                .Endpoint("!")
                .Param("b", "x y")
                .Param("a", "first")
                .Param("B", "1")
                .Param("a", "a/b&c=d")
                .Param("skipped", "1", () => false)
                .Param("kept", "yes", () => true)
                .Param("none", null)
                .Uri;

            Assert.Equal("http://api.mediahost.example/media/!?B=1&a=a%2Fb%26c%3Dd&b=x+y&kept=yes", uri.AbsoluteUri);
        }

        [SkippableFact]
        public void Album_path_with_a_space_and_a_slash_goes_escaped_twice_and_round_trips()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            using (var wire = new WireRecorder(_app.Server.Port))
            {
                var albums = user.Container.Resolve<IAlbumService>();
                var trip = user.Username + "/My Trip";
                var day = trip + "/Day 1";
                AppFixture.Await(albums.CreateAlbum(trip));
                AppFixture.Await(albums.CreateAlbum(day));
                var album = AppFixture.Await(albums.GetAlbum(day));
                // The privacy lookup takes the user name and the album path relative to the user
                // as separate arguments.
                var privacy = AppFixture.Await(albums.GetAlbumPrivacySettings(user.Username, "My Trip/Day 1"));

                Assert.Equal(day, album.Identifier);
                var stored = _app.Server.Albums(user.Username).Single(a => (string)a["id"] == day);
                // The privacy stored on the server must read the same as the returned enum's name.
                Assert.Equal((string)stored["privacy"], privacy.ToString());
                // Query values and path segments alike: "/" -> %2F -> %252F, " " -> %20 -> %2520.
                var twice = user.Username + "%252FMy%2520Trip%252FDay%25201";
                // Creating Day 1 posts the parent's id double-escaped, while the new album's name
                // is form-encoded once, with the space as "+".
                Assert.Contains(wire.Requests, r => r.Method == "POST" && r.Body.Contains("&id=" + user.Username + "%252FMy%2520Trip&name=Day+1&"));
                // A GET on the album endpoint sends the id double-escaped in the query.
                Assert.Contains(wire.Requests, r => r.Method == "GET" && r.Target.Contains("/album/!?") && r.Target.Contains("&id=" + twice + "&"));
                // Privacy is read from a path in which the album id is double-escaped as a
                // segment.
                Assert.Contains(wire.Requests, r => r.Method == "GET" && r.Target.Contains("/album/" + twice + "/privacy?"));
            }
        }

        [SkippableFact]
        public void Authenticated_post_after_signing_in_as_A_then_B_sends_Bs_token_with_its_parameters_form_encoded_in_the_body_only_when_asked()
        {
            _app.RequireDatabase();
            using (var a = _app.SignInNewUser())
            using (var b = SignedInAfter(a))
            using (var wire = new WireRecorder(_app.Server.Port))
            {
                // Read after B signed in, so this is B's session token.
                var bToken = _app.Authentication.CurrentIdentity.SessionToken;
                var albums = b.Container.Resolve<IAlbumService>();
                AppFixture.Await(albums.CreateAlbum(b.Username + "/Family"));
                AppFixture.Await(albums.UpdateAlbumPrivacySettings(b.Username, "Family", PrivacySetting.Private, "pass word"));

                var stored = _app.Server.Albums(b.Username).Single(x => (string)x["id"] == b.Username + "/Family");
                Assert.Equal("Private", (string)stored["privacy"]);
                Assert.Equal("pass word", (string)stored["password"]);

                // Exactly one POST ends in /privacy, the privacy update made above.
                var post = wire.Requests.Single(r => r.Method == "POST" && r.Target.EndsWith("/privacy"));
                Assert.Equal("application/x-www-form-urlencoded", post.Header("Content-Type"));
                // The form is split into name and value pairs at "&" and "=".
                var form = post.Body.Split('&').Select(p => p.Split('=')).ToArray();
                // Sorted ordinally, the oauth_* parameters among them.
                Assert.Equal(new[] { "format", "identifier", "oauth_nonce", "oauth_signature", "oauth_signature_method", "oauth_timestamp", "oauth_token", "oauth_version", "password", "privacy" }, form.Select(p => p[0]));
                // The token sent is B's, so the signing uses the latest login and not A's.
                Assert.Equal(bToken, form.Single(p => p[0] == "oauth_token")[1]);
                // The password's space goes as "+" in the body.
                Assert.Contains("&password=pass+word&privacy=Private", post.Body);
                // The identifier is the album name relative to the user, not the full path.
                Assert.Contains("identifier=Family&", post.Body);

                // Without the payload flag a POST keeps its parameters in the query and sends an empty body.
                AppFixture.Await(_app.Root.Resolve<ITrackingService>().LogAction(BradatroAnalyticsActions.AutoUploadSessionFileCount,
                    new Dictionary<BradatroAnalyticsParameters, int> { { BradatroAnalyticsParameters.FileCount, 12 } }));
                var track = wire.Requests.Single(r => r.Method == "POST" && r.Target.Contains("/track/"));
                // The parameters stay in the query, sorted, with format and increment before the
                // oauth_* ones.
                Assert.StartsWith("http://api.mediahost.example/track/win_dtu_auto_filesselected?format=json&increment=12&oauth_nonce=", track.Target);
                Assert.Contains("&oauth_token=" + bToken + "&", track.Target);
                Assert.Equal("", track.Body);
                // The server recorded the count that was sent.
                Assert.Equal(12, (int)_app.Server.Tracking(b.Username).Single()["increment"]);
            }
        }

        /// <summary>Signs in a second user over the first, after the first made an authenticated call.</summary>
        UserSession SignedInAfter(UserSession first)
        {
            // An authenticated call by the first user, so that the second sign-in replaces a token
            // that was already in use.
            AppFixture.Await(first.Container.Resolve<IAlbumService>().CreateAlbum(first.Username + "/Family"));
            return _app.SignInNewUser();
        }

        [SkippableFact]
        public void Error_body_of_a_refused_call_becomes_a_BradatroErrorResponse()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            {
                var albums = user.Container.Resolve<IAlbumService>();
                AppFixture.Await(albums.CreateAlbum(user.Username + "/Holiday"));
                // A second album under the same name is refused, which surfaces as an exception
                // from the call.
                var refused = Assert.ThrowsAny<Exception>(() => AppFixture.Await(albums.CreateAlbum(user.Username + "/Holiday")));

                var errors = _app.Root.Resolve<IExceptionResponseService>();
                // Found among the inner exceptions, as the synchronization wraps it.
                var error = errors.GetUserReadableErroMessage(new InvalidOperationException("Create failed", refused));
                Assert.IsType<WebExceptionWithResponse>(refused);
                // The message, code and suggestion come from the refused call's error body.
                Assert.Equal("An album with this name already exists.", error.Message);
                Assert.Equal(116, error.Code);
                Assert.Equal("Holiday2", error.Extras.Suggestion);
                // With no reply among the inner exceptions, no readable error comes back: null.
                Assert.Null(errors.GetUserReadableErroMessage(new InvalidOperationException("no reply")));
            }
        }

        [Fact]
        public void Album_reply_reads_attributes_sub_albums_media_and_parent()
        {
            // The album's fields sit under _attribs, and its sub-albums, media and parent sit
            // beside them.
            var album = Envelope(Read<EntityQueryResponse<AlbumResponse>>(@"{""status"":""OK"",""message"":"""",""code"":0,""content"":{""album"":{
                ""_attribs"":{""name"":""Trips"",""photo_count"":3,""subalbum_count"":2,""username"":""john"",""video_count"":1,""thumb"":""t.jpg"",""title"":""My trips"",""privacy"":""private"",""perPage"":20,""page"":2},
                ""album"":[{""_attribs"":{""name"":""Rome"",""privacy"":""Public""}},{""_attribs"":{""name"":""Oslo""}}],
                ""media"":[{""_attribs"":{""name"":""a.mp4"",""username"":""john"",""type"":""video"",""uploaddate"":1700000000},""url"":""http://h/a.mp4"",""title"":""a""}],
                ""parentAlbum"":{""_attribs"":{""name"":""john""}}}}}")).Response.Album;

            var attributes = album.Attributes;
            // Nine attributes are compared in one array, numbers as ints.
            Assert.Equal(new object[] { "Trips", 3, 2, "john", 1, "t.jpg", "My trips", 20, 2 },
                new object[] { attributes.Name, attributes.PhotoCount, attributes.SubAlbumCount, attributes.Username, attributes.VideoCount, attributes.Thumb, attributes.Title, attributes.PerPage, attributes.Page });
            // "private" in lower case still parses as Private.
            Assert.Equal(PrivacySetting.Private, album.Privacy);
            // Identifier joins the username and name attributes with a slash.
            Assert.Equal("john/Trips", album.Identifier);
            Assert.Equal(new[] { "Rome", "Oslo" }, album.SubAlbums.Select(s => s.Attributes.Name));
            // A sub-album with no privacy attribute reads as Default.
            Assert.Equal(new[] { PrivacySetting.Public, PrivacySetting.Default }, album.SubAlbums.Select(s => s.Privacy).ToArray());
            var media = album.Medias.Single();
            Assert.Equal(MediaType.Video, media.Attributes.Type);
            // The raw upload timestamp is kept unconverted in __uploadDate.
            Assert.Equal(1700000000L, media.Attributes.__uploadDate);
            Assert.Equal("http://h/a.mp4", media.Url);
        }

        [Fact]
        public void Privacy_reply_parses_names_in_any_case_and_an_unknown_one_as_Default()
        {
            // Wraps a content object in the reply envelope and returns the checked response.
            PrivacySettingsResponse Privacy(string content) =>
                Envelope(Read<EntityQueryResponse<PrivacySettingsResponse>>(@"{""status"":""OK"",""message"":"""",""code"":0,""content"":" + content + "}")).Response;

            var protectedOne = Privacy(@"{""privacy"":""ProtectedWithPassword"",""password"":""pw""}");
            Assert.Equal(PrivacySetting.ProtectedWithPassword, protectedOne.Privacy);
            Assert.Equal("pw", protectedOne.Password);
            Assert.Equal(PrivacySetting.Private, Privacy(@"{""privacy"":""private""}").Privacy);
            // A name that is not a known privacy setting falls back to Default.
            Assert.Equal(PrivacySetting.Default, Privacy(@"{""privacy"":""FriendsOnly""}").Privacy);
        }

        [SkippableFact]
        public void Upload_auth_injector_adds_the_credentials_of_the_login_current_when_the_queue_sends()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            {
                // The named registration that adds credentials to each transfer it creates.
                var injector = user.Container.Resolve<IBackgroundTransferService>("authInjectorBackgroundTransferService");
                // The album path in the URL is already double-escaped, as the client sends album
                // ids.
                var upload = _app.Authentication.CurrentIdentity.SubDomainUrl + "album/" + user.Username + "%252FPC/upload";
                var firstToken = _app.Authentication.CurrentIdentity.SessionToken;
                var first = injector.Create("upload", upload).Uri;

                // Signing out and in again issues a new token; the same injector signs the next transfer with it.
                AppFixture.Await(_app.Authentication.SignOut());
                Assert.True(AppFixture.Await(_app.Authentication.SignIn(user.Username, user.Password)));
                var secondToken = _app.Authentication.CurrentIdentity.SessionToken;
                // The same injector serves the second transfer, here with a query of its own.
                var second = injector.Create("upload", upload + "?type=Image").Uri;

                // Without a query, the oauth parameters start the query.
                Assert.StartsWith(upload + "?oauth_nonce=", first);
                Assert.Contains("&oauth_token=" + firstToken + "&", first);
                // With an existing query, the oauth parameters follow it after "&".
                Assert.StartsWith(upload + "?type=Image&oauth_nonce=", second);
                Assert.Contains("&oauth_token=" + secondToken + "&", second);
                Assert.NotEqual(firstToken, secondToken);
                Assert.Contains("&oauth_signature=", second);
            }
        }

        /// <summary>One request as its bytes went out: request line, headers and body.</summary>
        sealed class WireRequest
        {
            public string Method;
            public string Target;
            public string Head;
            public string Body;

            /// <summary>
            /// Skips the request line, matches the header name without regard to case and returns
            /// the trimmed value after the colon. It returns null when the header is absent, and
            /// SingleOrDefault throws if it appears twice.
            /// </summary>
            public string Header(string name) => Head.Split(new[] { "\r\n" }, StringSplitOptions.None).Skip(1)
                .Where(l => l.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase)).Select(l => l.Substring(name.Length + 1).Trim()).SingleOrDefault();
        }

        /// <summary>
        /// Put in as the process's proxy in front of the stand-in: a plain TCP relay that records the bytes each
        /// connection sends, so a test reads what the product put on the wire. Disposing puts the proxy back.
        /// </summary>
        sealed class WireRecorder : IDisposable
        {
            /// <summary>
            /// Port 0 lets the OS pick a free port, which is read back when the proxy is set.
            /// </summary>
            readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// The proxy in force before, put back by Dispose.
            /// </summary>
            readonly IWebProxy _proxy = WebRequest.DefaultWebProxy;
            /// <summary>
            /// One stream per connection, holding only what the client sent.
            /// </summary>
            readonly List<MemoryStream> _sent = new List<MemoryStream>();
            readonly List<TcpClient> _connections = new List<TcpClient>();
            readonly int _standIn;

            public WireRecorder(int standInPort)
            {
                _standIn = standInPort;
                _listener.Start();
                // The accept loop runs in the background. The proxy is set only after the listener
                // has started, so no connection arrives before it listens.
                Task.Run(Accept);
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)_listener.LocalEndpoint).Port);
            }

            async Task Accept()
            {
                while (true)
                {
                    // A server-side connection is opened for each accepted client.
                    TcpClient client, server = new TcpClient();
                    try
                    {
                        client = await _listener.AcceptTcpClientAsync();
                        await server.ConnectAsync(IPAddress.Loopback, _standIn);
                    }
                    catch (Exception)
                    {
                        // Any failure ends the loop, including the exception accepting throws once
                        // Dispose stops the listener.
                        return;
                    }
                    var sent = new MemoryStream();
                    lock (_sent)
                    {
                        _sent.Add(sent);
                        _connections.Add(client);
                        _connections.Add(server);
                    }
                    // Two pumps per connection, one for each direction; only client-to-server
                    // bytes are recorded. The tasks are not awaited.
                    var _ = Pump(client, server, sent);
                    var __ = Pump(server, client, null);
                }
            }

            static async Task Pump(TcpClient from, TcpClient to, MemoryStream record)
            {
                var buffer = new byte[64 * 1024];
                try
                {
                    int read;
                    // Reads until the peer closes (a read of 0) or the stream throws.
                    while ((read = await from.GetStream().ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        if (record != null)
                            lock (record) record.Write(buffer, 0, read);
                        await to.GetStream().WriteAsync(buffer, 0, read);
                    }
                }
                catch (Exception)
                {
                }
                // Closing both ends after either direction stops also ends the pump running the
                // other way.
                from.Close();
                to.Close();
            }

            public WireRequest[] Requests
            {
                get
                {
                    var result = new List<WireRequest>();
                    lock (_sent)
                        foreach (var sent in _sent)
                        {
                            byte[] bytes;
                            lock (sent) bytes = sent.ToArray();
                            var text = Encoding.UTF8.GetString(bytes);
                            // One connection can carry several requests, so they are parsed one
                            // after another until no complete header block is left.
                            for (var at = 0; at < text.Length;)
                            {
                                var end = text.IndexOf("\r\n\r\n", at, StringComparison.Ordinal);
                                if (end < 0)
                                    break;
                                var request = new WireRequest { Head = text.Substring(at, end - at) };
                                var line = request.Head.Split(new[] { "\r\n" }, StringSplitOptions.None)[0].Split(' ');
                                request.Method = line[0];
                                // Through a proxy the request line holds the absolute URI, which
                                // is why the targets start with the scheme and host.
                                request.Target = line[1];
                                // Without a Content-Length header the body counts as empty.
                                var length = int.Parse(request.Header("Content-Length") ?? "0");
                                // Math.Min cuts the body short if it has not fully arrived yet.
                                request.Body = text.Substring(end + 4, Math.Min(length, text.Length - end - 4));
                                result.Add(request);
                                // The next request starts right after this one's body.
                                at = end + 4 + length;
                            }
                        }
                    return result.ToArray();
                }
            }

            public void Dispose()
            {
                // The previous proxy is restored first, so later requests in the process no longer
                // go through this relay.
                WebRequest.DefaultWebProxy = _proxy;
                // Stopping the listener makes the pending accept throw, which ends the accept
                // loop.
                _listener.Stop();
                lock (_sent)
                    foreach (var connection in _connections)
                        connection.Close();
            }
        }
    }
}
