/*
 * Works out a local web project folder from the current directory and a port from the configured
 * service base address, then passes both, with an empty virtual path, to the three-argument
 * Ensure.
 */
using System;
using velneNex.Umbrella.Client.Services;

namespace velneNex.Umbrella.Client
{
    public static class DevelopmentWebServer
    {
        public const string ProcessName = "webdev.webserver40";

        public static bool Ensure(String webServerName)
        {
            // Uri.Port falls back to the scheme default, 443 for https, when the address names no
            // port.
            Int32 port = new Uri(ServiceRegistry.BaseAddress).Port;
            String localPath = Environment.CurrentDirectory;
            // Keeps everything up to and including "\Src\": C:\Work\Src\App\bin gives
            // C:\Work\Src\, and the server name is appended to that.
            localPath = localPath.Substring(0, localPath.IndexOf(@"\Src\") + 5);
            localPath += webServerName;
            String virtualPath = "";

            return Ensure(port, localPath, virtualPath);
        }

        public static bool Ensure(Int32 port, String localPath, String virtualPath)
        {
            return false;
        }
    }
}
