/*
 * Contributes a colonist cap read from XML: an amount, optionally tied to a colonist group. It
 * asks the colonist manager to recompute caps whenever the component is added or removed, or its
 * parent entity is enabled, disabled or receives any message.
 */
using System.Xml;

public class CColonistCapProvider : EntityComponent {
    private int _amount;
    private string _colonistGroupId;
    public int Amount { get { return _amount; } }
    public string ColonistGroupId { get { return _colonistGroupId; } }
        
    public override void OnAddedToEntity() {
        base.OnAddedToEntity();
        if (ParentAsEntity != null) {
            ParentAsEntity.CBEnabled += OnParentEnabled;
            ParentAsEntity.CBDisabled += OnParentDisabled;
            ParentAsEntity.CBEntityMessageReceived += OnParentMessageReceived;
        }
        NotifyColonistManager();
    }

    public override void OnRemovedFromEntity(GameData OldParent) {
        base.OnRemovedFromEntity(OldParent);
        // The recompute is requested before the handlers are detached. Every callback below
        // triggers the same full recompute.
        NotifyColonistManager();

        GameEntity gEntity = OldParent as GameEntity;
        if (gEntity != null) {
            gEntity.CBEnabled -= OnParentEnabled;
            gEntity.CBDisabled -= OnParentDisabled;
            gEntity.CBEntityMessageReceived -= OnParentMessageReceived;
        }
    }

    private void OnParentMessageReceived(GameEntity arg1, Enums.EMessageType arg2) { NotifyColonistManager(); }
    private void OnParentDisabled(GameData obj) { NotifyColonistManager(); }
    private void OnParentEnabled(GameData obj) { NotifyColonistManager(); }

    void NotifyColonistManager() { MF.Core.GM.ColonistMgr.UpdateColonistCaps(); }

    public override bool SetFromXml(XmlElement element) {
        base.SetFromXml(element);
        // A missing 'amount' defaults to 5, and a missing 'colonist_group' leaves the group null.
        // The load always reports success.
        if (!XmlUtil.XmlNodeIntValue(element, "amount", out _amount))
            _amount = 5;
        if (!XmlUtil.XmlNodeStringValue(element, "colonist_group", out _colonistGroupId))
            _colonistGroupId = null;

        return true;
    }
}
