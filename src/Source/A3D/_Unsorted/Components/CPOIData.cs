/*
 * Ties a map point of interest to its entity and runs the POI's expedition story with the
 * passengers of a given vehicle. When the story exits or finishes, the POI is marked complete, and
 * finishing also destroys the entity. The POI is saved by name and looked up again on load; if the
 * element or the data is missing, the entity is destroyed.
 */
using System.Collections.Generic;
using System.Xml;

public class CPOIData : EntityComponent {
    GDMapPOI _poiData;

    public CPOIData() { }

    // State Properties
    public override string SectionUIClass {
        get { return "UISectionMapPOI"; }
    }

    public GDMapPOI Data {
        get { return _poiData; }
        set { _poiData = value; }
    }

    /// <summary>
    /// The component owns the POI data, so removing it destroys that data too.
    /// </summary>
    public override void OnRemovedFromEntity(GameData OldParent) {
        base.OnRemovedFromEntity(OldParent);
        if(_poiData != null) {
            _poiData.Destroy();
            _poiData = null;
        }
    }

    public GDStory StartStory(ESurfaceVehicle vehicle) {
        CVehiclePassengers passengerComp = vehicle.FindComponent<CVehiclePassengers>();
        List<GameData> passengers = new List<GameData>();
        foreach(CVehiclePassenger p in passengerComp.Passengers) {
            // Empty passenger seats are skipped. A passenger whose parent is not a GDColonist is
            // added as null by the cast.
            if(p == null) { continue; }
            passengers.Add(p.Parent as GDColonist);
        }

        GDStory story = MF.Core.GM.UIMgr.SpawnStory(_poiData.StoryId, Enums.EStoryType.Expedition, vehicle, passengers);
        // Handlers are attached only when a story was spawned.
        if(story != null) {
            story.CBStoryExited += OnStoryExit;
            story.CBStoryFinished += OnStoryFinished;
        }
        return story;
    }

    void OnStoryExit(GDStory story) {
        // Both handlers unsubscribe from both events, so only whichever of exit or finish comes
        // first completes the POI.
        story.CBStoryExited -= OnStoryExit;
        story.CBStoryFinished -= OnStoryFinished;
        _poiData.Complete();
    }

    void OnStoryFinished(GDStory story) {
        story.CBStoryExited -= OnStoryExit;
        story.CBStoryFinished -= OnStoryFinished;
        _poiData.Complete();
        // Only a finished story removes the POI entity; exiting leaves it on the map.
        _parent.Destroy();
    }

    // Game Loader Interface ============
    public override void OnSaveGame(XmlWriter writer) {
        base.OnSaveGame(writer);
        WriteSaveStartElement(writer);
        writer.WriteElementString("poi_id", _poiData.Name);
        writer.WriteEndElement();
    }

    public override void OnLoadGame(XmlNode node) {
        base.OnLoadGame(node);
        XmlElement element = node as XmlElement;

        string poiId = string.Empty;
        // A missing "poi_id" element or an unknown id destroys the parent, so no POI without data
        // is kept.
        if(XmlUtil.XmlNodeStringValue(element, "poi_id", out poiId)) {
            _poiData = MF.Core.GM.DB.FindDataByType<GDMapPOI>(poiId, false);
            if(_poiData == null) {
                UnityEngine.Debug.Log(this + "POI Data Is null. Removing POI");
                _parent.Destroy();
            }
        } else {
            _parent.Destroy();
        }
    }
}
