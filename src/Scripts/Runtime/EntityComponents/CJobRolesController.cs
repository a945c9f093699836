using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/** Type of component that manages a entity data object specifically of type Colonist. It controls job
 * profession levels and the experience the entity has specifically for jobs it is assigned to have. */
public class CJobRolesController : EntityComponent
{
    /** How experienced the colonist is in each profession */
    private Dictionary<string /*jobid*/, float /*level*/> _jobRoleLevels;

    /** How much experience a colonist has in a given job role. */
    private Dictionary<string /*jobid*/, float /*experience*/> _jobRoleExperience;

    /** Job roles are ranked on a priority scale between 1 and 10, with 1 the highest priority.
     * These jobs will be preferred when the colonist needs to do something close to these jobs preferentially. */
    private Dictionary<string /*jobid*/, int /*priority level*/> _jobRolePriorities;

    /** List of job roles this specific colonist is qualified and allowed to hold. */
    private List<GDJobRole> _allowedRoles;

    /** Job roles is a list of ranked job roles. Index 0 is the primary job role, which the
     * colonist can most freely, efficiently do. Index 1 is a secondary job role that a colonist
     * can have, where efficiency is reduced. Index 2 is a tertiary job which is even less efficient.
     * NOTE :: Each index can contain NULL if the slot is not used.*/
    private GDJobRole[] _assignedJobRoles;

    /// Events ///
    /** Callback when the job roles changed in anyway (indexes swapped, new job, job removed) */
    public System.Action<CJobRolesController> CBJobRolesChanged;

    /** A new job was assigned to this colonist. Remember, jobs can only ever be hired from the list of
     * job roles in the AllowedJobs list. */
    public System.Action<CJobRolesController,GDJobRole> CBJobRoleAdded;

    /** A job was removed from this colonist. */
    public System.Action<CJobRolesController,GDJobRole> CBJobRoleRemoved;

    /** Callback when this colonist levels up in a job role. */
    public System.Action<CJobRolesController,string,int> CBJobRoleLevelUp;

    /** Callback when a job role has experience added to it. */
    public System.Action<CJobRolesController,GDJobRole,float> CBJobRoleExperienceChange;
    
    public override string SectionUIClass {
        get {
            return "UISectionColonistJobs";
        }
    }

    public override string SectionUIHeaderStrID {
        get {
            return "uisecheader.cjobs";
        }
    }

    public override string SectionGuideTopicID {
        get {
            return "guidetopic_jobroles";
        }
    }

    /** Should be called from an EntityComponent when now it is attached to a new
     * parent game data object. */
    public override void OnAddedToEntity() {
        base.OnAddedToEntity();

        // Any non-colonist parent detaches this component at once, and its collections stay null.
        if(!(_parent is GDColonist)) {
            // This component only works with colonists.
            _parent.RemoveComponent(this);
            return;
        }

        GDColonist colonistData = Parent as GDColonist;

        _jobRoleLevels = new Dictionary<string, float>();
        _jobRoleExperience = new Dictionary<string, float>();
        _jobRolePriorities = new Dictionary<string, int>();
        _allowedRoles = new List<GDJobRole>();
        // Three ranked slots: primary, secondary, tertiary. Any slot may be null.
        _assignedJobRoles = new GDJobRole[3];

        // Create all jobs, starting at level 1, with no experience, and medium priority by default.
        List<GameData> allJobRoles = MF.Core.GM.GameDataDB.GetAllOfType(typeof(GDJobRole));
        foreach(GameData jobRole in allJobRoles) {

            // Is this job prohibited from the colonist?
            if(colonistData.AllowedJobs.Count == 0 || colonistData.AllowedJobs.Contains(jobRole.Name)) {
                _jobRoleLevels.Add(jobRole.Name, 1f);
                _jobRoleExperience.Add(jobRole.Name, 0);
                // 5 is a middle value on the 1 (highest) to 10 (lowest) scale.
                _jobRolePriorities.Add(jobRole.Name, 5);
                _allowedRoles.Add(jobRole as GDJobRole);
            }
        }
    }

