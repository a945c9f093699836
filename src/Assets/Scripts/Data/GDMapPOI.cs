/*
 * Loads a map point of interest's settings from its data properties and decides whether it may
 * appear, both in general and on a given planet tile. Spawn checks combine the repeat flags with a
 * game fact that Complete records and with the planet map's record of active POIs. Tile checks add
 * biome lists and Lua conditions parsed at load. Risk and recommended job roles come from the
 * story named by StoryId, which is fetched on each call and destroyed after use, while TriggerPOI
 * does nothing here and is left for subclasses to override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MF;
public class GDMapPOI : GameData
{
    /// <summary>
    /// Name of the story looked up by BaseRiskChance and RecommendedJobRoles; stays null when the
    /// "story_id" property is absent.
    /// </summary>
    public string StoryId { get; private set; }
    /// <summary>
    /// False unless the data sets it; when false, CanSpawn refuses once the POI has been
    /// encountered or is already active on the map.
    /// </summary>
    public bool Repeatable { get; private set; }
    public bool AppearMultiple { get; private set; }
    public string MapEntityId { get; private set; }
    /// <summary>
    /// Lua condition strings parsed from the "conditions" property; null when absent, which
    /// CanSpawnOnTile treats as having no conditions.
    /// </summary>
    private string[] _conditionStrings;

    // How many are to be spawned in world gen
    public int NumToSpawn { get; private set; }

    public bool LandTraversable { get; private set; }

	// An array of biomes the POI cannot spawn on. If null, the POI can appear on any biome
    public string[] BiomesBlacklist { get; private set; }

	/// <summary>
	/// Biome names the POI may spawn on; null means no whitelist restriction.
	/// </summary>
	public string[] BiomesWhitelist { get; private set; }

    public GDMapPOI()
    {
        
    }

    public override void OnLoaded()
    {
        base.OnLoaded();

        if(HasPropertyValue("story_id"))
        {
            StoryId = GetPropertyValue<string>("story_id");
        }

        if(HasPropertyValue("repeatable"))
        {
            Repeatable = GetPropertyValue<bool>("repeatable");
        }

        if(HasPropertyValue("appear_multiple"))
        {
            AppearMultiple = GetPropertyValue<bool>("appear_multiple");
        }
        else
        {
            // Unlike the other flags this defaults to true, so without the property CanSpawnOnTile
            // skips its already-active check.
            AppearMultiple = true;
        }

        if(HasPropertyValue("map_entity"))
        {
            MapEntityId = GetPropertyValue<string>("map_entity");
        }

        if (HasPropertyValue("biomes_blacklist"))
        {
            string blacklistStr = GetPropertyValue<string>("biomes_blacklist").CleanXmlStr();
            // An empty string after cleaning is stored as null so it imposes no restriction, while
            // "a/b" becomes the two names "a" and "b".
            if (!string.IsNullOrEmpty(blacklistStr))
                BiomesBlacklist = blacklistStr.Split('/');
            else
                BiomesBlacklist = null;
        }

        if (HasPropertyValue("biomes_whitelist"))
        {
            string whitelistStr = GetPropertyValue<string>("biomes_whitelist").CleanXmlStr();
            if (!string.IsNullOrEmpty(whitelistStr))
                BiomesWhitelist = whitelistStr.Split('/');
            else
                BiomesWhitelist = null;
        }

        if (HasPropertyValue("conditions"))
        {
            string conditionsStr = GetPropertyValue<string>("conditions");
            _conditionStrings = conditionsStr.ParseLuaConditions();
        }

        if(HasPropertyValue("num_to_spawn"))
        {
            NumToSpawn = GetPropertyValue<int>("num_to_spawn");
        }
        else
        {
            // One per world generation unless the data says otherwise.
            NumToSpawn = 1;
        }

        if(HasPropertyValue("land_traversable"))
        {
            LandTraversable =  GetPropertyValue<bool>("land_traversable");
        }
        else
        {
            LandTraversable = false;
        }
    }

    public string EncounteredFactId
    {
        get
        {
            // The fact key joins this object's string form, _name and the suffix "encountered";
            // Complete increments it and HasEncounteredBefore tests for it.
            return string.Format("{0}.{1}.encountered", this, _name);
        }
    }
    public bool HasEncounteredBefore
    {
        get
        {
            return MF.Core.GM.GameFacts.HasFact(EncounteredFactId);
        }
    }
    public void Complete()
    {
        MF.Core.GM.GameFacts.AddOrIncrement(EncounteredFactId);
    }
    /// <summary>
    /// General check only, with tile rules in CanSpawnOnTile; repeatable POIs always pass.
    /// </summary>
    public bool CanSpawn()
    {
        if (Repeatable == false)
        {
            if (HasEncounteredBefore || MF.Core.GM.PlanetMap.POIActive(_name))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Checks run in order and the first failure returns false: missing biome or mountain tile,
    /// biome absent from a whitelist, biome on the blacklist, a POI already active that may not
    /// appear multiple times, then the Lua conditions. For example a whitelist of ["desert"]
    /// rejects a "tundra" tile before the blacklist is consulted.
    /// </summary>
    public bool CanSpawnOnTile(PlanetMapTile spawnTile)
    {
        // Make sure biome is not null (should never be!)
        if(spawnTile.Biome == null || spawnTile.IsMountain)
        {
            return false;
        }
	  	// Check blacklists and whitelists
		if(BiomesWhitelist != null && !BiomesWhitelist.Contains(spawnTile.Biome.Name))
        {
            return false;
        }
        
        if (BiomesBlacklist != null && BiomesBlacklist.Contains(spawnTile.Biome.Name))
        {
            return false;
        }

        // If it already spawned, don't spawn it again
        if (!AppearMultiple && MF.Core.GM.PlanetMap.POIActive(_name))
        {
            return false;
        }

        // check if lua conditions are valid
        if(_conditionStrings != null && _conditionStrings.Length > 0 && !MF.Core.GM.LuaMgr.ConditionsTrue(_conditionStrings))
        {
            return false;
        }
		
        return true;
    }

    /// <summary>
    /// Triggers this POI for the given vehicle
    /// </summary>
    /// <param name="vehicle">Vehicle.</param>
    public virtual void TriggerPOI(ESurfaceVehicle vehicle)
    {

    }

    /// <summary>
    /// Uses the story action risk as an indicator for how dangerous this location is
    /// </summary>
    /// <returns>The chance.</returns>
    public float BaseRiskChance()
    {
        // The story fetched here is destroyed once its risk is read; a missing story logs an error
        // and gives zero risk.
        GDStory story = MF.Core.GM.DB.GetInstanceOf<GDStory>(StoryId);
        if(story == null)
        {
            Debug.LogError(this + " :: Error Getting Story Risk Chance. Story '" + StoryId + "' doesn't exist.");
            return 0;
        }
        float riskChance = story.BaseActionRisk();

        story.Destroy();
        story = null;
        return riskChance;
    }

    /// <summary>
    /// Collects each distinct job role named by a job-type requirement, first from every node's
    /// action choices and then from its action, in the order first met. Unknown role ids are
    /// skipped, and a missing story yields an empty list.
    /// </summary>
    public List<GDJobRole> RecommendedJobRoles()
    {
        List<GDJobRole> jobsUsed = new List<GDJobRole>();
        GDStory story = MF.Core.GM.DB.GetInstanceOf<GDStory>(StoryId);

        if(story == null)
        {
            Debug.LogError(this + " :: Error Getting Story Job Roles. Story '" + StoryId + "' doesn't exist.");

            return jobsUsed;
        }

        foreach(CStoryNode node in story.Nodes)
        {
            // are any possible choices based on jobs?
            foreach(StoryActionChoice storyChoice in node.ActionChoices)
            {
                if(storyChoice.Requirement != null && storyChoice.Requirement.TargetType == Enums.EStoryActionReqType.Job)
                {
                    GDJobRole role = MF.Core.GM.DB.FindDataByType<GDJobRole>(storyChoice.Requirement.TargetId, false);
                    if(role != null && !jobsUsed.Contains(role))
                    {
                        jobsUsed.Add(role);
                    }
                }
            }

            // is the action requirement based on jobs?
            if(node.Action != null)
            {
                foreach(var requirement in node.Action.Requirements)
                {
                    if(requirement.TargetType == Enums.EStoryActionReqType.Job)
                    {
                        GDJobRole role = MF.Core.GM.DB.FindDataByType<GDJobRole>(requirement.TargetId, false);
                        if (role != null && !jobsUsed.Contains(role))
                        {
                            jobsUsed.Add(role);
                        }
                    }
                }   
            }
        }

        // Reached only when the story was found, so the early return above has nothing to destroy.
        story.Destroy();
        story = null;
        return jobsUsed;
    }
}
