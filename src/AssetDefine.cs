/// <summary>
/// Declares the path kind, asset kind and load result enums, and the callback types that receive a
/// RyAsset or a BatchAsset.
/// </summary>
public enum AssetPathType {
    Type_StreamingAssets,
    Type_StreamingAssetsBundle,
    Type_Local,
    Type_LocalBundle,
    Type_Server,
    Type_LocalNoWWW,
    Type_RunAssets,
}

public enum AssetType {
    Default,
}

public enum AssetResult {
    SUCCESS,
    FAILED,
}

public delegate void AssetComplete(RyAsset asset);

public delegate void BatchComplete(BatchAsset asset);
