/*
 * Surface unit type with only an empty constructor and no behaviour of its own.
 */
using UnityEngine;
using MF;

public class ESurfaceResourceDrone : ESurfaceUnit
{

    #region  Construction 
    public ESurfaceResourceDrone() {}
    #endregion 
}
