/*
 * Runs Lua text through MoonSharp against a few game-state globals. Each call builds a fresh
 * Script and injects the facts table and query functions, so no state carries between calls.
 * RunScript writes every entry of the facts table back into the game facts after a successful run,
 * while ConditionsTrue only evaluates boolean expressions and writes nothing back. Script errors
 * are logged and turned into a false result.
 */
using System;
using MoonSharp.Interpreter;
using UnityEngine;

public class LuaManager : IManager
{
    public LuaManager()
    {
    }
    
    public bool RunScript(string scriptStr)
    {
        // A new Script per call, so globals set by one script are not seen by the next.
        Script script = new Script();
        InjectScript(script);
        try
        {
            script.DoString(scriptStr);
        }
        catch (Exception e)
        {
            Debug.Log(string.Format("{0} :: Exception Occured Running Script '{1}'. Details: {2}", this, scriptStr, e));
            return false;
        }

        // Reached only when DoString did not throw, so a failing script leaves the game facts
        // untouched.
        UpdateFacts(script);
        return true;
    }
    /// <summary>
    /// Each condition is wrapped, e.g. "x &gt; 3" becomes "if x &gt; 3 then return true else return
    /// false end"; the first false or error returns false, and an empty array returns true.
    /// </summary>
    public bool ConditionsTrue(string[] conditions)
    {
        Script script = new Script();
        InjectScript(script);
        foreach(string condition in conditions)
        {
            string scriptStr = "if " + condition + " then return true else return false end";
            DynValue val;
            try
            {
                val = script.DoString(scriptStr);
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("{0} :: Exception Occured Testing Condition '{1}'. Details: {2}", this, scriptStr, e));
                return false;
            }

            if (!val.Boolean) return false;
        }

        return true;       
    }

    /// <summary>
    /// Every function exposed takes one string ID and returns a bool, so scripts can query progress
    /// but not change it through these calls.
    /// </summary>
    private void InjectScript(Script script)
    {
        if (script == null) return;

        // Add the required globally available variables
        script.Globals["facts"] = MF.Core.GM.WorldMgr.GameFacts.FactsDict;
        script.Globals["StoryPlayedBefore"] = (Func<string, bool>)StoryPlayedBefore;
        script.Globals["StoryCompletedBefore"] = (Func<string, bool>)StoryCompletedBefore;
        script.Globals["HasDiscovery"] = (Func<string, bool>)HasDiscovery;
        script.Globals["CompletedDiscoveryGroup"] = (Func<string, bool>)CompletedDiscoveryGroup;
        script.Globals["HasResearched"] = (Func<string, bool>)HasResearched;
    }
    /// <summary>
    /// Every pair in the script's facts table is written back through AddOrUpdateValue, keyed by
    /// the Lua key's string form.
    /// </summary>
    private void UpdateFacts(Script script)
    {
        Table t = script.Globals["facts"] as Table;
        foreach(var pair in t.Pairs)
        {
            string key = pair.Key.String;
            object val = pair.Value.ToObject();

            // Update the given fact
            MF.Core.GM.GameFacts.AddOrUpdateValue(key, val);
        }
    }

    // Script Utility Functions
    #region

    private static bool StoryPlayedBefore(string storyId)
    {
        // The fact ID is the prefix, a dot and the story ID; a missing fact counts as never
        // played, otherwise any count above zero is true.
        string factID = GLookup.FACTID_PREFIX_STORYVISITCOUNT + "." + storyId;
        if (!MF.Core.GM.GameFacts.HasFact(factID)) return false;
        return (MF.Core.GM.GameFacts.GetValue<int>(factID) > 0);
    }
    private static bool StoryCompletedBefore(string storyId)
    {
        string factID = GLookup.FACTID_PREFIX_STORYCOMPLETECOUNT + "." + storyId;
        if (!MF.Core.GM.GameFacts.HasFact(factID)) return false;
        return (MF.Core.GM.GameFacts.GetValue<int>(factID) > 0);
    }
    private static bool HasDiscovery(string discoveryId)
    {
        return MF.Core.GM.DiscoveryMgr.IsFound(discoveryId);
    }
    private static bool CompletedDiscoveryGroup(string discoveryGroupId)
    {
        return MF.Core.GM.DiscoveryMgr.IsDiscoveryGroupComplete(discoveryGroupId);
    }
    private static bool HasResearched(string researchId)
    {
        return MF.Core.GM.ResearchMgr.IsResearchComplete(researchId);
    }

    #endregion
    public void OnGameModeChange(GameMode mode)
    {
    }
    public void Reset()
    {
    }
}
