/// <summary>
/// Keys of the texts in LanguageConfigs (GameConfig.GetLanguageById).
/// </summary>
public enum LanguageId
{
    Notice = 0,
    Error,
    ExitGame,
    ExitGameHint,
    NeedUpdate,
    AskUpdate,
    OldVersionNeedUpdate,
    SuggestDownload,
    Reconnet,
    NotEnough,
    CheckUpdate,
    CheckDownload,
    CheckRealease,
    CheckApkRealeas,
    LoadAssetToMembery,
    UpdateFinish
}
