/// <summary>
/// Defines a discovery group, which is another layer for organizing discovery items
/// </summary>
public class GDDiscoveryGroup : GameData 
{
      
}
