using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Bradatro.Tests
{
    /// <summary>
    /// The web-service stand-in (stubs/BradatroServer), started on the port of the proxy named in the test project's
    /// config, and its control API (/_control/..., plain JSON) for setting up accounts and reading what reached it.
    /// Like the product, it is reached only through that proxy setting.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        /// <summary>The stand-in answers its control calls on any host; this is the service's own.</summary>
        static readonly Uri Control = new Uri("http://api.mediahost.example/_control/");

        readonly Process _process;
        readonly StringBuilder _output = new StringBuilder();
        int _accounts;

        public StandIn(string uploads)
        {
            Port = WebRequest.DefaultWebProxy.GetProxy(Control).Port;
            var program = typeof(StandIn).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "BradatroServer").Value;
            var arguments = $"\"{program}\" --port {Port} --uploads \"{uploads}\"";
            // On Unix a shell holds it and stops it when this process's end closes its input, even after a crash.
            var unix = Environment.OSVersion.Platform == PlatformID.Unix;
            _process = new Process
            {
                StartInfo = new ProcessStartInfo(unix ? "/bin/sh" : "dotnet", unix ? "-c 'dotnet " + arguments + " & read _; kill $!'" : arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };
            var listening = new ManualResetEventSlim();
            DataReceivedEventHandler read = (s, e) =>
            {
                lock (_output) _output.AppendLine(e.Data);
                if (e.Data != null && e.Data.StartsWith("Listening on"))
                    listening.Set();
            };
            _process.OutputDataReceived += read;
            _process.ErrorDataReceived += read;
            _process.Start();
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            for (var waited = 0; !listening.Wait(500); waited += 500)
                if (_process.HasExited || waited > 60000)
                    throw new InvalidOperationException("The stand-in did not start:\n" + Output);
        }

        public int Port { get; }

        /// <summary>What the stand-in printed.</summary>
        public string Output
        {
            get { lock (_output) return _output.ToString(); }
        }

        /// <summary>A new free account with a name of its own; settings as for <see cref="SetAccount"/>.</summary>
        public (string Username, string Password) CreateAccount(params (string Name, object Value)[] settings)
        {
            var username = "user" + Interlocked.Increment(ref _accounts) + "_" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var password = "Pass-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Call("POST", "accounts", new[] { ("username", (object)username), ("password", password) }.Concat(settings).ToArray());
            return (username, password);
        }

        /// <summary>The account's state: account_level, next_account_level, premium, public, megabytes_allowed/used, bytes_used,
        /// preferred_picture_size, following...</summary>
        public JObject Account(string username) => (JObject)Call("GET", "accounts/" + username);

        /// <summary>Sets any of password, account_level, next_account_level, premium, public, megabytes_allowed, preferred_picture_size,
        /// following (the names of the accounts it follows, comma-separated).</summary>
        public JObject SetAccount(string username, params (string Name, object Value)[] settings) => (JObject)Call("POST", "accounts/" + username, settings);

        /// <summary>The account's albums, root first: id (path from the username), name, privacy, password, counts.</summary>
        public JArray Albums(string username) => (JArray)Call("GET", "accounts/" + username + "/albums");

        /// <summary>The account's uploaded media: album, name, type, size, file (stored copy)...</summary>
        public JArray Media(string username) => (JArray)Call("GET", "accounts/" + username + "/media");

        /// <summary>The tracking calls received (username, action, increment, parameters), for one user or all.</summary>
        public JArray Tracking(string username = null) => (JArray)Call("GET", "tracking" + (username == null ? "" : "?username=" + Uri.EscapeDataString(username)));

        /// <summary>Sets the newest version the upgrade check answers (version as 10203 for 1.2.3, url, bodytext).</summary>
        public JObject SetVersion(params (string Name, object Value)[] settings) => (JObject)Call("POST", "version", settings);

        JToken Call(string method, string path, (string Name, object Value)[] form = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(new Uri(Control, path));
            request.Method = method;
            if (form != null)
            {
                var body = Encoding.UTF8.GetBytes(string.Join("&", form.Select(p =>
                    p.Name + "=" + Uri.EscapeDataString(p.Value is bool b ? (b ? "true" : "false") : Convert.ToString(p.Value, System.Globalization.CultureInfo.InvariantCulture)))));
                request.ContentType = "application/x-www-form-urlencoded";
                using (var stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
            }
            try
            {
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return JToken.Parse(reader.ReadToEnd());
            }
            catch (WebException e) when (e.Response != null)
            {
                using (var reader = new StreamReader(e.Response.GetResponseStream()))
                    throw new InvalidOperationException($"{method} {path}: {(int)((HttpWebResponse)e.Response).StatusCode} {reader.ReadToEnd()}", e);
            }
        }

        public void Dispose()
        {
            try
            {
                _process.StandardInput.Close();
                if (!_process.WaitForExit(10000))
                    _process.Kill();
            }
            catch (InvalidOperationException)
            {
            }
            _process.Dispose();
        }
    }
}