    public override void OnRemovedFromEntity(GameData OldParent) {
        base.OnRemovedFromEntity(OldParent);
        CBJobRolesChanged = null;
        CBJobRoleAdded = null;
        CBJobRoleRemoved = null;
        CBJobRoleLevelUp = null;

        _allowedRoles.Clear();
        _allowedRoles = null;
        _assignedJobRoles = null;

        _jobRoleLevels.Clear();
        _jobRoleLevels = null;

        _jobRoleExperience.Clear();
        _jobRoleExperience = null;

        _jobRolePriorities.Clear();
        _jobRolePriorities = null;
    }

    /// Gets whichever job role contains the specified action. NULL if none exist.
    public GDJobRole GetJobRoleWithAction(string actionName)
    {
        // Slots are searched from primary down, so if several assigned roles hold the action, the
        // highest-ranked slot wins.
        foreach(GDJobRole jobRole in _assignedJobRoles)
        {
            if(jobRole == null)
            {
                continue;
            }
    
            if(jobRole.Actions.Contains(actionName))
            {
                return jobRole;
            }
        }
    
        // Job Not Found.
        return null;
    }

    /** Does the colonist current have the specified job role assigned to it? */
    public bool HasJobRole(string jobRoleId) {
        // Find currently assigned job roles.
        foreach(GDJobRole jobRole in _assignedJobRoles) {
            if(jobRole == null) {
                continue;
            }

            if(jobRole.Name == jobRoleId) {
                return true;
            }
        }

        return false;
    }

    /// Gets the priority for the job role attached to an action, and where it ranks.
    public int GetJobRoleActionPriority(string actionID)
    {
        GDJobRole jr = GetJobRoleWithAction(actionID);
        if(jr == null)
        {
            return 0;
        }

        // Currently what position this job is ranked.
        for(int i = 0; i < _assignedJobRoles.Length; ++i)
        {
            GDJobRole arrJr = _assignedJobRoles[i];
            if(arrJr == null)
            {
                continue;
            }

            if(arrJr.Name == jr.Name)
            {
                // Returns the slot index 0..2. Slot 0 gives 0, and so does finding no assigned
                // role with the action.
                return i;
            }
        }

        // No priority.
        return 0;
    }

    /// Returns 0 if no job with the specified job id found.
    public int GetJobRolePriority(string jobRoleID)
    {
        // Valid priorities are 1..10, so 0 marks an unknown job role.
        if(!_jobRolePriorities.ContainsKey(jobRoleID))
        {
            return 0;
        }

        return _jobRolePriorities[jobRoleID];
    }

    /// Returns the new priority level.
    public int IncreaseJobPriority(string jobRoleID)
    {
        if(!_jobRolePriorities.ContainsKey(jobRoleID))
        {
            return 0;
        }

        int newValue = _jobRolePriorities[jobRoleID];
        // Raising priority lowers the number, since 1 is highest. E.g. 5 becomes 4, and 1 stays 1.
        newValue--;
        if(newValue < 1)
        {
            newValue = 1;
        }

        _jobRolePriorities[jobRoleID] = newValue;
        return newValue;
    }

    /// Returns the new priority level.
    public int DecreaseJobPriority(string jobRoleID)
    {
        if(!_jobRolePriorities.ContainsKey(jobRoleID))
        {
            return 0;
        }

        int newValue = _jobRolePriorities[jobRoleID];
        // Lowering priority raises the number, capped at 10.
        newValue++;
        if (newValue > 10)
        {
            newValue = 10;
        }

        _jobRolePriorities[jobRoleID] = newValue;
        return newValue;
    }

    /// Set job priority directly.
    public void SetJobPriority(string jobRoleID, int priority)
    {
        if (!_jobRolePriorities.ContainsKey(jobRoleID))
        {
            return;
        }

        // Unknown ids are ignored. Known ids are clamped to 1..10.
        _jobRolePriorities[jobRoleID] = Mathf.Clamp(priority,1,10);
    }

