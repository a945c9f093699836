/*
 * Tabbed colonist window. SetEntity initialises each tab panel and hands it the same entity, opens
 * the window through the animator "open" flag and fills the header. The debug tab is hidden unless
 * debug mode is on. For an EColonist, the header is an editable name label that writes back to the
 * colonist's name, plus a portrait that the portrait-ready callback updates. Other entities show
 * their display name as plain text. Destroy tears down every tab and unsubscribes from the
 * portrait callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIColonistWindow : UISectionPanelTabbed, IGameDataInfoWindow
{
  public EditLabel EditLabelHeader;
  public GameObject ColonistIconContainer;
  public Image ColonistIcon;

  GameData _entity;
  Animator _animator;

  public void SetEntity(GameData entity)
  {
    _entity = entity;

    // Every tab panel that is not skipped is cast to IGameDataInfoWindow before being given the
    // entity.
    foreach(var s in SectionPanels)
    {
      if(s.SectionID == "debug")
      {
        if(Singleton<GameManager>.Instance.DebugMgr.DebugOn)
        {
          s.ToggleBtn.gameObject.SetActive(true);
        }
        else
        {
          s.ToggleBtn.gameObject.SetActive(false);
          // A hidden debug tab is skipped entirely, so it is neither initialised nor given the
          // entity.
          continue;
        }
      }

      s.SectionPanel.Init();

      var infoSection = s.SectionPanel as IGameDataInfoWindow;
      infoSection.SetEntity(entity);
    }

    _animator = GetComponent<Animator>();
    _animator.SetBool("open", true);


    SetupHeader();

    Show();
  }

  public GameData GetEntity()
  {
    return _entity;
  }

  void SetupHeader()
  {
    if(_entity is EColonist)
    {
      var col = _entity as EColonist;
      
      SetHeaderTextActive(false);

      EditLabelHeader.SetDescriptor(col.ColonistData.ColonistName);
      EditLabelHeader.inputField.characterLimit = 18;
      EditLabelHeader.gameObject.SetActive(true);
      EditLabelHeader.CBEditComplete += OnColonistRename;

      // The portrait update is requested before subscribing to the ready callback. If a texture
      // already exists, the sprite is shown immediately below.
      col.ColonistData.UpdatePortrait();
      col.ColonistData.CBPortraitSpriteReady += OnColonistPortraitReady;

      if(col.ColonistData.PortraitTexture != null)
      {
        ColonistIconContainer.SetActive(true);
        ColonistIcon.sprite = col.ColonistData.PortraitSprite;
      }
      else
      {
        ColonistIconContainer.SetActive(false);
      }

        return;
    }

    EditLabelHeader.gameObject.SetActive(false);
    SetHeaderText(_entity.DisplayName);
  }

  void OnColonistPortraitReady(GDColonist colonist, Sprite sprite)
  {
    if(colonist.PortraitTexture != null)
    {
      ColonistIconContainer.SetActive(true);
      ColonistIcon.sprite = sprite;
    }
    else
    {
      ColonistIconContainer.SetActive(false);
    }
  }

  void OnColonistRename(EditLabel edit, string text)
  {
    var colonist = _entity as EColonist;
    colonist.ColonistData.ColonistName = text;
  }

  /// <summary>
  /// Only clears the animator flag; the base Hide is not called.
  /// </summary>
  public override void Hide()
  {
    _animator.SetBool("open", false);
  }

  public void OnPortraitClicked()
  {
    MF.Core.GM.CameraMgr.TrackObject = _entity as GameEntity;
  }

  public override void Destroy()
  {
    base.Destroy();

    foreach(var tab in SectionPanels)
    {
      tab.SectionPanel.Destroy();
    }

    if(_entity as EColonist != null)
    {
      var colonist = _entity as EColonist;
      colonist.ColonistData.CBPortraitSpriteReady -= OnColonistPortraitReady;
    }
  }
}
