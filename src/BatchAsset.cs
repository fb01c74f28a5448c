/*
 * Groups several RyAsset loads into one request that completes when every member is done.
 * CreateBatch raises each member's RefCount and hooks CheckComplete on members that are still
 * loading. Once all members are done, CheckComplete calls the batch callback, and CutAssetRefCount
 * then lowers the member counts again unless refCount was raised above zero. Members keep request
 * order, so for a list from GetAllDependencies the requested bundle is at index 0.
 */
using System.Collections;
using System.Collections.Generic;

public class BatchAsset {
    protected List<RyAsset> mAssetList = new List<RyAsset>();
    protected int mRefCount = 0;
    public BatchComplete completeHandler;

    public static BatchAsset CreateBatch(List<string> paths, AssetPathType pathType, BatchComplete completeFun, AssetType assetType = AssetType.Default) {
        BatchAsset asset = new BatchAsset();
        for (int i = 0; i < paths.Count; i++) {
            // CheckComplete is hooked only on members still loading; a batch whose members are all
            // loaded completes once below, after every path is added and completeFun is attached.
            RyAsset ryAsset = AssetManager.instance.LoadAsset (paths[i], pathType, null, assetType);
            if (ryAsset == null) {
                continue;
            }
            asset.AddAsset (ryAsset);
            // For example, a new member goes from RefCount 0 to 1 here and back to 0 after the
            // batch callback, which lets its delayed destroy go ahead.
            ryAsset.RefCount++;
            if (!ryAsset.IsDone) {
                ryAsset.completeHandler += asset.CheckComplete;
            }
        }
        asset.completeHandler += completeFun;
        if (asset.isDone) {
            asset.CheckComplete(null);
        }
        return asset;
    }

    public void Reset(){
        for (int i = 0; i < mAssetList.Count; i++) {
            RyAsset asset = mAssetList[i];
            if(asset == null) {
                continue;
            }
            asset.RefCount--;
        }
    }

    /// <summary>
    /// Skips null entries, and an empty batch counts as done. Failed loads also count as done
    /// because RyAsset sets isDone either way; isError tells them apart.
    /// </summary>
    public bool isDone {
        get {
            for (int i = 0; i < mAssetList.Count; i++) {
                RyAsset asset = mAssetList[i];
                if(asset == null) {
                    continue;
                }
                if(!asset.IsDone) {
                    return false;
                }
            }
            return true;
        }
    }

    public bool isError {
        get {
            for (int i = 0; i < mAssetList.Count; i++) {
                if(!string.IsNullOrEmpty(mAssetList[i].Error)) {
                    return true;
                }
            }
            return false;
        }
    }

    public int assetCount { get { return mAssetList.Count; } }

    public int refCount {
        get {
            return mRefCount;
        }
        // Dropping refCount to zero or below releases the members, but CutAssetRefCount does so
        // only once the batch is done.
        set {
            if(mRefCount != value) {
                mRefCount = value;
                if(mRefCount <= 0) {
                    CutAssetRefCount();
                }
            }
        }
    }

    public IEnumerator Wating() {
        while(!isDone) {
            yield return 0;
        }
    }

    public RyAsset GetAsset(int index) {
        if (index < 0 || index >= assetCount) {
            return null;
        }
        return mAssetList[index];
    }

    public void LoadAll() {
        // Walks from the end so that, for a GetAllDependencies list, dependencies load their
        // objects before the requested bundle at index 0. Unfinished members are skipped.
        for (int reverse = mAssetList.Count - 1; reverse >= 0; reverse--) {
            if (mAssetList [reverse] == null || !mAssetList [reverse].IsDone) {
                continue;
            }
            mAssetList[reverse].LoadAll();
        }
    }

    protected void AddAsset(RyAsset asset){
        if (mAssetList.Contains (asset)) {
            return;
        }
        mAssetList.Add(asset);
    }
		
    /// <summary>
    /// Called on each hooked member's completion, and from CreateBatch when the batch is already
    /// done. It acts only when every member is done.
    /// </summary>
    protected void CheckComplete(RyAsset asset) {
        if (!isDone) {
            return;
        }
        if (completeHandler != null) {
            completeHandler(this);
        }
        CutAssetRefCount ();
    }

    protected void CutAssetRefCount() {
        if (!isDone || mRefCount > 0) {
            return;
        }
        for (int i = 0; i < mAssetList.Count; i++) {
            RyAsset asset = mAssetList[i];
            if(asset == null) {
                continue;
            }
            asset.RefCount--;
        }
    }
		
}