    /** Should be called from GOAPPlanner or anything that performs with a GDGOAPAction. This method triggers this colonist component
     * to add experience to a given job role based on the colonists current level in that job and the experience gain defined from
     * the specified job role. */
    public void ApplyActionPerformExperience(string actionName, float LevelCap,float multiplier = 1.0f) {
        GDJobRole jobRole = GetJobRoleWithAction(actionName);
        if(jobRole == null) {
            return;
        }

        // Do not continue to level if already beyond the base limit.
        if(_jobRoleLevels[jobRole.Name] >= LevelCap) {
            return;
        }

        // Get colonist smarts.
        float smartsXPMultiplier = 0;
        GDColonist colonist = _parent as GDColonist;
        if (colonist != null && colonist.Smarts != null) {
            // Smarts adds 10% XP per point. E.g. Smarts 5, BaseXPGain 10, multiplier 1 gives 10 +
            // 10*0.5 = 15 XP.
            smartsXPMultiplier = colonist.Smarts.Current * 0.1f; 
        }

        // NOTE :: Very simple linear progression for now.
        float xpGain = jobRole.BaseXPGain * multiplier;
        _jobRoleExperience[jobRole.Name] += xpGain + xpGain * smartsXPMultiplier; // add xp with multiplier for smarts

        UpdateProfessionLevel(jobRole.Name,LevelCap);

        if(CBJobRoleExperienceChange != null) {
            // The third argument is the new level, not the XP gained.
            CBJobRoleExperienceChange(this, jobRole, _jobRoleLevels[jobRole.Name]);
        }
    }

    /// Does This specific action have a chance to fail? Will apply extra XP if failing.
    public Enums.EActionSuccessResult ActionSuccessResult(string actionName) {
        GDJobRole jobRole = GetJobRoleWithAction(actionName);
        GDGOAPAction action = MF.Core.GM.DB.FindDataByType<GDGOAPAction>(actionName, false);

        if(jobRole == null || action == null) {
            return Enums.EActionSuccessResult.Success; // this action currently does not have a success result applied.
        }
        
        // The success chance can still fluctuate with the efficiency of the room the colonist works in.
        float success = jobRole.SuccessChance(this);
        if(action.UseRoomEfficiency) {
            GDColonist colonist = _parent as GDColonist;
            if(colonist != null && colonist.ColonistEntity != null) {
                GDRoom room = MF.Core.GM.RoomMgr.GetRoomAtCell(colonist.ColonistEntity.PrimaryCell);
                if(room != null) {
                    // Mathf.Lerp clamps its t to 0..1, so the room bonus is 0..0.2. Efficiency 10
                    // gives log10(10.01)*0.95 ≈ 0.95, about +0.19. Efficiency below about 0.99
                    // gives no bonus.
                    success += Mathf.Lerp(0f, 0.2f, Mathf.Log10(room.Efficiency + 0.01f) * 0.95f);
                    // The role's MinSuccessChance is a floor, then the result is clamped to 0..1.
                    success = Mathf.Clamp01(Mathf.Max(jobRole.MinSuccessChance, success));
                }
                else {
                    // Working outside of a room is penalized.
                    success -= 0.1f;
                    success = Mathf.Clamp01(Mathf.Max(jobRole.MinSuccessChance, success));
                }
            }
        }

        // Fails with probability 1 - success. A critical fail is rolled separately only after a
        // failure, so its overall chance is (1 - success) * CriticalFailChance.
        if(success < Random.value) {
            // Should a critical fail be triggered instead?
            if(Random.value <= jobRole.CriticalFailChance(this)) {
                return Enums.EActionSuccessResult.CriticalFail;
            }
            else {
                return Enums.EActionSuccessResult.Fail;
            }
        }

        return Enums.EActionSuccessResult.Success;
    }

    /** Set experience directly to given job role.*/
    public void SetProfessionExperience(string JobRoleID, float experience) {
        if(!_jobRoleExperience.ContainsKey(JobRoleID)) {
            return;
        }

        _jobRoleExperience[JobRoleID] = experience;
        // Direct sets use a fixed cap of 10 rather than a caller-supplied cap.
        UpdateProfessionLevel(JobRoleID, 10f);
    }

