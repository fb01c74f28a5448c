/*
 * Tests client startup: each test seeds version and file-list files, adds ClientProxy to a fresh
 * GameObject, steps the player loop until a LuaClient component appears or 100 frames pass, then
 * checks what AssetManager read and which components were attached.
 */
using System.IO;
using System.Runtime.CompilerServices;
using LuaInterface;
using UnityEngine;
using Xunit;

public class StartTests : EngineTest {
    // ClientProxy on a GameObject, as example/ puts it, and frames until the start is over.
    private static GameObject Start() {
        GameObject client = new GameObject("ClientProxy");
        client.AddComponent<ClientProxy>();
        // The 100-frame cap stops a stalled startup from hanging the test, and an attached
        // LuaClient is taken as the end of startup.
        for (int frame = 0; frame < 100 && client.GetComponent<LuaClient>() == null; frame++) {
            PlayerLoop.Frame();
        }
        return client;
    }

    private static string Shipped([CallerFilePath] string here = "") {
        // CallerFilePath supplies this source file's compile-time path, so shipped assets resolve
        // beside the tests folder whatever the working directory.
        return Path.GetDirectoryName(here) + "/../src/StreamingAssets/";
    }

    [Fact]
    public void StartLoadsTheShippedVersionAndFileList() {
        foreach (string file in new[] { "version.txt", "files.txt", "data/data" }) {
            Write(streaming + "/" + file, File.ReadAllText(Shipped() + file));
        }
        GameObject client = Start();
        Assert.Equal(File.ReadAllText(Shipped() + "version.txt"), AssetManager.instance.versionStr);
        Assert.Equal(File.ReadAllText(Shipped() + "files.txt"), AssetManager.instance.fileListStr);
        Assert.NotNull(client.GetComponent<HttpUtil>());
        Assert.NotNull(client.GetComponent<LuaClient>());
        Assert.NotNull(client.GetComponent<ExternalInterface>());
        UnityEngine.Object.Destroy(client);
    }

    [Fact]
    public void StartReadsTheLocalVersionInPlaceOfTheBundledOne() {
        Write(streaming + "/version.txt", "1.0.0");
        // The differing local version lets the assertion tell which copy was read.
        Write(local + "/version.txt", "1.0.7");
        GameObject client = Start();
        Assert.Equal("1.0.7", AssetManager.instance.versionStr);
        UnityEngine.Object.Destroy(client);
    }

    [Fact]
    public void StartWaitsForTheManifest() {
        File.Delete(streaming + "/data/data");
        GameObject client = Start();
        // Without data/data all 100 frames run and LuaClient is still absent.
        Assert.Null(client.GetComponent<LuaClient>());
        UnityEngine.Object.Destroy(client);
    }
}
