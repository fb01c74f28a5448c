/*
 * Drives startup: it waits for the asset manifest, then for version.txt and files.txt, and only
 * then adds HttpUtil, LuaClient and ExternalInterface. Each frame it passes the frame time to
 * NetClient.Instance, and it disconnects NetClient when destroyed.
 */
using LuaInterface;
using RyClient;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ClientProxy : MonoBehaviour {
    private bool fileOk;
    private bool versionOk;

    public ClientProxy() {
    }

    private void Awake() {
    }

    private void Start() {
        StartCoroutine(Init());
    }

    private IEnumerator Init() {
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
		UIManager.instance.pass ();
        // Every step after this runs only once the manifest bundle has loaded.
        yield return StartCoroutine(AssetManager.instance.WaitInit());
        yield return StartLoadVersionAndFileList();
        gameObject.AddComponent<HttpUtil>();
        gameObject.AddComponent<LuaClient>();
		gameObject.AddComponent<ExternalInterface>();
    }

    private IEnumerator StartLoadVersionAndFileList() {
        // Loads both files in parallel. Each coroutine sets its flag when done, and the loop waits
        // for both flags.
        StartCoroutine(StartLoadVersionConf());
        StartCoroutine(StartLoadFileListStr());
        while (!fileOk || !versionOk) {
            yield return 0;
        }
    }

    private IEnumerator StartLoadVersionConf() {
        // Reads the persistent copy when one exists, and otherwise the packaged one.
        string path = Singleton<AssetPath>.GetInstance().getVersionAndFileListPath ("version.txt");
        Debugger.Log (path);
        WWW www = new WWW(path);
        yield return www;
        AssetManager.instance.versionStr = www.text;
        www.Dispose();
        versionOk = true;
    }

    private IEnumerator StartLoadFileListStr() {
		string path = Singleton<AssetPath>.GetInstance().getVersionAndFileListPath("files.txt");
		Debugger.Log (path);
        WWW www = new WWW(path);
        yield return www;
        AssetManager.instance.fileListStr = www.text;
        www.Dispose();
        fileOk = true;
    }

    private void Update() {
        NetClient.Instance.Update(Time.deltaTime);
    }

    private void OnDestroy() {
        NetClient.Instance.Disconnect();
    }
}
