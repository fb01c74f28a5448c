// Does Unity's part for the start: the data folder is src/ (the Unity Assets folder), ClientProxy is
// put on a GameObject, and frames run until the start is over (LuaClient added).
using System;
using System.IO;
using System.Runtime.CompilerServices;
using LuaInterface;
using UnityEngine;

public static class Program {
    public static void Main() {
        Application.dataPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Here()), "../src"));
        Application.persistentDataPath = Directory.CreateTempSubdirectory("client-persistent").FullName;
        GameObject client = new GameObject("ClientProxy");
        client.AddComponent<ClientProxy>();
        for (int frame = 0; frame < 1000 && client.GetComponent<LuaClient>() == null; frame++) {
            PlayerLoop.Frame();
        }
        Console.WriteLine("version: " + AssetManager.instance.versionStr);
        Console.WriteLine("files:\n" + AssetManager.instance.fileListStr);
        UnityEngine.Object.Destroy(client);
        Directory.Delete(Application.persistentDataPath, true);
    }

    private static string Here([CallerFilePath] string path = "") {
        return path;
    }
}
