/*
 * Tracks experience and level for each profession of a colonist, along with the chosen profession.
 * Every profession in the game data starts at level 1 with zero experience, and 'prof_builder' is
 * chosen by default. Performing an action of the chosen profession adds one experience point and
 * recomputes the level. Callbacks report level changes and profession changes.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

//simple component with basic helper functions for managing and applying attributes
public class CProfessionsController : EntityComponent{
	Dictionary<string, float>	_professionLevels;
	Dictionary<string, float>	_professionExperience;
	
	GDProfession				_chosenProfession;
	
	public Action<CProfessionsController, GDProfession, GDProfession>	OnProfessionChanged;
	public Action<CProfessionsController, GDProfession, float> CBProfessionExperienceChange;

	public CProfessionsController(){

	}

	public override void OnAddedToEntity(){
		base.OnAddedToEntity();
		if(!(this._parent is EColonist)){
			_parent.RemoveComponent(this);
			return;
		}
		_professionLevels = new Dictionary<string, float>();
		_professionExperience = new Dictionary<string, float>();

		List<GameData> allProfessions = Singleton<GameManager>.Instance.GameDataDB.GetAllOfType(typeof(GDProfession));
		foreach(GameData dat in allProfessions){
			_professionLevels.Add(dat.Name, 1.0f);
			_professionExperience.Add(dat.Name,0);
			if(dat.Name == "prof_builder"){
				_chosenProfession = dat as GDProfession;
			}
		}
	}

	public void ApplyActionPerformExperience(string actionName, float LevelCap){
		// Actions that the chosen profession does not list give no experience.
		if(!_chosenProfession.HasAction(actionName)) return;

		if(_professionLevels[_chosenProfession.Name] >= LevelCap) return; //max level reached

		_professionExperience[_chosenProfession.Name] +=1;
		UpdateProfessionLevel(_chosenProfession.Name, LevelCap);

		if(this.CBProfessionExperienceChange != null){
			// The float passed is the new level, not the experience.
			this.CBProfessionExperienceChange(this, _chosenProfession, _professionLevels[_chosenProfession.Name]);
		}
	}

	public void SetProfessionExperience(string professionID, float experience){
		_professionExperience[professionID] = experience;
		// Levels set this way are capped at 10.
		UpdateProfessionLevel(professionID, 10.0f);
	}

	private void UpdateProfessionLevel(string professionID, float LevelCap){
		// The level is 1 + 0.12 * sqrt(experience), capped: 25 points give 1.6, 100 give 2.2, and
		// reaching 10 takes 5625 points.
		_professionLevels[professionID] = Mathf.Min(LevelCap, 1.0f + (0.12f * Mathf.Sqrt(_professionExperience[professionID])));
	}

	public Dictionary<string, float> ProfessionExperience{ get{ return _professionExperience; } }
	public Dictionary<string, float> ProfessionLevels{ get{ return _professionLevels; } }

	public GDProfession ChosenProfession{ get{ return _chosenProfession; } }

	public float ChosenProfessionLevel(){
		return ProfessionLevel(_chosenProfession.Name);
	}

	public float ProfessionLevel(string profID){
		if(_professionLevels.ContainsKey(profID)){
			return _professionLevels[profID];
		}
		// An unknown ID counts as level 1.
		return 1.0f;
	}

	public float AttributeBonus(float baseVal){
		float level = Mathf.Floor(ProfessionLevel(_chosenProfession.Name));
		// Only whole levels count, so level 2.2 adds 0.2 to the base value.
		return baseVal + (level * 0.1f);
	}

	public void SetChosenProfession(string professionID){
		SetChosenProfession(Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDProfession>(professionID));
	}

	public void SetChosenProfession(GDProfession p){
		if(p == null){
			return;
		}

		GDProfession oldProf = _chosenProfession;
		_chosenProfession = p;
		if(OnProfessionChanged != null){
			// Fires even when the same profession is chosen again; a null profession or an unknown
			// ID changes nothing.
			OnProfessionChanged(this, oldProf, _chosenProfession);
		}
	}
}
