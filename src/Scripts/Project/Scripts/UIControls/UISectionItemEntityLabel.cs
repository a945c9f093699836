/*
 * Shows an icon and name for a GameData entry; clicking it selects the entry in the world when it
 * is a GameEntity. SetEntity enables the button only for non-null data. Colonist portraits are
 * built asynchronously, so for a GDColonist the icon arrives later through a one-shot
 * portrait-ready event rather than from the entry's sprite.
 */
using MF;
using UnityEngine;
using TMPro;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class UISectionItemEntityLabel : UISectionItem
{
    [FormerlySerializedAs("PortraitImage")] public Image EntityIcon;
    public TextMeshProUGUI EntityLabel;
    public UISectionItemButton EntityBtn;

    /// <summary>
    /// Null until SetEntity is given data; the button stays disabled while it is null.
    /// </summary>
    private GameData _dataObject;


    public override void OnInit()
    {
        base.OnInit();
        // Disabled until SetEntity supplies data, so a click before that does nothing.
        EntityBtn.SetEnabled(false);
        EntityBtn.OnButtonClick += OnEntityButtonClicked;
    }

    public override void Destroy()
    {
        base.Destroy();

        // Only an EColonist has its ColonistData portrait handler removed here.
        EColonist colonist = _dataObject as EColonist;

        if (colonist != null)
        {
            colonist.ColonistData.CBPortraitSpriteReady -= OnPortraitReady;
        }
        
    }

    public void SetEntity(GameData data)
    {
        _dataObject = data;

        // Content is filled only for non-null data; passing null leaves the previous icon and
        // label in place.
        if (_dataObject != null)
        {
            EntityBtn.SetEnabled(true);
            UpdateContent();
        }
        else
        {
            EntityBtn.SetEnabled(false);
        }

    }

    public void HideIcon()
    {
        EntityIcon.gameObject.SetActive(false);
    }

    public void ShowIcon()
    {
        EntityIcon.gameObject.SetActive(true);
    }


    public GameData DataObject
    {
        get { return _dataObject; }
    }

    public override void SetDescriptor(string descriptor)
    {
        if (EntityLabel != null)
        {
            EntityLabel.text = descriptor;
        }
    }

    public void SetIcon(Sprite icon)
    {
        EntityIcon.sprite = icon;
    }

    private void OnEntityButtonClicked(UISectionItemButton btn)
    {
        // Data that is not a GameEntity, such as plain static data, is shown but cannot be
        // selected.
        if (_dataObject != null && _dataObject is GameEntity)
        {
            MF.Core.GM.SelectionMgr.SetSelectedClickEntity(_dataObject as GameEntity);
        }
    }

    private void UpdateContent()
    {
        GDColonist colonist = _dataObject as GDColonist;

        if (colonist == null)
        {
            // Not a colonist.
            EntityIcon.sprite = _dataObject.SpriteIcon;
            // Colonists do not get their label set here; only the icon path differs for them.
            EntityLabel.text = _dataObject.DisplayName;
        }
        else
        {
            // GDColonist is using a seperate piece of art that cannot be handled with GDStaticData Sprites. It is 
            // combined from multiple layers that can change with tints etc. It is handed asynchronously.
            colonist.UpdatePortrait();
            // OnPortraitReady removes itself after one call, so each UpdateContent yields at most
            // one icon update.
            colonist.CBPortraitSpriteReady += OnPortraitReady;
        }
    }

    private void OnPortraitReady(GDColonist c, Sprite portrait)
    {
        // Reads the colonist's PortraitSprite property rather than the event's sprite argument.
        SetIcon(c.PortraitSprite);
        c.CBPortraitSpriteReady -= OnPortraitReady;
    }

}
