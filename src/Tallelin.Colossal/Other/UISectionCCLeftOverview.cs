/*
 * Builds the left overview column of the colonist management window. It shows a header with four
 * rows for the average health, hunger, fatigue and stress across all colonists, then a population
 * header with one row per colonist group that has colonists. Build creates the rows in display
 * order, fills the averages, then adds the group rows. UpdateFacilityInfo can be called again to
 * refresh the four averages.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISectionCCLeftOverview : UISectionContainer {

	/// <summary>
	/// The four average rows, created in Build. UpdateFacilityInfo writes to them, so it must run
	/// only after Build.
	/// </summary>
	UISectionItemIconText _healthAverage; 
	UISectionItemIconText _hungerAverage; 
	UISectionItemIconText _fatigueAverage;
	UISectionItemIconText _stressAverage;	

	public override void Build () 
	{
		base.Build();

		HideHeader(); 

		// Averages of select attributes 
		_parentWin.AddSpace( 10f, this );
		UISectionItemText headerH = _parentWin.AddItem( UISectionItemType.Text, this) as UISectionItemText; 
        headerH.Text.fontSize = 16f; 
		headerH.SetDescriptor(ExtString.Translate("cmanwin.average.header") ); 
		_parentWin.AddSeparator(this); 
		_healthAverage = _parentWin.AddItem( UISectionItemType.IconText, this) as UISectionItemIconText; 
        _healthAverage.TextObject.fontSize = 14f; 
		_healthAverage.SetLeftIcon( MF.Core.GM.UIMgr.GetSprite("GenUI", "IconHealth") );
		_hungerAverage = _parentWin.AddItem( UISectionItemType.IconText, this) as UISectionItemIconText; 
        _hungerAverage.TextObject.fontSize = 14f; 
		_hungerAverage.SetLeftIcon( MF.Core.GM.UIMgr.GetSprite("GenUI", "IconHunger") );
		_fatigueAverage = _parentWin.AddItem( UISectionItemType.IconText, this) as UISectionItemIconText;
        _fatigueAverage.TextObject.fontSize = 14f; 
		_fatigueAverage.SetLeftIcon( MF.Core.GM.UIMgr.GetSprite("GenUI", "IconFatigue") );
		_stressAverage = _parentWin.AddItem( UISectionItemType.IconText, this) as UISectionItemIconText;
        _stressAverage.TextObject.fontSize = 14f; 
		_stressAverage.SetLeftIcon( MF.Core.GM.UIMgr.GetSprite("GenUI", "IconStress") );


		// Population overview 
		_parentWin.AddSpace( 10f, this );
		UISectionItemText headerPop = _parentWin.AddItem( UISectionItemType.Text, this) as UISectionItemText; 
        headerPop.Text.fontSize = 16f; 
		headerPop.SetDescriptor(ExtString.Translate("cmanwin.population.header") ); 
		_parentWin.AddSeparator(this); 

		UpdateFacilityInfo(); 
		LoadFacilityInfo(); 
	}

	public override void Destroy () 
	{
		base.Destroy();
	}

	/// <summary>
	/// Adds a population row for each colonist group with a nonzero count, as returned by
	/// NumColonistsOfGroup. Empty groups get no row.
	/// </summary>
	void LoadFacilityInfo()
	{
		System.Collections.Generic.List<GDColonistGroup>ccGroups = MF.Core.GM.DB.FindAllOfType<GDColonistGroup>(); 
		foreach( GDColonistGroup ccGroup in ccGroups ) {
			int colonistCount = MF.Core.GM.ColonistMgr.NumColonistsOfGroup( ccGroup.Name, true ); 
			if( colonistCount == 0 )
				continue; 

			UISectionItemColonistGroup item = _parentWin.AddItem("UI/SectionItems/SectionItemColonistPopulationLabel", this )
				as UISectionItemColonistGroup;  
			item.SetColonistGroup( ccGroup, true ); 
		}
	}

	/// <summary>
	/// Averages each need's CurrentPercent over the colonists that have that attribute. It then
	/// scales the result to a whole percent.
	/// </summary>
	public void UpdateFacilityInfo()
	{
		float healthTotal = 0.0f; 
		float healthC = 0.0f; 
		float hungerTotal = 0.0f; 
		float hungerC = 0.0f; 
		float fatigueTotal = 0.0f; 
		float fatigueC = 0.0f; 
		float stressTotal = 0.0f; 
		float stressC = 0.0f; 

        System.Collections.Generic.List<GDColonist> cList = Singleton<GameManager>.Instance.ColonistMgr.Colonists; 
		// Colonists without an attribute add nothing to its total or its count, so the average is
		// taken only over the colonists that have it.
		foreach( GDColonist  c in  cList ) {
			if( c.Health != null ) {
				healthTotal += c.Health.CurrentPercent; 
				healthC++;
			}

			if( c.Hunger != null ) {
				hungerTotal += c.Hunger.CurrentPercent; 
				hungerC++;
			}

			if( c.Fatigue != null ) {
				fatigueTotal += c.Fatigue.CurrentPercent; 
				fatigueC++;
			}

			if( c.Stress != null ) {
				stressTotal += c.Stress.CurrentPercent; 
				stressC++;
			}
		}

		// A total of zero gives 0 and avoids dividing by a zero count. For example, health values
		// of 0.8 and 0.6 give a total of 1.4 over 2 colonists: 0.7 × 100 = 70. The cast truncates
		// toward zero.
		int health_avg = healthTotal>0?(int)((healthTotal/healthC)*100.0f):0;
		int hunger_avg = hungerTotal>0?(int)((hungerTotal/hungerC)*100.0f):0;
		int fatigue_avg = fatigueTotal>0?(int)((fatigueTotal/fatigueC)*100.0f):0;
		int stress_avg = stressTotal>0?(int)((stressTotal/stressC)*100.0f):0; 

		_healthAverage.SetDescriptor(string.Format(ExtString.Translate("cmanwin.health.label", health_avg ) ));
		_hungerAverage.SetDescriptor(string.Format( ExtString.Translate("cmanwin.hunger.label", hunger_avg ) ));
		_fatigueAverage.SetDescriptor(string.Format(ExtString.Translate("cmanwin.energy.label", fatigue_avg ) ));
		_stressAverage.SetDescriptor(string.Format(ExtString.Translate("cmanwin.stress.label", stress_avg ) ));
	}
}
