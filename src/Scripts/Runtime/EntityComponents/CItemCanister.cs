using System.Collections.Generic;
using System.Collections;
using System.Xml;
using UnityEngine;

/** A specialized entity component that can manage spawning items upon entity destruction depending
 * on what the type of item is used. This cannot be disabled or turned off, it should always trigger
 * loot regardless if the entity was destroyed by another entity or manually removed by the player.
 */
public class CItemCanister : EntityComponent
{
    /// Loot table reference name.
    private string _lootTable;

    /// Has this canasiter already been opened?
    private bool _opened;

    /// :: Events ::
    public System.Action<CItemCanister> CBOpened;

    public CItemCanister() {
    }

    public override string SectionUIClass {
        get {
            return "UISectionItemCanister";
        }
    }

    public override string SectionUIHeaderStrID {
        get {
            return "uisecheader.itemcanister";
        }
    }

    /** From MonoBehaviour. Called when this entity component becomes attached to a game entity. **/
    public override void OnAddedToEntity() {
        base.OnAddedToEntity();
        // Paired with the unsubscribe in OnRemovedFromEntity, so the camera manager stops calling
        // into a detached component.
        MF.Core.GM.CameraMgr.CBModeChanged += OnCameraModeChanged;
    }

    /** From MonoBehaviour.  Called when this entity component becomes removed from
     * a game entity. */
    public override void OnRemovedFromEntity(GameData OldParent) {
        base.OnRemovedFromEntity(OldParent);
        MF.Core.GM.CameraMgr.CBModeChanged -= OnCameraModeChanged;
        // Drops every subscriber, so a reattached component starts with no listeners.
        CBOpened = null;
    }

    /** Called from a parent entity when it makes a draw call on an entity gameobject. */
    private void OnParentUpdateVisuals(GameEntity obj) {
        if(ParentAsEntity == null || ParentAsEntity.PrimaryCell == null) {
            return;
        }

        // Visuals are layered, only show if we are the base layer.
        if(ParentAsEntity.PrimaryCell.GetCellLayer(Enums.ECellLayer.Structure).EntityCount < 2) {
            ParentAsEntity.GameObjectComp.SetActive(true);
        }
        else {
            ParentAsEntity.GameObjectComp.SetActive(false);
        }
    }

    /** Callback from Camera manager when a camera mode is triggered. */
    private void OnCameraModeChanged(CameraManager camMgr, CameraManager.CameraMode mode) {
        // Only display decon visuals in the main world. Not in the prestige mode.
        if(MF.Core.GM.Mode != GameMode.GameWorld) {
            return;
        }

        // Canisters alone in their cell are always visible.
        if(ParentAsEntity == null || ParentAsEntity.PrimaryCell == null || ParentAsEntity.PrimaryCell.GetCellLayer(Enums.ECellLayer.Structure).EntityCount < 2) {
            ParentAsEntity.GameObjectComp.SetActive(true);
            return;
        }

        // Item canisters should not be visible for special system overlays.
        if(mode == CameraManager.CameraMode.Power || mode == CameraManager.CameraMode.Water) {
            ParentAsEntity.GameObjectComp.SetActive(false);
        }
        else {
            ParentAsEntity.GameObjectComp.SetActive(true);
        }
    }

    /** This is a public method that needs to be called before triggering the entities destruction to
     * actually spawn the loot. */
    public void OpenContainer() {
        if(_opened) {
            return; // Only open once.
        }

        // Set before the routine starts, so a second call during the delay or the open animation
        // returns early and the loot is rolled only once.
        _opened = true;
        new YieldRoutine(this.OpenContainerRoutine());
    }

    private IEnumerator OpenContainerRoutine() {
        yield return new YTWaitForSeconds(0.1f);

        // Trigger an ambient visual effect.
        GameEntity visEffect = MF.Core.GM.GameDataDB.GetInstanceOf("pfx_canisteropen") as GameEntity;
        if(visEffect != null) {
            visEffect.PlaceEntity(ParentAsEntity.PrimaryCell);
        }

        // Play an open animation before spawning the loot, then destroying the canister.
        yield return new YTPlayAndWaitAnimation(ParentAsEntity, "ItemCrateOpen");

        // The cell and entity are read before Destroy, so the drop location and the display name
        // stay available to HandleLoot and the loot window.
        Cell dropCell = ParentAsEntity.PrimaryCell;
        GameEntity parentEntity = ParentAsEntity;
        ParentAsEntity.Destroy();

        // Loot is rolled and dropped only after the canister has been destroyed.
        HandleLoot(dropCell, parentEntity);

        // Fire events.
        if(CBOpened != null) {
            // Fires last, so listeners run after the canister is gone and its loot has been
            // placed.
            CBOpened(this);
        }
    }

    private void HandleLoot(Cell dropCell, GameEntity parent) {
        GDLootTable lootTable = MF.Core.GM.GameDataDB.FindDataByType<GDLootTable>(_lootTable, false) as GDLootTable;
        if(lootTable != null) {
            // Rolled once. The same dictionary feeds both the summary window and ApplyResult, so
            // the window lists exactly what drops.
            Dictionary<GameData, int> rolledItems = lootTable.Result(1);

            // Spawn a UI Window with a summary of the loot.
            GameObject winObj = MF.Core.GM.UIMgr.SpawnWindow("ui_wincanistercontents");
            UIWinCanisterContents win = winObj.GetComponent<UIWinCanisterContents>();
            win.Show();
            win.SetContents(parent.DisplayName, rolledItems);

            // Drop loot on the map based on the loot table.
            lootTable.ApplyResult(rolledItems, dropCell);

        }
        else {
            // With no matching table nothing drops and no window opens, but the canister has
            // already been destroyed.
            Debug.LogError(this + " :: Error Spawning Loot. Loot Table('" + _lootTable + "') not found!");
        }
    }

    public override bool SetFromXml(XmlElement element) {
        if(!base.SetFromXml(element)) {
            return false;
        }

        // The return value is ignored. A missing loot_table element leaves _lootTable unset, and
        // that is only reported when the canister is opened.
        XmlUtil.XmlNodeStringValue(element, "loot_table", out _lootTable);

        return true;
    }
}
