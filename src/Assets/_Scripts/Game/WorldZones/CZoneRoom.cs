/*
 * Links a room component to its parent GDZoneRoom and names the UI section class that displays it.
 */
using UnityEngine;
using System;


public class CZoneRoom : EntityComponent
{
	private GDZoneRoom							_roomZone;

	//
	// Initialization
	//
	
	public CZoneRoom()
	{
	}

	public override string SectionUIHeaderStrID
	{
		get { return base.SectionUIHeaderStrID; }
	}

	public override string SectionUIClass
	{
		get { return "UISectionZoneRoom"; }
	}

	public override string SectionGuideTopicID
	{
		get { return base.SectionGuideTopicID; }
	}

	public override void OnAddedToEntity()
	{
		base.OnAddedToEntity();

		// Template objects are left unlinked, so RoomZone stays null for them.
		if (_parent.IsTemplateObject)
			return;

		// A parent of any other type logs an error and leaves RoomZone null. The component stays
		// attached.
		_roomZone = _parent as GDZoneRoom;
		if (_roomZone == null)
			Debug.LogError(this + " :: Component Parent Must Be Of Type GDZoneRoom");
	}

	//
	// Queries
	//

	public GDZoneRoom RoomZone
	{
		get { return _roomZone; }
	}
}
