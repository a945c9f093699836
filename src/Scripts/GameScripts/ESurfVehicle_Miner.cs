/*
 * Surface vehicle that, when created, looks up its mine-action component and keeps it in
 * _mineAction.
 */
using UnityEngine;
using MF;

public class ESurfVehicle_Miner : ESurfaceVehicle 
{
    #region  Fields 
    private CVehicleActionMine      _mineAction; 
    
    #endregion 


    #region  Component Hooks 
    public override void OnCreated()
    {
        base.OnCreated();
        _mineAction = FindComponent<CVehicleActionMine>();
    }
    #endregion 
}
