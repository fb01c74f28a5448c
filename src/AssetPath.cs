using System.IO;

public class AssetPath : Singleton<AssetPath> {
    protected string mStreamingAssetsPath = null;
    protected string mStreamingAssetsBundlePath = null;
    protected string mLocalPath = null;
    protected string mLocalBundlePath = null;
    protected string mServerPath = null;
	protected string mLocalNoWWWPath = null;

    public string streamingAssetsPath {
        get {
            if (string.IsNullOrEmpty(mStreamingAssetsPath)) {
                mStreamingAssetsPath = string.Format("{0}/", UnityEngine.Application.streamingAssetsPath);
            }
            return mStreamingAssetsPath;
        }
    }

    public string streamingAssetsBundlePath {
        get {
            if (string.IsNullOrEmpty(mStreamingAssetsBundlePath)) {
                // For example, the manifest bundle "data" resolves to
                // {streamingAssetsPath}/data/data.
                mStreamingAssetsBundlePath = string.Format ("{0}{1}/", streamingAssetsPath, "data"); 
            }
            return mStreamingAssetsBundlePath;
        }
    }
    public string localBundlePath {
        get {
            if (string.IsNullOrEmpty(mLocalBundlePath)) {
                mLocalBundlePath = string.Format ("{0}{1}/", localPath, "data"); 
            }
            return mLocalBundlePath;
        }
    }

    public string localPath {
        get {
            if (string.IsNullOrEmpty(mLocalPath)) {
                mLocalPath = string.Format ("file://{0}/", UnityEngine.Application.persistentDataPath);
            }
            return mLocalPath;
        }
    }

    /// <summary>
    /// Returns mServerPath as it is; no default is assigned here.
    /// </summary>
    public string serverPath {
        get {
            return mServerPath;
        }
    }

	public string localNoWWWPath{
		get {
			if (string.IsNullOrEmpty (mLocalNoWWWPath)) {
				mLocalNoWWWPath = string.Format ("{0}/", UnityEngine.Application.persistentDataPath);
			}
			return mLocalNoWWWPath;
		}
	}
		

    /// <summary>
    /// Type_RunAssets and any type not listed fall through to null. RyAsset resolves Type_RunAssets
    /// itself before it calls this.
    /// </summary>
    public string GetBasePath(AssetPathType pathType) {
        switch (pathType) {
        case AssetPathType.Type_StreamingAssets:
            return streamingAssetsPath;
        case AssetPathType.Type_StreamingAssetsBundle:
            return streamingAssetsBundlePath;
        case AssetPathType.Type_Local:
            return localPath;
        case AssetPathType.Type_LocalBundle:
            return localBundlePath;
        case AssetPathType.Type_Server:
            return serverPath;
		case AssetPathType.Type_LocalNoWWW:
			return localNoWWWPath;
        default:
            break;
        }		
        return null;		
    }

	public string getVersionAndFileListPath(string filePath){
		if (LocalFileExistEx (filePath)) {
			return string.Format ("{0}{1}", localPath, filePath);
		}
		return string.Format ("{0}{1}", streamingAssetsPath, filePath);
	}

	public bool LocalFileExistEx(string filePath){
		string fileFullPath = string.Format ("{0}{1}", UnityEngine.Application.persistentDataPath + "/", filePath);
		return File.Exists (fileFullPath);
	}
		
    public bool LocalFileExist(string filePath){
        // Checks the data subfolder, the plain-path form of localBundlePath, so "data" checks
        // {persistentDataPath}/data/data.
        string fileFullPath = string.Format ("{0}{1}", UnityEngine.Application.persistentDataPath + "/data/", filePath);
        return File.Exists (fileFullPath);
    }
		
}
