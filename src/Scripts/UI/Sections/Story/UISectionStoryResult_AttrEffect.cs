/*
 * Story result section that lists, for each target in the handler's effect results, one text line
 * per attribute effect it received, with each effect shown as a link.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class UISectionStoryResult_AttrEffect : UISectionContainer
{
	SRH_AttrEffect					_effectHandler;

	public UISectionStoryResult_AttrEffect() { }

	///////////////////////////////////////////////////////////////////////////////

	public override void Build()
	{
		base.Build();

		// Resolved once from _dataObject and kept across rebuilds.
		if(_effectHandler == null)
		{
			_effectHandler = _dataObject as SRH_AttrEffect;
		}

		HideHeader();

		if(_effectHandler == null || _effectHandler.EffectResults.Count == 0)
			return;
		
		foreach(KeyValuePair<GameData, List<GDAttributeEffect>> kvp in _effectHandler.EffectResults)
		{
			if(kvp.Value.Count == 0)
				continue;
			
			foreach(GDAttributeEffect fx in kvp.Value)
			{
				var desc = _parentWin.AddItem(UISectionItemType.Text, this);
				// The link id is gd: followed by the effect's Name, while the visible text is its
				// DisplayName.
				desc.SetDescriptor(string.Format("{0} received <u><link=\"gd:{1}\">{2}</link></u>", TargetDisplayName(kvp.Key), fx.Name, fx.DisplayName));
			}
		}
	}

	string TargetDisplayName(GameData target)
	{
		// Colonists are named by ColonistName; any other target falls back to its DisplayName.
		if(target is GDColonist)
		{
			return (target as GDColonist).ColonistName;
		}

		return target.DisplayName;
	}
}
