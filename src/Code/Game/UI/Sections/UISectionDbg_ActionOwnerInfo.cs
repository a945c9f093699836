/*
 * Shows a debug label for the agent behind an action owner. Build takes the data object as a
 * CActionOwner, subscribes to its agent's state changes and adds an entity-label item to the
 * parent window. It fills the label with the colonist's name and, under it, the action's en-route
 * or performing text. Destroy unsubscribes through the agent cached at Build time.
 */
using UnityEngine.UI;

public class UISectionDbg_ActionOwnerInfo : UISectionContainer
{

	private CActionOwner		_ownerInfo;

	private CGOAPAgent			_ownerAgent;


	UISectionItemEntityLabel	_entityLabel;

	public override void Build()
	{
		base.Build();

		// The cast and subscription run only on the first Build, so a repeated Build does not
		// attach the state handler twice; the label item is still added on every Build.
		if(_ownerInfo == null)
		{
			_ownerInfo = _dataObject as CActionOwner;
			if(_ownerInfo.OwnerAgent != null)
				_ownerInfo.OwnerAgent.CBStateChanged += OnActionStateChanged;
			// Cached so that Destroy detaches from the same agent it attached to, even if
			// OwnerAgent later points elsewhere or becomes null.
			_ownerAgent = _ownerInfo.OwnerAgent;
		}
		
		_entityLabel = _parentWin.AddItem("UI/SectionItems/UISectionItemEntityLabel", this) as UISectionItemEntityLabel;

		if(_ownerInfo.OwnerAgent != null)
		{
			_entityLabel.SetEntity(_ownerInfo.OwnerAgent.ParentColonist.ColonistData);
			UpdateDescription();
		}
	}

	public override void Destroy()
	{
		base.Destroy();

		if(_ownerAgent != null)
			_ownerAgent.CBStateChanged -= OnActionStateChanged;
		_ownerAgent = null;
	}



	private void OnActionStateChanged(CGOAPAgent agent, CGOAPAgent.EAgentState state)
	{
		if(_ownerInfo == null || _ownerInfo.OwnerAgent == null)
		{
			// If the owner or its agent is gone, the handler removes itself from the agent that
			// raised the event, so it stops firing.
			agent.CBStateChanged -= OnActionStateChanged;
			return;
		}

		UpdateDescription();
	}


	private void UpdateDescription()
	{

		if(_ownerInfo == null || _ownerInfo.OwnerAgent == null)
		{
			UnityEngine.Debug.Log("Owner Info Or Owner Info Agent is Null!");
			return;
		}


		// Only Moving and PerformAction rewrite the label. In any other state the text from the
		// previous update stays on screen.
		if(_ownerInfo.OwnerAgent.GetState() == CGOAPAgent.EAgentState.Moving)
		{
			_entityLabel.SetDescriptor(_ownerInfo.OwnerAgent.ParentColonist.ColonistData.ColonistName 
			+ "\n<color=#DDDD><size=12>" +  _ownerInfo.Action.ActionInfoEnrouteDesc 
			+ "</size></color>");
		}
		else if(_ownerInfo.OwnerAgent.GetState() == CGOAPAgent.EAgentState.PerformAction)
		{
			_entityLabel.SetDescriptor(_ownerInfo.OwnerAgent.ParentColonist.ColonistData.ColonistName 
			+ "\n<color=#DDDD><size=12>" + _ownerInfo.Action.ActionInfoPerformingDesc 
			+ "</size></color>");
		}
		

		
	}


  
    
}
