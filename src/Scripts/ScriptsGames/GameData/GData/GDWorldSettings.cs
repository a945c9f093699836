/*
 * Holds world setup values: the generator name, the capsule and robot counts, a job-role flag and
 * a research cap. The constructor fills defaults, and OnLoaded then reads each value from its
 * property when present. When a property is missing, WorldGenerator keeps its constructor value,
 * while every other value is set to a fallback written in OnLoaded.
 */
using System.Collections.Generic;

using MF.Core;

public class GDWorldSettings : GameData
{
    private Dictionary<string, int> _startMissingColonists;
    private Inventory _startInventory;


    public GDWorldSettings()
        : base()
    {
        // Defaults in effect until OnLoaded runs.
        WorldGenerator = "worldgen_ruins";
        NumStartingCapsules = 3;
        NumStartingRobots = 1;
        NumMissingCapsules = 4;
        NumMissingRobots = 3;
        LimitJobRolesFromAttributes = false;
        StartingResearchCap = 300;
    }

    public string WorldGenerator { get; private set; }
    public int NumStartingCapsules { get; private set; }
    public int NumStartingRobots { get; private set; }
    public int NumMissingCapsules { get; private set; }
    public int NumMissingRobots { get; private set; }
    public bool LimitJobRolesFromAttributes { get; private set; }
    public int StartingResearchCap { get; private set; }

    /// <summary>
    /// Each missing property gets its own fallback. For example, without research_cap the cap
    /// becomes 250 rather than the constructor's 300, and without num_starting_capules the count
    /// becomes 0.
    /// </summary>
    public override void OnLoaded()
    {
        base.OnLoaded();
        if (HasPropertyValue("world_generator"))
        {
            WorldGenerator = this.GetPropertyValue<string>("world_generator");
        }

        if (HasPropertyValue("num_starting_capules"))
        {
            NumStartingCapsules = this.GetPropertyValue<int>("num_starting_capules");
        }
        else
        {
            NumStartingCapsules = 0;
        }

        if (HasPropertyValue("num_starting_robots"))
        {
            NumStartingRobots = this.GetPropertyValue<int>("num_starting_robots");
        }
        else
        {
            NumStartingRobots = 1;
        }


        if (HasPropertyValue("num_missing_capsules"))
        {
            NumMissingCapsules = this.GetPropertyValue<int>("num_missing_capsules");
        }
        else
        {
            NumMissingCapsules = 2;
        }

        if (HasPropertyValue("num_missing_robots"))
        {
            NumMissingRobots = this.GetPropertyValue<int>("num_missing_robots");
        }
        else
        {
            NumMissingRobots = 0;
        }

        if (HasPropertyValue("limit_job_roles_from_attributes"))
        {
            LimitJobRolesFromAttributes = this.GetPropertyValue<bool>("limit_job_roles_from_attributes");
        }
        else
        {
            LimitJobRolesFromAttributes = false;
        }

        if (HasPropertyValue("research_cap"))
        {
            StartingResearchCap = this.GetPropertyValue<int>("research_cap");
        }
        else
        {
            StartingResearchCap = 250;
        }
    }

    public Inventory StartInventory
    {
        get { return _startInventory; }
    }

    /// <summary>
    /// Returns the stored dictionary itself, so changes made by a caller are seen by every other
    /// holder.
    /// </summary>
    public Dictionary<string, int> MissingColonists
    {
        get { return _startMissingColonists; }
    }
}
