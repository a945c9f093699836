/// <summary>
/// Holds a mod's descriptive data. IsValid requires Name, Author, Version and Summary to be set,
/// and as a side effect turns a null URL into an empty string.
/// </summary>
public class ModInfo
{
    public string Name;
    public string Author;
    public string URL;
    public int BuildNumber;
    public string Version;
    public float VersionNum;
    public string Summary;

    public ModInfo()
    {
    }

    public bool IsValid()
    {
        if (Name == null || Author == null || Version == null || Summary == null) return false;
        if (URL == null) URL = string.Empty;
        return true;
    }
}
