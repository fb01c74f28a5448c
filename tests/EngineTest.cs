using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is global: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts with an empty data folder (holding only a manifest bundle that lists no bundle)
/// and an empty persistent folder, at the same paths for the whole run since AssetPath keeps them,
/// and ends with the managers destroyed.
/// </summary>
public abstract class EngineTest : IDisposable {
    private static readonly string root = Directory.CreateTempSubdirectory("client-tests").FullName;
    protected static readonly string data = root + "/Assets";
    protected static readonly string streaming = data + "/StreamingAssets";
    protected static readonly string local = root + "/persistent";

    protected EngineTest() {
        foreach (string folder in new[] { data, local }) {
            if (Directory.Exists(folder)) {
                Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(folder);
        }
        Application.dataPath = data;
        Application.persistentDataPath = local;
        Bundle("data", "manifest AssetBundleManifest");
    }

    public void Dispose() {
        UnityEngine.Object.Destroy(AssetManager.instance.gameObject);
        UnityEngine.Object.Destroy(AudioManager.instance.gameObject);
    }

    protected static void Write(string path, string text) {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    // A bundle in the stand-in's text format, under StreamingAssets/data/.
    protected static void Bundle(string name, params string[] lines) {
        Write(streaming + "/data/" + name, string.Join("\n", lines));
    }

    protected static void Frames(int count) {
        for (int i = 0; i < count; i++) {
            PlayerLoop.Frame();
        }
    }

    protected static void Seconds(float seconds) {
        Frames((int)Math.Ceiling(seconds / Time.deltaTime));
    }
}