    /** Give the specified job role just enough experience to reach the next level.*/
    public void AddJobRoleLevel(string JobRoleID) {
        // Adds exactly the gap to the next whole level. E.g. from level 1 with 0 XP this adds
        // (1/0.12)^2 ≈ 69.4.
        float targetExp = ExperienceToNextLevel(JobRoleID);
        SetProfessionExperience(JobRoleID, _jobRoleExperience[JobRoleID] + targetExp);

        if(CBJobRoleExperienceChange != null) {
            GDJobRole jr = MF.Core.GM.GameDataDB.FindDataByType<GDJobRole>(JobRoleID, false) as GDJobRole;
            // The role is fetched by id from the database and assumed to exist.
            CBJobRoleExperienceChange(this, jr, _jobRoleLevels[jr.Name]);
        }
    }

    /// Directly manipulate what job level this job role is at
    public void SetJobRole(string jobRoleID, int targetLevel)
    {
        // Current
        int currentLevel = (int)JobRoleLevel(jobRoleID);
        if(currentLevel == targetLevel)
        {
            return;
        }

        // Going up.
        if(currentLevel < targetLevel)
        {
            for(int level = currentLevel; level < targetLevel; ++level)
            {
                AddJobRoleLevel(jobRoleID);
            }
        }
        else
        {
            // Going down.
            for(int level = currentLevel; level > targetLevel; --level)
            {
                DecreaseJobRoleLevel(jobRoleID);
            }
        }
    }

    /** Reduce exp, level one time*/
    public void DecreaseJobRoleLevel(string JobRoleID) {
        // Rounds before subtracting: 2.4 goes to 1 and 2.6 goes to 2. XP is then set to exactly
        // that level's threshold. At level 1 nothing changes.
        float targetLevel = Mathf.Round(_jobRoleLevels[JobRoleID]) - 1;
        if(targetLevel >= 1) { // 1 is the min level
            SetProfessionExperience(JobRoleID, ExperienceAtLevel(targetLevel));

            if(CBJobRoleExperienceChange != null) {
                GDJobRole jr = MF.Core.GM.GameDataDB.FindDataByType<GDJobRole>(JobRoleID, false) as GDJobRole;
                CBJobRoleExperienceChange(this, jr, _jobRoleLevels[jr.Name]);
            }
        }
    }

    /** Private job role manipulation methods. Should only be accessed via the SetProfessionExperience, AddProfessionExperience, or AddProfessionLevel. */
    private void UpdateProfessionLevel(string JobRoleID, float LevelCap) {
        float prevLevel = _jobRoleLevels[JobRoleID];

        // Level = 1 + 0.12*sqrt(XP), capped. E.g. 100 XP gives 1 + 0.12*10 = 2.2.
        float newLevel = Mathf.Min(LevelCap, 1f + 0.12f * Mathf.Sqrt(_jobRoleExperience[JobRoleID]));
        _jobRoleLevels[JobRoleID] = newLevel;
        if (newLevel < 1)
        {
            newLevel = 1;                                   // Set to 1 incase accidentally went negative.
        }

        // Cannot level up when not playing ( like in colonist overview ).
        if(MF.Core.GM.Mode == GameMode.GameWorld && Mathf.FloorToInt(prevLevel) < Mathf.FloorToInt(newLevel) && CBJobRoleLevelUp != null) {
            CBJobRoleLevelUp(this, JobRoleID, Mathf.FloorToInt(newLevel));
        }
    }

    /** Experience formula for calculating XP. */
    public float ExperienceAtLevel(float level) {
        // Level = 1 + 0.12 * Sqrt(experience)
        return Mathf.Pow(((level - 1f) / 0.12f), 2);
    }

    /** Calculates how much experience is needed to level up the given job role, rounded up. Used mainly for the Colonist profession UI section in game. */
    public float ExperienceToNextLevel(string JobRoleID) {
        float curExperience = _jobRoleExperience[JobRoleID];
        float curLevel = _jobRoleLevels[JobRoleID];
        // The target is the next whole level. E.g. level 2.2 with 100 XP needs (2/0.12)^2 ≈ 277.8,
        // so 177.8 more.
        float nextLevel = (Mathf.Floor(curLevel) + 1);
        float nextExperience = ExperienceAtLevel(nextLevel);
        float diff = nextExperience - curExperience;

        return diff;
    }

