/*
 * Wraps one asset bundle download and its lifetime. BeginLoad picks the persistent or packaged
 * path, loads through WWW, sets isDone and fires completeHandler whether the load succeeded or
 * failed, then allows deletion one second later. From then on, whenever RefCount is 0 and deletion
 * is allowed, DestoryAssets schedules DelayDestoryAssets. That coroutine waits another second,
 * checks again, removes the asset from AssetManager and calls Clear.
 */
using System.Collections;
using UnityEngine;

public class RyAsset {
    public event AssetComplete completeHandler;

	public string assetUrl {
		get;set;
	}
	public AssetResult assetResult {
		get;set;
	}
    public long PRI {
        get;set;
    }
    public AssetPathType pathType {
        get; set;
    }
    public AssetType assetType {
        get; set;
    }
    public bool AllowDelete {
        get { return allowDelete; } set { allowDelete = value; }
    }
		
    private WWW www;
    /// <summary>
    /// Set before completeHandler runs, so handlers such as BatchAsset.CheckComplete already see
    /// this asset as done.
    /// </summary>
    private bool isDone;
    public bool IsDone {
        get {
            return isDone;
        }
        set{
            isDone = value;
        }
    }
    public string Error {
        get {
            if (www == null) {
                return null;
            }
            return www.error;
        }
    }
    /// <summary>
    /// Null until the download finishes without error, and again after Dispose.
    /// </summary>
    public AssetBundle AssetBundle {
        get {
            if (www == null) {
                return null;
            }
            if (!www.isDone) {
                return null;
            }
            if (!string.IsNullOrEmpty (www.error)) {
                return null;
            }
            return www.assetBundle;
        }
    }

    private bool allowDelete = false;
    private int refCount = 0;
    public int RefCount {
        get {
            return refCount;
        }
        set {
            refCount = value;
            // Letting go of the last reference after the delay starts the unload that it held back.
            DestoryAssets();
        }
    }
    private bool unloadAll = false;
    private bool loaded = false;
    private Object[] loadedObjs;
    /// <summary>
    /// The first successful call loads and caches all objects, and later calls return the same
    /// array. While the bundle is unavailable it returns null and caches nothing.
    /// </summary>
    public Object[] LoadAll() {
        if (loaded) {
            return loadedObjs;
        }
        if (AssetBundle == null) {
            return null;
        }
        loadedObjs = AssetBundle.LoadAllAssets();
        loaded = true;
        return loadedObjs;
    }
    public void UnLoad(bool unloadAllLoadedObjects) {
        if (AssetBundle == null) {
            return;
        }
        AssetBundle.Unload (unloadAllLoadedObjects);
    }

    public IEnumerator BeginLoad(){
        // Reloading the same instance unloads the previous bundle but keeps the objects already
        // taken from it; LoadAll then reads the new bundle.
        if (www != null) {
            UnLoad (false);
            Dispose();
            loaded = false;
        }
        string path = string.Empty;
        if (pathType == AssetPathType.Type_RunAssets) {
            if (Singleton<AssetPath>.GetInstance().LocalFileExist(assetUrl)){
                path = string.Format ("{0}{1}", Singleton<AssetPath>.GetInstance().GetBasePath(AssetPathType.Type_LocalBundle),assetUrl);
            }else{
                path = string.Format ("{0}{1}", Singleton<AssetPath>.GetInstance().GetBasePath(AssetPathType.Type_StreamingAssetsBundle),assetUrl);
            }    
        } else{
            path = string.Format ("{0}{1}", Singleton<AssetPath>.GetInstance().GetBasePath(pathType),assetUrl);  
        }
		www = new WWW (path);
        yield return www;
        if (string.IsNullOrEmpty(Error)) {
            assetResult = AssetResult.SUCCESS;
        } else {
            assetResult = AssetResult.FAILED;
        }
        isDone = true;
        if (completeHandler != null) {
            completeHandler (this);
        }
        // For example, with completion at t, deletion is allowed at t+1 s, and with no references
        // the bundle is unloaded at t+2 s.
        yield return new WaitForSeconds (1f);
        allowDelete = true;
        DestoryAssets();
    }

    protected void DestoryAssets() {
        if (refCount > 0 || !allowDelete || destroying) {
            return;
        }
        // RyAsset is not a MonoBehaviour, so the delay runs as a coroutine on the AssetManager
        // instance.
        AssetManager.instance.StartCoroutine(DelayDestoryAssets());
    }

    protected bool destroying = false;
    protected IEnumerator DelayDestoryAssets() {
        destroying = true;
        yield return new WaitForSeconds(1f);
        // A new reference or a FindAsset reuse during the wait cancels the destroy. It clears
        // destroying so a later release can schedule the destroy again.
        if(refCount > 0 || !allowDelete){
            destroying = false;
            yield break;
        }
        AssetManager.instance.DestroyLoadedAsset(this);
        Clear();
    }

    public void Clear() {
        UnLoad(unloadAll);
        Dispose();
        unloadAll = false;
        isDone = false;
        // allowDelete is cleared before RefCount is reset, so the DestoryAssets call in the
        // RefCount setter returns without scheduling another destroy.
        allowDelete = false;
        RefCount = 0;
        destroying = false;
        loaded = false;
    }

    public void Dispose() {
        if (www == null) {
            return;
        }
        www.Dispose();
        www = null;
    }

}
