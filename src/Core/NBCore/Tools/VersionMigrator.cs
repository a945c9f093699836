using System;

/// <summary>
/// Fixes up a loaded save game made by an older build. Each migrator class carries a VersionMigrator_LessThan
/// attribute; the SaveGameManager runs it after loading a save whose build number is below that number.
/// </summary>
public abstract class VersionMigrator
{
    public abstract void Migrate();
}

/// <summary>
/// Marks a VersionMigrator to run for saves whose build number is less than LessThanVersionNum.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class VersionMigrator_LessThan : Attribute
{
    public VersionMigrator_LessThan(int lessThanVersionNum)
    {
        LessThanVersionNum = lessThanVersionNum;
    }

    public int LessThanVersionNum { get; private set; }
}
