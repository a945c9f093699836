/*
 * Shows how much of a resource a consumer uses, with its unit and a tooltip naming the resource,
 * and redraws whenever the consumer reports a level change; SetData subscribes and Destroy
 * unsubscribes.
 */
using MF.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UISectionItemFooterResConsumer : UISectionItem
{
    public Image Icon;
    public TextMeshProUGUI Text;
    private CResourceConsumer _consumer;

    public void SetData(CResourceConsumer consumer)
    {
        _consumer = consumer;
        Icon.sprite = _consumer.SpriteIcon;
        TooltipData.Type=ToolTipType.WordWrap;
        // The key comes from the lowercased enum name, so a type named Power reads
        // "uirestype.power.name".
        TooltipData.Text=Singleton<GameManager>.Instance.LanguageMgr.GameString($"uirestype.{_consumer.ResourceType.ToString().ToLower()}.name");
        UpdateElements();
        _consumer.CBResourceLevelChanged+=OnResourceLevelChanged;
    }

    /// <summary>
    /// Routes OnDestroy through Destroy so the event subscription is also dropped when the
    /// GameObject is destroyed directly.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();
        Destroy();
    }

    public override void Destroy()
    {
        base.Destroy();
        if(_consumer==null)
            return;
        _consumer.CBResourceLevelChanged-=OnResourceLevelChanged;
    }

    private void OnResourceLevelChanged(CResourceConsumer arg1, float arg2)
    {
        UpdateElements();
    }

    private void UpdateElements()
    {
        var unitString =
            Singleton<GameManager>.Instance.LanguageMgr.GameString($"uirestype.{_consumer.ResourceType.ToString().ToLower()}.unit");
        if (_consumer.HasResourceConnection())
        {
            Text.color=GColors.TextColorDefault;
        }
        else
        {
            // Red text marks a consumer that has no resource connection.
            Text.color=Color.red;
        }
        Text.text = $"{_consumer.ResourceConsumption} {unitString}";
    }
    
}
