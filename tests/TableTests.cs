/*
 * Tests the game's table loaders against a local GameServer that each test starts fresh.
 * MetaLoader must load its hashes first, DocListTable then reads the document list, and only after
 * that can the individual tables load. A table is downloaded (SuccessRemote) when it is new or its
 * hash changed, and is read from the cache (SuccessLocal) when its hash is unchanged. Error cases
 * come back as TableResult codes rather than exceptions. Dispose stops the server and turns
 * Google-sheet mode off, so a test that sets that flag does not carry it into the next one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NovelServer;
using UniRx.Async;
using UnityEngine;
using Xunit;
using static Harness;

/// <summary>
/// Tables at start, table refresh, TableBuild and Google-sheet mode: the game's table classes against
/// the server stand-in on a free port.
/// </summary>
public class TableTests : IDisposable
{
    public TableTests()
    {
        // The first load in a test expects SuccessRemote for every table, so each test relies on
        // this fresh start with nothing cached.
        Harness.Fresh();
        GameServer.Start();
    }

    public void Dispose()
    {
        GameServer.Stop();
        // Resetting the flag here, rather than at the end of the Google-sheet test, turns it off
        // even when that test fails partway.
        TestVars.readFromGoogleSheet.BoolValue = false;
    }

    /// <summary>What LoadingScene.LoadTables does: meta hashes, the doc list, then three tables together.</summary>
    static TableResult[] LoadStartTables()
    {
        // Init must come before Load; the meta load must download (SuccessRemote), while the doc
        // list is read locally (SuccessLocal) when not in Google-sheet mode.
        MetaLoader.Instance.Init();
        Assert.Equal(TableResult.SuccessRemote, Run(MetaLoader.Instance.Load(false)));
        Assert.Equal(TableResult.SuccessLocal, Run(DocListTable.Instance.Load()));
        // The three loads run together, and WhenAll returns their results in list order.
        return Run(UniTask.WhenAll(new List<UniTask<TableResult>>
        {
            NovelListTable.Instance.LoadTable(),
            LocaleTable.Instance.LoadTable(),
            ConfigTable.Instance.LoadTable(),
        }));
    }

    [Fact]
    public void TablesLoadFromServerThenFromCacheWhenHashUnchanged()
    {
        // Nothing is cached yet, so every start table is downloaded.
        Assert.All(LoadStartTables(), r => Assert.Equal(TableResult.SuccessRemote, r));
        Assert.Equal("달빛 서점", NovelListTable.Instance.Get(1).Title);
        Assert.Equal("확인", LocaleTable.GetString("common_popup_ok"));
        Assert.Equal("총 3화", LocaleTable.GetString("novelinfopopup_episodenumber_text", 3));
        Assert.Equal(5, ConfigTable.MaxRechargeHeart);
        Assert.Equal(1, ConfigTable.Instance.GetIntVal("PolicyService"));
        // Episode tables load per novel, here novel 1, which has two episodes.
        Assert.Equal(TableResult.SuccessRemote, Run(EpisodeTable.Instance.LoadTableInstance(1)));
        Assert.Equal(2, EpisodeTable.Instance.GetEpisodeCount());

        // Quitting saves the hashes; the next run reads the unchanged tables from the cache.
        Application.Quit();
        // The hashes were saved by Application.Quit, so after the restart every unchanged table
        // comes from the cache instead of the server.
        Harness.Restart();
        Assert.All(LoadStartTables(), r => Assert.Equal(TableResult.SuccessLocal, r));
        Assert.Equal("확인", LocaleTable.GetString("common_popup_ok"));
        Assert.Equal(3, ConfigTable.ResetAllHeart);
        Assert.Equal(TableResult.SuccessLocal, Run(EpisodeTable.Instance.LoadTableInstance(1)));
    }

    [Fact]
    public void TableCleanedUpWithoutItsHashIsReadAgain()
    {
        LoadStartTables();
        // After CleanUp the table can be loaded again, and it comes from the cache rather than
        // from the server.
        LocaleTable.Instance.CleanUp();
        Assert.Equal(TableResult.SuccessLocal, Run(LocaleTable.Instance.LoadTable()));
        Assert.Equal("확인", LocaleTable.GetString("common_popup_ok"));
    }

    [Fact]
    public void ServerNotAnsweringGivesNetworkErrorAfterTries()
    {
        // With the server stopped before Init, the meta request gets no answer.
        GameServer.Stop();
        MetaLoader.Instance.Init();
        Assert.Equal(TableResult.NetworkError, Run(MetaLoader.Instance.Load(false)));
        // Three "Error: Meta " log lines show that three attempts are made before NetworkError is
        // returned.
        Assert.Equal(3, Host.Log.Count(l => l.StartsWith("Error: Meta ")));
        Assert.Equal(TableResult.NetworkError, Run(LocaleTable.Instance.LoadTable()));
    }

    [Fact]
    public void ChangedHashIsSeenAndOnlyThatTableReloads()
    {
        // Edits to the files in this data directory change what the server serves for this test
        // only.
        var data = Harness.ServerOnCopy();
        LoadStartTables();

        bool updated = false;
        // The handler is set after the start load, so only a later hash change can fire it.
        MetaLoader.Instance.SetTableUpdateHandler(() => updated = true);
        var novels = Path.Combine(data, "NovelList.json");
        // The replace also matches the start of the next field, so only novel 1's title changes.
        File.WriteAllText(novels, File.ReadAllText(novels).Replace("달빛 서점\",\"Genre1", "달빛 서점 2부\",\"Genre1"));
        Assert.True(Host.Until(() => updated, 2000));
        // The update was noticed only after more than 60 seconds of real time had passed.
        Assert.True(Time.realtimeSinceStartup > 60f);

        // Only the edited table is downloaded; Locale's hash is unchanged, so its refresh reads
        // the cache.
        Assert.Equal(TableResult.SuccessRemote, Run(NovelListTable.Instance.RefreshTable()));
        Assert.Equal("달빛 서점 2부", NovelListTable.Instance.Get(1).Title);
        Assert.Equal(TableResult.SuccessLocal, Run(LocaleTable.Instance.RefreshTable()));
    }

    [Fact]
    public void TableBuildWritesEachDocListSheet()
    {
        Harness.Fresh("TableBuild");
        var tables = Path.Combine(Application.streamingAssetsPath, "tables");
        // Waits up to 300 frames for the TableBuild scene to log its result, then requires that
        // result to be True.
        Assert.True(Host.Until(() => Host.Log.Any(l => l.StartsWith("Result ")), 300));
        Assert.Contains("Result True", Host.Log);
        // Each document in the doc list must be written as a file named by its id, with no
        // extension.
        foreach (var id in new[] { "DocList", "NovelList", "Novel_1", "Episode_1", "Character_1", "Branch_1", "Item_1", "Gallery_1" })
            Assert.True(File.Exists(Path.Combine(tables, id)), id);
        Assert.Contains("빌린 책", File.ReadAllText(Path.Combine(tables, "Episode_1")));
    }

    [Fact]
    public void GoogleSheetModeLoadsTablesByDocId()
    {
        TestVars.readFromGoogleSheet.BoolValue = true;
        MetaLoader.Instance.Init();
        // In Google-sheet mode the meta load counts as local, and no table can load until the doc
        // list is in (DocListNull).
        Assert.Equal(TableResult.SuccessLocal, Run(MetaLoader.Instance.Load(false)));
        Assert.Equal(TableResult.DocListNull, Run(LocaleTable.Instance.LoadTable()));
        Assert.Equal(TableResult.SuccessRemote, Run(DocListTable.Instance.Load()));
        Assert.Equal("doc-Locale", DocListTable.Instance.Get("Locale").DocId);
        Assert.Equal(TableResult.SuccessRemote, Run(LocaleTable.Instance.LoadTable()));
        Assert.Equal("확인", LocaleTable.GetString("common_popup_ok"));
        Assert.Equal(TableResult.SuccessRemote, Run(ItemTable.Instance.LoadTableInstance(1)));
        Assert.Equal(new[] { 4, 3 }, ItemTable.Instance.Get(5).indexList);
        // A second load of the same novel's items returns AlreadyLoaded, and novel 2, which has no
        // document, returns InvalidDocId.
        Assert.Equal(TableResult.AlreadyLoaded, Run(ItemTable.Instance.LoadTableInstance(1)));
        Assert.Equal(TableResult.InvalidDocId, Run(ItemTable.Instance.LoadTableInstance(2)));
    }
}
