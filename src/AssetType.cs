/// <summary>
/// Kind of an asset, given by the first folder of its path (AssetConst.GetAssetType).
/// </summary>
public enum AssetType
{
    def = 0,
    main,
    font,
    atlas,
    lua,
    scene,
    terrain,
    texture,
    sound,
    anim
}
