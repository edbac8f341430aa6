// Stand-in for the game's server: HTTP on 127.0.0.1 (port from NovelServer.Settings). Requests to
// /api/<command> go to the handler registered under that command name; the table side answers
// getMetaList and each table API with {result, data, updateHash} from the data files (one JSON
// array per table id, e.g. NovelList.json, Novel_1.json). POSTs ending in /exec are the sheet
// service: the rows of the sheet whose doc id ("doc-<table id>") is in the form field ssid.
// Requests are handled one at a time, in order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NovelServer
{
    /// <summary>One request as a command handler sees it.</summary>
    public sealed class Call
    {
        public Dictionary<string, string> Query;
        public string Body;
    }

    public static partial class GameServer
    {
        static HttpListener listener;

        /// <summary>The folder of the data files: Server/data beside the program unless Start names another.</summary>
        public static string DataDir { get; private set; }

        /// <summary>Handlers by command name (the part after /api/); each answers the JSON to send.</summary>
        static readonly Dictionary<string, Func<Call, JToken>> commands = new Dictionary<string, Func<Call, JToken>>();

        /// <summary>The table APIs that the game's tables name, and the table id each serves.</summary>
        static readonly Dictionary<string, string> tableApis = new Dictionary<string, string>
        {
            { "getNovelList", "NovelList" },
            { "getLocaleList", "Locale" },
            { "getConfigList", "Config" },
            { "getShopList", "Shop" },
            { "getEventGroupList", "EventGroup" },
            { "getRewardEventList", "RewardEvent" },
            { "getNovelData", "Novel" },
            { "getEpisodeList", "Episode" },
            { "getCharacterList", "Character" },
            { "getBranchList", "Branch" },
            { "getItemList", "Item" },
            { "getGalleryList", "Gallery" },
        };

        static GameServer()
        {
            commands["getMetaList"] = GetMetaList;
            foreach (var api in tableApis)
            {
                var table = api.Value;
                commands[api.Key] = call => GetTable(table, call);
            }
            AddUserCommands(commands);
        }

        /// <summary>Where a later part registers the POST commands that change a user's state.</summary>
        static partial void AddUserCommands(Dictionary<string, Func<Call, JToken>> commands);

        public static void Start(string dataDir = null)
        {
            Stop();
            DataDir = dataDir ?? Path.Combine(AppContext.BaseDirectory, "Server", "data");
            LoadUsers();
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + Settings.Port + "/");
            listener.Start();
            var running = listener;
            Task.Run(() => Serve(running));
        }

        public static void Stop()
        {
            if (listener == null) return;
            try { listener.Close(); } catch (ObjectDisposedException) { }
            listener = null;
        }

        static async Task Serve(HttpListener running)
        {
            while (running.IsListening)
            {
                HttpListenerContext context;
                try { context = await running.GetContextAsync(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception e) { Console.Error.WriteLine("[Server] " + e); }
            }
        }

        static void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            var path = request.Url.AbsolutePath;
            JToken answer;
            int status = 200;
            if (path.StartsWith("/api/") && commands.TryGetValue(path.Substring(5), out var handler))
            {
                var query = request.QueryString.AllKeys.Where(k => k != null).ToDictionary(k => k, k => request.QueryString[k]);
                answer = handler(new Call { Query = query, Body = body });
            }
            else if (request.HttpMethod == "POST" && path.EndsWith("/exec"))
                answer = GetSheet(ParseForm(body));
            else
            {
                status = 404;
                answer = new JObject { ["result"] = false };
            }
            var bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static Dictionary<string, string> ParseForm(string body)
        {
            return body.Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2))
                .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");
        }

        // ---- tables ----

        static string TablePath(string tableId) { return Path.Combine(DataDir, tableId + ".json"); }

        static string Hash(byte[] bytes) { return Convert.ToHexString(SHA1.HashData(bytes)).Substring(0, 12).ToLowerInvariant(); }

        static JToken GetMetaList(Call call)
        {
            var metaList = new JObject();
            foreach (var file in Directory.GetFiles(DataDir, "*.json").OrderBy(f => f, StringComparer.Ordinal))
                metaList[Path.GetFileNameWithoutExtension(file)] = new JObject { ["updateHash"] = Hash(File.ReadAllBytes(file)) };
            var metaHash = Hash(Encoding.UTF8.GetBytes(metaList.ToString(Formatting.None)));
            return new JObject { ["result"] = true, ["data"] = new JObject { ["metaHash"] = metaHash, ["metaList"] = metaList } };
        }

        static JToken GetTable(string table, Call call)
        {
            var tableId = table;
            if (call.Query.TryGetValue("novelIndex", out var novel))
            {
                if (!int.TryParse(novel, out var novelIndex)) return new JObject { ["result"] = false };
                tableId = table + "_" + novelIndex;
            }
            var path = TablePath(tableId);
            if (!File.Exists(path)) return new JObject { ["result"] = false };
            var bytes = File.ReadAllBytes(path);
            return new JObject { ["result"] = true, ["data"] = JArray.Parse(Encoding.UTF8.GetString(bytes)), ["updateHash"] = Hash(bytes) };
        }

        static JToken GetSheet(Dictionary<string, string> form)
        {
            form.TryGetValue("ssid", out var docId);
            var path = docId != null && docId.StartsWith("doc-") && docId.All(c => char.IsLetterOrDigit(c) || c == '-' || c == '_')
                ? TablePath(docId.Substring(4)) : null;
            if (path == null || !File.Exists(path)) return new JObject { ["result"] = false };
            return new JObject { ["result"] = true, ["data"] = JArray.Parse(File.ReadAllText(path)) };
        }
    }
}
