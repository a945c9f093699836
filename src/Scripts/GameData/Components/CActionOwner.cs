/*
 * Records which GDGOAPAction, CGOAPAgent and CInteractSpot an entity is tied to, exposes them
 * read-only and fires CBDataInitialized whenever SetData replaces them. The UI section is a debug
 * class shown only when the flag passed in asks for it, and it appears even before the entity is
 * constructed. Removal from the entity drops all three references and the callback's subscribers.
 */
using UnityEngine;
using System;

public class CActionOwner : EntityComponent
{
  private GDGOAPAction _action;
  private CGOAPAgent _ownerAgent;
  private CInteractSpot _interactSpot;
  private bool _showActionOwnerUIInfo;

  public Action<CActionOwner> CBDataInitialized;

	public CActionOwner(GDGOAPAction action, CGOAPAgent ownerAgent, CInteractSpot interactSpot, bool showActionOwnerUIInfo)
  {
    _action = action;
    _ownerAgent = ownerAgent;
    _interactSpot = interactSpot;
    _showActionOwnerUIInfo = showActionOwnerUIInfo;

    if (CBDataInitialized != null) CBDataInitialized(this);
  }

  public override string SectionUIClass
  {
    get
    {
      return _showActionOwnerUIInfo ? "UISectionDbg_ActionOwnerInfo" : null;
    }
  }

  public override bool ShowSectionBeforeConstruction
  {
    get
    {
      return true;
    }
  }

  public override string SectionUIHeaderStrID { get { return "uisecheader.actionowner"; } }

  public override void OnRemovedFromEntity(GameData OldParent)
  {
    base.OnRemovedFromEntity(OldParent);

    _action = null;
    _ownerAgent = null;
    _interactSpot = null;
    CBDataInitialized = null;
  }

  /// <summary>
  /// Overwrites all four values together; listeners can only subscribe after construction, so this
  /// call is how they hear of data.
  /// </summary>
  public void SetData(GDGOAPAction action, CGOAPAgent ownerAgent, CInteractSpot interactSpot, bool showActionOwnerUIInfo)
  {
    _action = action;
    _ownerAgent = ownerAgent;
    _interactSpot = interactSpot;
    _showActionOwnerUIInfo = showActionOwnerUIInfo;

    if (CBDataInitialized != null) CBDataInitialized(this);
  }

  public GDGOAPAction Action
  {
    get
    {
      return _action;
    }
  }

  public CGOAPAgent OwnerAgent
  {
    get
    {
      return _ownerAgent;
    }
  }

  public CInteractSpot InteractSpot
  {
    get
    {
      return _interactSpot;
    }
  }
}
