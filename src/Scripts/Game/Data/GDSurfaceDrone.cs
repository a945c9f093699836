/*
 * Surface vehicle data that can build a list of allowed planning actions from the "allow_actions"
 * property and give it to its planning agent.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class GDSurfaceDrone : GDVehicle
{
    private CGOAPAgent _goapAgent;
    private CGOAPMemory _goapMemory;

    public override void OnCreated()
    {
        base.OnCreated();
    }

    private void InitAllowableActions()
    {
        List<GDGOAPAction> allowActions = new List<GDGOAPAction>();
        string allowActProp = GetPropertyValue<string>("allow_actions");
        if (!string.IsNullOrEmpty(allowActProp))
        {
            // Whitespace is removed before splitting. Example: "a / b" becomes "a/b", which gives
            // the names "a" and "b".
            allowActProp = Regex.Replace(allowActProp, @"\s+", string.Empty);
            string[] actions = allowActProp.Split('/');
            foreach (string actTypeName in actions)
            {
                // Names that do not produce a GDGOAPAction are skipped without error.
                GDGOAPAction instance = Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf(actTypeName) as GDGOAPAction;
                if (instance != null)
                {
                    allowActions.Add(instance);
                }
            }
        }

        // A missing or empty property gives the agent an empty list.
        _goapAgent.SetAllowableActions(allowActions);
    }
}
