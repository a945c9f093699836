using System;

/// <summary>
/// Marks an EntityComponent that only works next to another component on the same GameData: GameData drops the
/// marked component when no component of RequiredComponentType (or a subclass) is present.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public class RequiredEntityComponent : Attribute
{
    private readonly Type _requiredComponentType;

    public RequiredEntityComponent(Type requiredComponentType)
    {
        _requiredComponentType = requiredComponentType;
    }

    public Type RequiredComponentType
    {
        get { return _requiredComponentType; }
    }
}
