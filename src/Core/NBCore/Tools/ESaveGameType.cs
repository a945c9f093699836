/// <summary>
/// Kind of save game: a manual save or an automatic one.
/// </summary>
public enum ESaveGameType
{
    ManualSave,
    AutoSave
}
