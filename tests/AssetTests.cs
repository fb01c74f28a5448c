using System.Collections.Generic;
using System.IO;
using LuaInterface;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AssetTests : EngineTest {
    // The manager, once its manifest has loaded.
    private static AssetManager Manager() {
        AssetManager manager = AssetManager.instance;
        Frames(1);
        return manager;
    }

    [Fact]
    public void LoadAssetLoadsEachPathOnce() {
        Bundle("hero", "object hero");
        AssetManager manager = Manager();
        RyAsset loaded = null;
        // The RyAsset comes back at once, and one frame lets the load finish before the callback's
        // argument is checked.
        RyAsset asset = manager.LoadAsset("hero", AssetPathType.Type_RunAssets, ryAsset => loaded = ryAsset);
        Frames(1);
        Assert.Same(asset, loaded);
        Assert.Equal(AssetResult.SUCCESS, asset.assetResult);
        Assert.Equal("hero", asset.AssetBundle.LoadAsset("hero").name);
        RyAsset again = null;
        // A second request for a loaded path returns the same RyAsset and runs its callback
        // straight away, with no frame in between.
        Assert.Same(asset, manager.LoadAsset("hero", AssetPathType.Type_RunAssets, ryAsset => again = ryAsset));
        Assert.Same(asset, again);
        // A path with no bundle file still gets a RyAsset, which ends FAILED with an error text.
        RyAsset missing = manager.LoadAsset("missing", AssetPathType.Type_RunAssets);
        Frames(1);
        Assert.Equal(AssetResult.FAILED, missing.assetResult);
        Assert.NotNull(missing.Error);
        // An empty path gives null instead of a RyAsset.
        Assert.Null(manager.LoadAsset("", AssetPathType.Type_RunAssets));
    }

    [Fact]
    public void AtMostFourLoadAtOnceAndTheNewestWaitingGoesFirst() {
        AssetManager manager = Manager();
        List<string> order = new List<string>();
        // All six requests are made within one frame, and the callbacks record the order in which
        // they finish.
        foreach (string name in new[] { "a", "b", "c", "d", "e", "f" }) {
            Bundle(name, "object " + name);
            manager.LoadAsset(name, AssetPathType.Type_RunAssets, ryAsset => order.Add(ryAsset.assetUrl));
        }
        Frames(1);
        // Only four finish in the first frame, and they finish in request order.
        Assert.Equal(new[] { "a", "b", "c", "d" }, order);
        Frames(1);
        // In the second frame f, the later of the two waiting requests, finishes before e.
        Assert.Equal(new[] { "a", "b", "c", "d", "f", "e" }, order);
    }

    [Fact]
    public void RunAssetsLoadTheLocalCopyFirst() {
        Bundle("hero", "object shipped");
        // A copy under the persistent data folder wins over the one shipped in StreamingAssets.
        Write(local + "/data/hero", "object updated");
        RyAsset asset = Manager().LoadAsset("hero", AssetPathType.Type_RunAssets);
        Frames(1);
        Assert.Equal(new[] { "updated" }, asset.AssetBundle.GetAllAssetNames());
    }

    [Fact]
    public void BatchLoadsABundleWithAllItsDependencies() {
        // The manifest says ui depends on atlas and atlas on common, so GetAllDependencies gives
        // the requested bundle first and then its direct and indirect dependencies.
        Bundle("data", "manifest AssetBundleManifest", "bundle ui atlas", "bundle atlas common");
        Bundle("ui", "object panel");
        Bundle("atlas", "object icon");
        Bundle("common", "object font");
        AssetManager manager = Manager();
        List<string> paths = manager.GetAllDependencies("ui");
        Assert.Equal(new[] { "ui", "atlas", "common" }, paths);
        BatchAsset loaded = null;
        BatchAsset batch = manager.LoadBatchAsset(paths, AssetPathType.Type_RunAssets, batchAsset => loaded = batchAsset);
        // A batch is not done until its bundles have loaded, a frame later.
        Assert.False(batch.isDone);
        Frames(1);
        Assert.Same(batch, loaded);
        Assert.False(batch.isError);
        batch.LoadAll();
        // Bundles are indexed in the order of the list passed in, so index 0 is ui.
        Assert.Equal("panel", batch.GetAsset(0).LoadAll()[0].name);
        // A batch of bundles already loaded completes at once and gives back each reference it took.
        BatchAsset again = null;
        manager.LoadBatchAsset(paths, AssetPathType.Type_RunAssets, batchAsset => again = batchAsset);
        Assert.NotNull(again);
        Assert.Equal(new[] { 0, 0, 0 }, new[] { batch.GetAsset(0).RefCount, batch.GetAsset(1).RefCount, batch.GetAsset(2).RefCount });
        // One missing bundle marks the whole batch as done and in error.
        BatchAsset broken = manager.LoadBatchAsset(new List<string> { "ui", "missing" }, AssetPathType.Type_RunAssets);
        Frames(1);
        Assert.True(broken.isDone);
        Assert.True(broken.isError);
    }

    [Fact]
    public void ABundleIsUnloadedAfterTheDelayUnlessAskedForAgain() {
        Bundle("once", "object once");
        Bundle("twice", "object twice");
        Bundle("held", "object held");
        AssetManager manager = Manager();
        RyAsset once = manager.LoadAsset("once", AssetPathType.Type_RunAssets);
        RyAsset twice = manager.LoadAsset("twice", AssetPathType.Type_RunAssets);
        RyAsset missing = manager.LoadAsset("missing", AssetPathType.Type_RunAssets);
        // The callback holds the batch with refCount 1 so that its bundle outlives the delay.
        BatchAsset held = manager.LoadBatchAsset(new List<string> { "held" }, AssetPathType.Type_RunAssets, batchAsset => batchAsset.refCount = 1);
        Seconds(1.5f);
        // Asking for twice again at 1.5 seconds keeps it loaded at the 3 second check, while once,
        // asked for a single time, is unloaded by then.
        Assert.Same(twice, manager.LoadAsset("twice", AssetPathType.Type_RunAssets));
        Seconds(1.5f);
        Assert.False(once.IsDone);
        Assert.True(twice.IsDone);
        // The failed asset is reset as well, so its error is gone.
        Assert.Null(missing.Error);
        // A bundle held past the delay is unloaded once it is let go.
        Assert.True(held.GetAsset(0).IsDone);
        held.refCount = 0;
        Seconds(1.5f);
        Assert.False(held.GetAsset(0).IsDone);
        // An unloaded bundle that is loaded again is unloaded again.
        manager.StartCoroutine(once.BeginLoad());
        Frames(1);
        Assert.True(once.IsDone);
        Seconds(2.5f);
        Assert.False(once.IsDone);
    }

    [Fact]
    public void LoadAssetSpriteAsyncHandsTheSpriteToLua() {
        Bundle("icons", "object sword", "object shield");
        object arg = null;
        // The bundle file is icons while the call passes Icons; the Lua function gets an Object
        // array whose first item is the named sprite.
        Manager().LoadAssetSpriteAsync("Icons", "shield", new LuaFunction(value => arg = value));
        Frames(3);
        Assert.Equal("shield", ((UnityEngine.Object[])arg)[0].name);
    }

    [Fact]
    public void LoadAssetSpriteSyncLoadsFromResources() {
        Write(data + "/Resources/icons/sword.png", "");
        AssetManager manager = Manager();
        Assert.Equal("sword", manager.LoadAssetSpriteSync("icons/sword").name);
        Assert.Null(manager.LoadAssetSpriteSync("icons/shield"));
    }

    private class SizedImage : Image {
        public int sized;

        public override void SetNativeSize() {
            sized++;
        }
    }

    [Fact]
    public void SetNativeSizeSizesOnlyAnImage() {
        SizedImage image = new GameObject("icon").AddComponent<SizedImage>();
        AssetManager manager = Manager();
        manager.SetNativeSize(image);
        // Passing the GameObject instead of the Image leaves the count at one.
        manager.SetNativeSize(image.gameObject);
        Assert.Equal(1, image.sized);
    }

    [Theory]
    [InlineData("1.2.9", "1.2.10", true)]
    [InlineData("2.0.0", "1.3.0", false)]
    public void CheckLocalPathCopiesChangedFilesWhenTheBundledVersionIsNewer(string localVersion, string bundledVersion, bool copies) {
        // Worked case: with local 1.2.9 and bundled 1.2.10 the bundled version counts as newer,
        // though 1.2.10 sorts before 1.2.9 as text; with 2.0.0 against 1.3.0 nothing is copied.
        Write(streaming + "/version.txt", bundledVersion);
        Write(streaming + "/files.txt", "data/changed|2\ndata/added|1\ndata/same|1\n");
        Write(streaming + "/data/changed", "new");
        Write(streaming + "/data/added", "added");
        Write(streaming + "/data/same", "shipped");
        Write(local + "/version.txt", localVersion);
        // Each files.txt line is path|number. The number for changed differs, so that file is
        // copied; added is only in the bundled list and is copied; same matches and keeps its
        // local text; mine exists only locally and is left alone.
        Write(local + "/files.txt", "data/changed|1\ndata/same|1\ndata/mine|1\n");
        Write(local + "/data/changed", "old");
        Write(local + "/data/same", "kept");
        Write(local + "/data/mine", "mine");
        Manager().checkLocalPath();
        Assert.Equal(copies ? "new" : "old", File.ReadAllText(local + "/data/changed"));
        Assert.Equal(copies, File.Exists(local + "/data/added"));
        Assert.Equal("kept", File.ReadAllText(local + "/data/same"));
        Assert.Equal("mine", File.ReadAllText(local + "/data/mine"));
        Assert.Equal(copies ? bundledVersion : localVersion, File.ReadAllText(local + "/version.txt"));
    }

    [Fact]
    public void ReadConfigReturnsTheConfigAsJson() {
        Write(data + "/Resources/config.json", "{ \"server\": \"local\", \"port\": 8 }");
        // The config comes back reserialized, with its whitespace removed.
        Assert.Equal("{\"server\":\"local\",\"port\":8}", Manager().ReadConfig());
    }

    [Fact]
    public void WriteFileMakesItsFoldersAndFileCopyCopies() {
        AssetManager manager = Manager();
        // WriteFile creates the missing a/b folders before writing.
        manager.WriteFile(local + "/a/b/file", new LuaByteBuffer(new byte[] { 1, 2, 3 }));
        manager.FileCopy(local + "/a/b/file", local + "/copy");
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(local + "/copy"));
    }
}
