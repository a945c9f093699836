/// <summary>
/// Holds a point count read from the "points" property; its display name is a translation key built
/// from the object's string form and name, with the points passed to Translate.
/// </summary>
public class GDColonistSpendPoints : GameData
{
	private int					_points;

	public GDColonistSpendPoints()
	{
	}

	public override string DisplayName
	{
		get
		{
			var str = this + "." + _name + ".name";
			return str.Translate(_points);
		}
	}

	public override void OnLoaded()
	{
		base.OnLoaded();

		_points = GetPropertyValue<int>("points");
	}

	public int Points 																					{get{return _points;}}
}
