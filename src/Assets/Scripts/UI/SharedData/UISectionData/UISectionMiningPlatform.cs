/// <summary>
/// Shows what a CMiningPlatform extracts: when it has a target resource, Build subscribes to that
/// harvestable's amount callback and adds the resource's icon and name plus a label with its total
/// amount. OnHarvestAmountChanged ignores its depth and amount arguments and rereads
/// TotalResourceAmount: above zero it rewrites the label, otherwise it removes the label if present
/// and adds a depleted warning line. With no target resource, Build calls the handler directly so
/// the warning appears at once. Destroy unsubscribes when a platform and target resource exist.
/// </summary>
public class UISectionMiningPlatform : UISectionContainer
{
    private CMiningPlatform _minePlatform;
    private UISectionItemIconText _resourceItemLabel;
    private UISectionItemText _resourceAmountLabel;
    private UISectionItemProgress _mineProgress;

    public UISectionMiningPlatform()
    {

    }

    public override void Build()
    {
        base.Build();

        if(_minePlatform == null)
        {
            _minePlatform = _dataObject as CMiningPlatform;
        }

        if(_minePlatform.TargetResource != null)
        {
            _minePlatform.TargetResource.Harvestable.CBResourceAmountChanged += OnHarvestAmountChanged;

            GDItem item = MF.Core.GM.DB.FindDataByType<GDItem>(_minePlatform.TargetResource.Harvestable.ResourceID);
            _resourceItemLabel = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
            _resourceItemLabel.SetLeftIcon(item.SpriteIcon);
            _resourceItemLabel.SetDescriptor(item.DisplayName);

            _resourceAmountLabel = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
            string totalAmtString = _minePlatform.TargetResource.Harvestable.TotalResourceAmount.ToString();
            _resourceAmountLabel.SetDescriptor(ExtString.Translate("uisecmineplatform.resource.label", totalAmtString));
        }
        else
        {
            OnHarvestAmountChanged(Enums.ESurfaceResDepth.Surface, 0);
        }
    }

    private void OnHarvestAmountChanged(Enums.ESurfaceResDepth depth, int amount)
    {
        if (_minePlatform.TargetResource != null && _minePlatform.TargetResource.Harvestable.TotalResourceAmount > 0)
        {
            string totalAmtString = _minePlatform.TargetResource.Harvestable.TotalResourceAmount.ToString();
            _resourceAmountLabel.SetDescriptor(ExtString.Translate("uisecmineplatform.resource.label", totalAmtString));
        }
        else
        {
            if(_resourceAmountLabel != null)
            {
                RemoveItem(_resourceAmountLabel, true);
            }

            UISectionItemIconText txt = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
            txt.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconWarning"));
            txt.SetDescriptor(ExtString.Translate("uisecmineplatform.depleted.label"));
        }
    }

    public override void Destroy()
    {
        base.Destroy();
        
        if(_minePlatform != null && _minePlatform.TargetResource != null)
        {         
            _minePlatform.TargetResource.Harvestable.CBResourceAmountChanged -= OnHarvestAmountChanged;
        }
    }
}
