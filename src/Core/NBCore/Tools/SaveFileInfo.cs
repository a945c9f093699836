/// <summary>
/// A save game file: its name (file name without extension), file name, full path, last write time (seconds
/// since 1970) and that time as text.
/// </summary>
public struct SaveFileInfo
{
    public string Name;
    public string FileName;
    public string FullPath;
    public double TimeStamp;
    public string DateStr;
}
