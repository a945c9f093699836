/// <summary>
/// Defines an guidebook group, which is another layer for organizing guidebook items
/// </summary>
public class GDGuideGroup : GameData 
{
  
}
