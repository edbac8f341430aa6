using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh start of the game for each test: its own data folder, the statics of a new process.</summary>
public static class Harness
{
    public static string DataDir { get; private set; }

    /// <summary>One free port for the server stand-in in every test: GameConfig reads the port once a run of the tests.</summary>
    public static readonly int ServerPort = FreePort();

    static int FreePort()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static void Fresh(string scene = null)
    {
        DataDir = Path.Combine(Path.GetTempPath(), "novel-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("NOVEL_DATA_DIR", DataDir);
        // GameConfig reads the port once a run, whichever test starts the title scene first.
        Environment.SetEnvironmentVariable("NOVEL_SERVER_PORT", ServerPort.ToString());
        Restart(scene);
    }

    /// <summary>The game started again on the same data folder, with the statics of a new process.</summary>
    public static void Restart(string scene = null)
    {
        ResetSingletons();
        Host.Start(scene);
    }

    /// <summary>Singleton&lt;T&gt;'s, SoundManager's, OptionData's, Table's, ResourceLoader's, StoreUtil's and CameraPlay's statics and NGUI's click handler live as long as the process; a new run starts them anew.</summary>
    static void ResetSingletons()
    {
        var open = typeof(Singleton<>);
        foreach (var t in open.Assembly.GetTypes())
            for (var b = t.BaseType; b != null; b = b.BaseType)
                if (!b.IsGenericType || b.ContainsGenericParameters) continue;
                else if (b.GetGenericTypeDefinition() == open)
                {
                    b.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                    b.GetField("applicationIsQuitting", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
                }
                else if (b.GetGenericTypeDefinition() == typeof(Table<,,>))
                    ((System.Collections.IDictionary)b.GetField("useLocalDic", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        const BindingFlags statics = BindingFlags.Static | BindingFlags.NonPublic;
        typeof(SoundManager).GetField("_instance", statics).SetValue(null, null);
        typeof(SoundManager).GetField("applicationIsQuitting", statics).SetValue(null, false);
        typeof(ResourceLoader).GetField("manifest", statics).SetValue(null, null);
        typeof(StoreUtil).GetField("storeController", statics).SetValue(null, null);
        typeof(StoreUtil).GetField("storeExtensionProvider", statics).SetValue(null, null);
        ((System.Collections.IDictionary)typeof(ResourceLoader).GetField("bundles", statics).GetValue(null)).Clear();
        UICamera.onClick = null;
        foreach (var f in typeof(CameraPlay).GetFields(statics | BindingFlags.Public))
            f.SetValue(null, null);
        // OptionData reads the saved music and sound switches once a process: a new run reads them from its own data folder.
        Engine.Reset();
        typeof(OptionData).GetField("isInitiated", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(OptionData.Instance, false);
        OptionData.Instance.Init();
    }

    /// <summary>Plays frames until the task is done, and gives its result.</summary>
    public static T Run<T>(UniRx.Async.UniTask<T> task, int maxFrames = 300)
    {
        var awaiter = task.GetAwaiter();
        Xunit.Assert.True(Host.Until(() => awaiter.IsCompleted, maxFrames), "still running after " + maxFrames + " frames");
        return awaiter.GetResult();
    }

    /// <summary>Starts the server stand-in on a copy of its data in the test's folder, which the test may change; the copy's folder.</summary>
    public static string ServerOnCopy()
    {
        var data = Path.Combine(DataDir, "server");
        Directory.CreateDirectory(data);
        foreach (var f in Directory.GetFiles(NovelServer.GameServer.DataDir)) File.Copy(f, Path.Combine(data, Path.GetFileName(f)));
        NovelServer.GameServer.Start(data);
        return data;
    }

    public static void Do(params string[] steps) { foreach (var step in steps) Host.Do(step); }

    public static bool Shows(string text) { return UILabel.VisibleTexts().Contains(text); }

    public static bool Logged(string line) { lock (Host.Log) return Host.Log.Contains(line); }

    /// <summary>What LoadingScene does before the login: the services, the tables, the user's saves.</summary>
    public static void BeforeLogin()
    {
        PushManager.Instance.Init();
        BranchManager.Instance.Init();
        MetaLoader.Instance.Init();
        Run(MetaLoader.Instance.Load(false));
        Run(DocListTable.Instance.Load());
        foreach (var load in new[] { ConfigTable.Instance.LoadTable(), LocaleTable.Instance.LoadTable(), NovelListTable.Instance.LoadTable(),
            ShopTable.Instance.LoadTable(), EventGroupTable.Instance.LoadTable(), RewardEventTable.Instance.LoadTable() })
            Xunit.Assert.True(TableResultHelper.IsSuccess(Run(load)));
        UserManager.Instance.Init();
    }

    public static T Private<T>(object target, string field)
    {
        return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
    }
}