    /** Get dictionary of job roles and respected experience */
    public Dictionary<string, float> JobRoleExperience {
        get {
            return _jobRoleExperience;
        }
    }

    /** Get dictionary of job roles and respected levels */
    public Dictionary<string, float> JobRoleLevels {
        get {
            return _jobRoleLevels;
        }
    }

    /** Get the list of all allowed job roles this colonist is allowed to hold. */
    public List<GDJobRole> AllowedJobRoles {
        get {
            return _allowedRoles;
        }
    }

    /** Public method to determine if a job role is available to the colonist
    * for assignment. */
    public bool IsJobRoleAllowed(string jobRoleId) {
        // Matches on role name against the allowed list.
        return _allowedRoles.Select(jr => jr.Name).Contains(jobRoleId);
    }

    /** Get the list of all assigned job roles. */
    public GDJobRole[] AssignedJobRoles {
        get {
            return _assignedJobRoles;
        }
    }

    /** Finds a job role by id and assigns it at the provided index. */
    public void SetAssignedJobRole(string jobRoleId, int index)
    {
        GDJobRole jr = MF.Core.GM.GameDataDB.FindDataByType<GDJobRole>(jobRoleId, false);
        SetAssignedJobRole(jr, index);
    }

    public void SetAssignedJobRole(GDJobRole jr, int index) {
        // Out-of-range indices are ignored with no events.
        if(index < 0 || index >= _assignedJobRoles.Length) {
            return;
        }

        // Swap slots if it's already assigned here.
        for(int i = 0; i < _assignedJobRoles.Length; ++i) {
            GDJobRole prevJr = _assignedJobRoles[i];
            if(i == index || prevJr == null || prevJr != jr) {
                continue;
            }

            // Swap with existing data
            _assignedJobRoles[i] = _assignedJobRoles[index];
        }

        _assignedJobRoles[index] = jr;
        // The central colonist manager is notified before local subscribers. A null jr still
        // clears the slot and notifies.
        MF.Core.GM.ColonistMgr.ColonistJobRoleChanged(Parent as GDColonist, jr); // Trigger centralized event.
        if(CBJobRolesChanged != null) {
            CBJobRolesChanged(this);
        }
    }

    // Gets the current job role index for a given job role, will return -1 if not found.
    public int AssignedJobIndex(string jobRoleId)
    {
        for(int i = 0; i < _assignedJobRoles.Length; ++i)
        {
            if(_assignedJobRoles[i] != null && _assignedJobRoles[i].Name == jobRoleId)
            {
                return i;
            }
        }

        return -1;
    }

    /** Find at least one index job role that the colonist can perform.*/
    public bool IsJobRoleActive(string JobRoleID) {
        foreach(GDJobRole jobRole in _assignedJobRoles) {
            if(jobRole != null && jobRole.Name == JobRoleID) {
                return true;
            }
        }

        return false;
    }

    
    /** Get current job role level. */
    public float JobRoleLevel(string JobRoleID) {
        // Unknown roles report the minimum level 1.
        if(_jobRoleLevels.ContainsKey(JobRoleID)) {
            return _jobRoleLevels[JobRoleID];
        }

        // Lowest level as default.
        return 1;
    }

    public float JobRoleLevelProgressPercent(string JobRoleID) {
        float currentLevel = JobRoleLevel(JobRoleID);
        // The fractional part of the level, e.g. 2.35 gives 0.35.
        return currentLevel - (int)currentLevel;
    }

    /** Returns the time an action takes, reduced by the colonist's level in the job role
    * containing that action. Returns the base value if no job role holds the action.*/
    public float ActionTime(string actionName, float baseVal) {
        GDJobRole jobRole = GetJobRoleWithAction(actionName);
        if(jobRole == null) {
            Debug.LogError(this + " :: Error Getting Attribute Bonus. No Job Role Found containing action '" + actionName + "'");
            return baseVal;
        }

        // Each whole level above 1 removes 0.1. E.g. level 3.8 with baseVal 5 gives 5 - 0.2 = 4.8.
        float JobLevel = Mathf.Floor(JobRoleLevel(jobRole.Name));

        return baseVal - (JobLevel - 1) * 0.1f;
    }
}
