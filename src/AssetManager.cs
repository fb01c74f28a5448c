/*
 * Loads asset bundles through a queue that starts at most four downloads at a time, and copies
 * newer packaged files into persistent storage. LoadAsset and LoadBatchAsset go through FindAsset,
 * which reuses the RyAsset for a path from the loaded, loading or waiting list, or creates one and
 * starts or queues it. Each finished RyAsset calls LoadNext, which moves it to the loaded list and
 * starts the best waiting request. Init loads the manifest first, and GetAllDependencies needs
 * that manifest, so callers wait on WaitInit before using it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LuaInterface;

public class AssetManager : MonoBehaviour {
	protected static AssetManager mInst;
    /// <summary>
    /// Set by Init's completion callback and null until the "data" bundle finishes loading, so
    /// GetAllDependencies must not run before WaitInit ends.
    /// </summary>
    private AssetBundleManifest mainfest;
	public string fileListStr = "";
	public string versionStr = "";
    /// <summary>
    /// Each RyAsset sits in one list: waiting when mMaxCount loads are already running, loading
    /// once its coroutine starts, and loaded until its delayed destroy removes it.
    /// </summary>
    protected List<RyAsset> mAssetsWating = new List<RyAsset>();
    protected List<RyAsset> mAssetsLoading = new List<RyAsset>();
    protected List<RyAsset> mAssetsLoaded = new List<RyAsset>();
    protected int mMaxCount = 4;
    protected int mCurrentPRI;
    /// <summary>
    /// LoadAsset restamps PRI on every call, so a later request, or a repeat request for a waiting
    /// asset, starts first among waiting assets of the same assetType.
    /// </summary>
    protected long mPRI;
    private bool init;

    public static AssetManager instance {
        get {
            if (mInst == null) {
                GameObject obj = new GameObject("AssetManager");
                DontDestroyOnLoad(obj);
				Transform trans = obj.transform;
				trans.localPosition = Vector3.zero;
				trans.localEulerAngles = Vector3.zero;
				trans.localScale = Vector3.one;
                mInst = obj.AddComponent<AssetManager>();
                mInst.Init();
            }
            return mInst;
        }
    }

    public void Init(){
        init = false;
        // With Type_RunAssets, RyAsset reads the bundle from the persistent data folder when a
        // copy exists there, and otherwise from the streaming-assets data folder.
        this.LoadAsset("data", AssetPathType.Type_RunAssets, delegate (RyAsset ryAsset){
            this.mainfest = ryAsset.AssetBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
            init = true;
        },AssetType.Default);
    }

	//本地版本低于streamingassets版本时，将有变化的文件、版本文件和files.txt拷贝到运行路径
	public void checkLocalPath(){
		// Runs only when version.txt already exists in persistentDataPath. With no local copy,
		// nothing is copied and loading falls back to streaming assets.
		string versionFile = "version.txt";
		if (Singleton<AssetPath>.GetInstance().LocalFileExistEx(versionFile)) {
			string localPath = string.Format ("{0}{1}", Singleton<AssetPath>.GetInstance ().localPath, versionFile);
			// The WWW text is read without yielding, so each request is waited for until it is done
			// (a streaming-assets request may still be running) before its text or bytes are read.
			WWW localWww = new WWW (localPath);
			while (!localWww.isDone) { }
			string localVersionStr = localWww.text;
			Debug.Log ("localVersionStr: " + localVersionStr);
			string streamPath = string.Format ("{0}{1}", Singleton<AssetPath>.GetInstance ().streamingAssetsPath, versionFile);
			WWW streamWww = new WWW (streamPath);
			while (!streamWww.isDone) { }
			string streamVersionStr = streamWww.text;
			Debug.Log ("streamVersionStr: " + streamVersionStr);
			string[] localVersion = localVersionStr.Split ('.');
			string[] streamVersion = streamVersionStr.Split ('.');
			int lv_v1 = int.Parse (localVersion [0]);
			int lv_v2 = int.Parse (localVersion [1]);
			int lv_v3 = int.Parse (localVersion [2]);
			int sv_v1 = int.Parse (streamVersion [0]);
			int sv_v2 = int.Parse (streamVersion [1]);
			int sv_v3 = int.Parse (streamVersion [2]);
			// Compares the major part, then the minor part, then the patch part, and copies only
			// when the packaged version is strictly higher. Each version needs three integer parts
			// or int.Parse and indexing throw. For local 1.2.3 and packaged 1.3.0 the majors tie
			// and 3 > 2 sets result; 1.2.3 against 1.2.3 leaves it false.
			bool result = false;
			if (sv_v1 > lv_v1) {
				result = true;
			} else if (sv_v1 == lv_v1) {
				if (sv_v2 > lv_v2) {
					result = true;
				} else if (sv_v2 == lv_v2) {
					if (sv_v3 > lv_v3) {
						result = true;
					}
				}
			}
			if (result) {
				string localFilePath = string.Format ("{0}{1}", Singleton<AssetPath>.GetInstance ().localPath, "files.txt");
				WWW localFileWww = new WWW (localFilePath);
				while (!localFileWww.isDone) { }
				string localFileListStr = localFileWww.text;

				string streamFilePath = string.Format ("{0}{1}", Singleton<AssetPath>.GetInstance ().streamingAssetsPath, "files.txt");
				WWW streamFileWww = new WWW (streamFilePath);
				while (!streamFileWww.isDone) { }
				string streamFileListStr = streamFileWww.text;

				// Each non-empty line is read as name|md5; a line without '|' makes the index 1
				// lookup throw.
				string[] localFileList = localFileListStr.Split ('\n');
				string[] streamFileList = streamFileListStr.Split ('\n');

				for (int i = 0; i < streamFileList.Length; i++) {
					if (streamFileList [i] != null && streamFileList [i] != string.Empty) {
						Debug.Log ("streamList: " + streamFileList [i]);
						string[] fileInfo = streamFileList [i].Split ('|');
						string fileName = fileInfo [0];
						string fileMd5 = fileInfo [1];

						bool localFileExist = false;
						bool updateFile = true;
						for (int j = 0; j < localFileList.Length; j++) {
							if (string.IsNullOrEmpty (localFileList [j])) {
								continue;
							}
							string[] localFileInfo = localFileList [j].Split ('|');
							string localFileName = localFileInfo [0];
							string localFileMd5 = localFileInfo [1];
							if (localFileName == fileName) {
								localFileExist = true;
								if (localFileMd5 == fileMd5){
									updateFile = false;
								}
								break;
							} 
						} 

						// Copies a packaged file when the local list lacks its name or its md5
						// differs. WriteFile creates any subfolders named in fileName.
						if (!localFileExist || (localFileExist && updateFile)) {
							string filePath = string.Format ("{0}{1}", Application.persistentDataPath + "/", fileName);
							string fileStr = string.Format ("{0}{1}", Singleton<AssetPath>.GetInstance ().streamingAssetsPath, fileName);
							WWW www = new WWW (fileStr);
							while (!www.isDone) { }
							WriteFile (filePath, new LuaByteBuffer (www.bytes));
							www.Dispose();
						}
					} 
				} 

				// version.txt and files.txt are copied only after every changed file. If copying
				// stops partway, the local version stays lower and the next run repeats the
				// comparison.
				string versionFilePath = string.Format ("{0}{1}", Application.persistentDataPath + "/", "version.txt");
				WWW versionWWW = new WWW(string.Format ("{0}{1}", Singleton<AssetPath>.GetInstance ().streamingAssetsPath, "version.txt"));
				while (!versionWWW.isDone) { }
				WriteFile (versionFilePath, new LuaByteBuffer (versionWWW.bytes));

				string fileListPath = string.Format ("{0}{1}", Application.persistentDataPath + "/", "files.txt");
				WWW fileListWWW = new WWW(string.Format ("{0}{1}", Singleton<AssetPath>.GetInstance ().streamingAssetsPath, "files.txt"));
				while (!fileListWWW.isDone) { }
				WriteFile (fileListPath, new LuaByteBuffer (fileListWWW.bytes));
			}
		} 
	} 

    /// <summary>
    /// Sends the Resources text asset "config" through LitJson and back, so the result is LitJson's
    /// serialization, not the file's exact text. A missing asset or invalid JSON throws.
    /// </summary>
    public string ReadConfig() {
        TextAsset textAsset = Resources.Load<TextAsset>("config");
        LitJson.JsonData parseJson = LitJson.JsonMapper.ToObject<LitJson.JsonData>(textAsset.text);
        return parseJson.ToJson();
    }
		
    /// <summary>
    /// Yields frame by frame until the manifest has loaded and init is true.
    /// </summary>
    public IEnumerator WaitInit(){
        while (!init) {
            yield return 0;
        }
    }

    /// <summary>
    /// Puts the requested name at index 0, followed by its manifest dependencies.
    /// BatchAsset.GetAsset(0) and its reverse LoadAll rely on this order.
    /// </summary>
    public List<string> GetAllDependencies(string name){
		List<string> list = new List<string> ();
		list.Add (name);
		list.AddRange (mainfest.GetAllDependencies (name));
		return list;
    }

    /*加载单个AB包*/
    public RyAsset LoadAsset(string path, AssetPathType pathType, AssetComplete completeFun = null, AssetType assetType = AssetType.Default) {
        if (string.IsNullOrEmpty(path)) {
            return null;
        }
        // Repeated calls for one path share one RyAsset. The callback runs at once if the asset is
        // loaded, and is otherwise appended to its completeHandler.
        RyAsset asset = FindAsset(path, pathType);
        if (asset == null) {
            return null;
        }
        asset.PRI = mPRI++;
        asset.assetType = assetType;
        if (asset.IsDone) {
            if (completeFun != null) {
                completeFun(asset);
            }
        } else {
        	// Appended after the LoadNext handler that FindAsset added, so the asset is already in
        	// mAssetsLoaded when the caller's callback runs.
        	asset.completeHandler += completeFun;
        }
        return asset;
    }

    /*加载批量AB包*/
    public BatchAsset LoadBatchAsset(List<string> paths, AssetPathType pathType, BatchComplete completeFun = null, AssetType assetType = AssetType.Default) {
        return BatchAsset.CreateBatch(paths, pathType, completeFun, assetType);
    }

    /// <summary>
    /// Matches on the exact assetUrl only, so a path requested with another pathType returns the
    /// existing asset. A match in the loaded list is marked not deletable, which stops
    /// DestoryAssets from unloading it.
    /// </summary>
    protected RyAsset FindAsset(string path, AssetPathType pathType) {
        if (string.IsNullOrEmpty(path)) {
            return null;
        }
        //loaded
        for (int i = 0; i < mAssetsLoaded.Count; i++) {
            RyAsset asset = mAssetsLoaded[i];
            if(asset == null) {
                continue;
            }
            if(string.Equals(path, asset.assetUrl)) {
                //do not allow delete readed asset
                asset.AllowDelete = false;
                return asset;
            }
        }
        //loading
        for (int i = 0; i < mAssetsLoading.Count; i++) {
            RyAsset asset = mAssetsLoading[i];
            if(asset == null) {
                continue;
            }
            if(string.Equals(path, asset.assetUrl)) {
                return asset;
            }
        }
        //watting
        for (int i = 0; i < mAssetsWating.Count; i++) {
            RyAsset asset = mAssetsWating[i];
            if(asset == null) {
                continue;
            }
            if(string.Equals(path, asset.assetUrl)) {
                return asset;
            }
        }
        
        // A new RyAsset gets LoadNext as its first handler. While four loads are running, a fifth
        // request waits and starts only when one of them finishes.
        RyAsset ret = new RyAsset();
        ret.assetUrl = path;
        ret.pathType = pathType;
        ret.completeHandler += LoadNext;
        if (mAssetsLoading.Count < mMaxCount) {
            StartCoroutine(ret.BeginLoad());
            mAssetsLoading.Add(ret);
        }
        else {
            mAssetsWating.Add(ret);
        }
        return ret;
    }

    protected void LoadNext(RyAsset asset) {
        if (asset == null) {
            return;
        }
        if (mAssetsLoading.Contains (asset)){
            mAssetsLoading.Remove(asset);
        }
        mAssetsLoaded.Add(asset);
        if (mAssetsWating.Count <= 0) {
            return;
        }
        //先加载优先级高
        mAssetsWating.Sort(delegate(RyAsset left, RyAsset right) {
            if(left.assetType > right.assetType) {
                return -1;
            }
            if(left.assetType < right.assetType) {
                return 1;
            }
            if(left.PRI > right.PRI) {
                return -1;
            }
            return left.PRI < right.PRI ? 1 : 0;
        });
        RyAsset next = mAssetsWating[0];
        mAssetsWating.RemoveAt(0);
        mAssetsLoading.Add(next);
        StartCoroutine(next.BeginLoad());
    }

    /**
     * 写文件
     */
    public void WriteFile(string path, LuaByteBuffer luaBuffer){
		//路径不存在则创建路径
		string saveDirPath = System.IO.Path.GetDirectoryName(path);
		if (!System.IO.Directory.Exists(saveDirPath) && saveDirPath != null) {
			System.IO.Directory.CreateDirectory(saveDirPath);
		}
		var fs = System.IO.File.Create(path);
		fs.Write(luaBuffer.buffer, 0, luaBuffer.buffer.Length);
		fs.Close();
		fs.Dispose();
	}

	/// <summary>
	/// Copies in chunks of 1024 * 5120 = 5,242,880 bytes until Read returns 0. FileShare.ReadWrite
	/// allows other handles on the source, and FileMode.Create replaces any existing target.
	/// </summary>
	public void FileCopy(string source, string target){
		using (System.IO.FileStream sourceStream = new System.IO.FileStream(source, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite)){
			byte[] fileBytes = new byte[1024 * 5120];
			int offset = sourceStream.Read(fileBytes, 0, fileBytes.Length);
			using (System.IO.FileStream descStream = new System.IO.FileStream(target, System.IO.FileMode.Create, System.IO.FileAccess.Write)){
				while (offset > 0){
					descStream.Write(fileBytes, 0, offset);
					offset = sourceStream.Read(fileBytes, 0, fileBytes.Length);
				}
				descStream.Close();
			}
			sourceStream.Close();
		}
	}

    public UnityEngine.Object LoadAssetSpriteSync(string resPath){
		return Resources.Load<Sprite>(resPath);
	}
	
	//异步加载图片
	public void LoadAssetSpriteAsync(string altasName, string spriteName, LuaFunction func){
		StartCoroutine(LoadSpriteSprite(altasName, spriteName, func));	
	}
		
    //加载UI图集的图片 ，传入参数altasName为 图集名称  spriteName为sprite资源名称
    private IEnumerator LoadSpriteSprite(string altasName, string spriteName, LuaFunction func){
		List<string> pathList = GetAllDependencies(altasName.ToLower());
		BatchAsset batchAsset = LoadBatchAsset(pathList,AssetPathType.Type_RunAssets, null, AssetType.Default);
		while (!batchAsset.isDone) {
			yield return 0;
		}
		batchAsset.LoadAll();
		RyAsset asset = batchAsset.GetAsset(0);
		// Looks the sprite up by name in the atlas bundle at index 0. If the name is absent, obj
		// is null and func still receives a one-element array.
		UnityEngine.Object obj = asset.AssetBundle.LoadAsset(spriteName);

		if (func != null) {
			func.Call<UnityEngine.Object[]>(new UnityEngine.Object[] { obj });
		}
	}

	//设置图片自适应大小
	public void SetNativeSize(UnityEngine.Object obj){
		if (obj is UnityEngine.UI.Image){
			UnityEngine.UI.Image image = obj as UnityEngine.UI.Image;
			image.SetNativeSize();
		}
	}

    /// <summary>
    /// Only removes the asset from mAssetsLoaded; RyAsset.Clear, which runs right after this in the
    /// delayed destroy, unloads the bundle.
    /// </summary>
    public void DestroyLoadedAsset(RyAsset asset){
        if (asset == null) {
            return;
        }
        if (!mAssetsLoaded.Contains (asset)){
            return;
        }
        mAssetsLoaded.Remove(asset);
    }
}
