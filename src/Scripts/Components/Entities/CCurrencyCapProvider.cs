/*
 * Raises the cap of one currency by an amount read from XML. It asks the currency controller to
 * recompute caps when the component is added or removed, and when its parent entity is enabled,
 * disabled or receives any message.
 */
using System.Xml;

public class CCurrencyCapProvider : EntityComponent {
    private string _currencyId;
    private int _increaseAmount;
    public int Amount { get { return _increaseAmount; } }
    public string CurrencyId { get { return _currencyId; } }

    public override void OnAddedToEntity() {
        base.OnAddedToEntity();
        if (ParentAsEntity!= null) {
            ParentAsEntity.CBEnabled += OnParentEnabled;
            ParentAsEntity.CBDisabled += OnParentDisabled;
            ParentAsEntity.CBEntityMessageReceived += OnParentMessageReceived;
        }
        NotifyCurrencyController();
    }

    private void OnParentMessageReceived(GameEntity arg1, Enums.EMessageType arg2) { NotifyCurrencyController(); }
    private void OnParentDisabled(GameData obj) { NotifyCurrencyController(); }
    private void OnParentEnabled(GameData obj) { NotifyCurrencyController(); }

    public override void OnRemovedFromEntity(GameData OldParent) {
        base.OnRemovedFromEntity(OldParent);
        // Zeroed before the recompute, so any read of Amount during that recompute sees 0.
        _increaseAmount = 0;
        NotifyCurrencyController();

        GameEntity gEntity = OldParent as GameEntity;
        if (gEntity != null) {
            gEntity.CBEnabled -= OnParentEnabled;
            gEntity.CBDisabled -= OnParentDisabled;
            gEntity.CBEntityMessageReceived -= OnParentMessageReceived;
        }
    }

    void NotifyCurrencyController() { MF.Core.GM.WorldMgr.Currencies.UpdateCurrencyCap(); }

    public override bool SetFromXml(XmlElement element) {
        base.SetFromXml(element);

        // 'currency_id' is required: without it the load logs an error and returns false, and the
        // amount is never read. A missing 'amt' defaults to 100.
        if (!XmlUtil.XmlNodeStringValue(element, "currency_id", out _currencyId)) {
            UnityEngine.Debug.LogError(this + " :: Error Setting Xml Data. Unable To Load 'currency_id' value.");
            return false;
        }

        if (!XmlUtil.XmlNodeIntValue(element, "amt", out _increaseAmount))
            _increaseAmount = 100;

        return true;
    }
}
