/*
 * Gives a room entity its info section in the UI, with header and guide topic IDs, and exposes the
 * parent GDRoom through Room.
 */
using UnityEngine;

public class CRoomInfo : EntityComponent
{
    #region Members
    GDRoom _room = null;
    #endregion

    #region Constructor
    public CRoomInfo() { }
    #endregion

    #region Unitycomponent API
    public override string SectionUIClass { get { return "UISectionRoomInfo"; } }
    public override string SectionUIHeaderStrID { get { return "uisecheader.roominfo"; } }
    public override string SectionGuideTopicID { get { return "guidetopic_rooms"; } }

    public override void OnAddedToEntity()
    {
        base.OnAddedToEntity();

        // Any other parent type makes the component remove itself, which leaves Room null.
        if(!(_parent is GDRoom))
        {
            Debug.LogError(this + " :: CRoomInfo Component Parent Must Be GDRoom. Removing Component");
            _parent.RemoveComponent(this);
            return;
        }
        _room = _parent as GDRoom;
    }
    #endregion

    #region Public Getters
    public GDRoom Room { get { return _room; } }
    #endregion
}
