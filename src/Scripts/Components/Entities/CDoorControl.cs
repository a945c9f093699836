/*
 * Gives a door entity a lock toggle and saves and restores its locked state. Attached to any other
 * entity type, it logs an error and removes itself.
 */
using System.Xml;

public class CDoorControl : EntityComponent {

    private EDoor _doorParent;

    public override string SectionUIClass { get { return "UISectionDoorControl"; } }

    public override void OnAddedToEntity() {
        base.OnAddedToEntity();

        if (!(_parent is EDoor)) {
            UnityEngine.Debug.LogError(this + " :: Component Must Be Attached To EDoor Entity");
            _parent.RemoveComponent(this);
            return;
        }
        _doorParent = _parent as EDoor;
    }

    public EDoor Door { get { return _doorParent; } }
    
    public void ToggleLockState() {
        if (_doorParent == null) return;
        _doorParent.Locked = !_doorParent.Locked;
    }
    
    public override void OnSaveGame(XmlWriter writer) {
        base.OnSaveGame(writer);

        WriteSaveStartElement(writer);
        // Written as a bool string inside this component's own save element, which the load below
        // reads back.
        writer.WriteElementString("locked", _doorParent.Locked.ToString());
        writer.WriteEndElement();
    }

    public override void OnLoadGame(XmlNode node) {
        base.OnLoadGame(node);

        XmlElement el = node as XmlElement;
        bool lockedState;
        // If 'locked' is missing or cannot be parsed, the door keeps its current state.
        if (XmlUtil.XmlNodeBoolValue(el, "locked", out lockedState))
            _doorParent.Locked = lockedState;
    }
}
