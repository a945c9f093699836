/*
 * Takes its display name from the world manager's current facility name.
 */
using UnityEngine;

public class ESurfaceFacility : ESurfaceOutpost
{
    public ESurfaceFacility() : base()
    {
    }

    public override string DisplayName
    {
        get { return Singleton<GameManager>.Instance.WorldMgr.GetFacility().FacilityName; }
    }

}
