/// <summary>
/// A resource consumer (power or water): what it consumes, how much it receives now, and whether it is
/// connected to a generator (and which one).
/// </summary>
public class UISectionPowerConsumer : UISectionContainer
{
    /// <summary>
    /// Everything shown is read from this consumer, which is set on the first build and subscribed
    /// to once.
    /// </summary>
    CResourceConsumer _consumer;

    UISectionItemIconText _consumptionLabel;
    UISectionItemProgress _levelProgress;
    UISectionItemIconText _connectionLabel;

    public UISectionPowerConsumer() { }

    public override void Build()
    {
        base.Build();

        if (_consumer == null)
        {
            _consumer = _dataObject as CResourceConsumer;
            if (_consumer == null)
            {
                return;
            }
            _consumer.CBResourceLevelChanged += OnResourceLevelChanged;
        }

        // The three rows are created empty here and filled by UpdateElements, which the
        // level-change handler also calls.
        _consumptionLabel = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
        _consumptionLabel.SetLeftIcon(_consumer.SpriteIcon);
        _consumptionLabel.HideRightcon();

        _levelProgress = _parentWin.AddItem(UISectionItemType.Progress, this) as UISectionItemProgress;
        _levelProgress.HideTitle();
        _levelProgress.TooltipData.Type = ToolTipType.WordWrap;
        // The tooltip key uses the lowercased resource type, so a Power type reads
        // "uirestype.power.tt".
        _levelProgress.TooltipData.Text = ExtString.Translate(string.Format("uirestype.{0}.tt", _consumer.ResourceType.ToString().ToLower()));

        _connectionLabel = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
        _connectionLabel.HideRightcon();

        UpdateElements();
    }

    void UpdateElements()
    {
        string resourceType = _consumer.ResourceType.ToString().ToLower();
        string unit = ExtString.Translate(string.Format("uirestype.{0}.unit", resourceType));

        // Both the current level and the consumption carry the translated unit.
        _consumptionLabel.SetDescriptor(ExtString.Translate("uisecresconsumer.consuming.label",
            string.Format("{0} {1}", _consumer.ResourceLevel, unit),
            string.Format("{0} {1}", _consumer.ResourceConsumption, unit)));

        // A consumer that consumes nothing shows an empty bar instead of reading
        // ResourceLevelPercent.
        float levelPercent = _consumer.ResourceConsumption == 0 ? 0f : _consumer.ResourceLevelPercent;
        _levelProgress.SetProgress(levelPercent);
        // The bar text is level over consumption, for example "3/5" followed by the unit.
        _levelProgress.SetInnerText(string.Format("{0}/{1} {2}", _consumer.ResourceLevel, _consumer.ResourceConsumption, unit));

        // A connected consumer names its provider's parent; otherwise the row shows a warning icon
        // and the error color.
        if (_consumer.HasResourceConnection())
        {
            _connectionLabel.SetLeftIcon(_consumer.SpriteIcon);
            _connectionLabel.SetColor(GColors.TextColorDefault);
            _connectionLabel.SetDescriptor(ExtString.Translate("uisecresconsumer.connected.label", _consumer.Provider.Parent.DisplayName));
        }
        else
        {
            _connectionLabel.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconWarning"));
            _connectionLabel.SetColor(GColors.TextColorError);
            _connectionLabel.SetDescriptor(ExtString.Translate("uisecresconsumer.notconnected.label", ExtString.Translate(string.Format("uirestype.{0}.name", resourceType))));
        }
    }

    /// <summary>
    /// The level argument is ignored and every row is redrawn from the consumer's current state.
    /// </summary>
    void OnResourceLevelChanged(CResourceConsumer consumer, float level)
    {
        UpdateElements();
    }

    /// <summary>
    /// Unsubscribes from the consumer's level event; the null check covers a build that found no
    /// consumer.
    /// </summary>
    public override void Destroy()
    {
        if (_consumer != null)
        {
            _consumer.CBResourceLevelChanged -= OnResourceLevelChanged;
        }
        base.Destroy();
    }
}
