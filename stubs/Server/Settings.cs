// Part of the stand-in for the game's server: the port it listens on and the host map that the
// HTTP stand-ins (BestHTTP, UnityWebRequest) use, both read from the game's settings file
// (GameConfig.json beside the program); NOVEL_SERVER_PORT overrides the port. A request to a host
// that is neither this machine nor mapped to it fails as a network error: no request leaves here.
using System;
using System.IO;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace NovelServer
{
    public static class Settings
    {
        static JObject file;
        static JObject File
        {
            get
            {
                if (file == null)
                {
                    var path = Path.Combine(AppContext.BaseDirectory, "GameConfig.json");
                    file = System.IO.File.Exists(path) ? JObject.Parse(System.IO.File.ReadAllText(path)) : new JObject();
                }
                return file;
            }
        }

        public static int Port
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("NOVEL_SERVER_PORT");
                if (int.TryParse(env, out var port)) return port;
                return (int?)File["port"] ?? 18080;
            }
        }

        /// <summary>The address that a request for this URI goes to on this machine.</summary>
        public static Uri Map(Uri uri)
        {
            if (uri.IsLoopback) return uri;
            var hosts = File["hosts"] as JObject;
            var target = (string)hosts?[uri.Host];
            if (target == null)
                throw new HttpRequestException("Host not reachable: " + uri.Host);
            var to = new Uri(target.Replace("{port}", Port.ToString()));
            return new UriBuilder(uri) { Scheme = to.Scheme, Host = to.Host, Port = to.Port }.Uri;
        }
    }
}
