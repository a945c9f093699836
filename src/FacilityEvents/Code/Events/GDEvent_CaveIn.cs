/*
 * Game event that drops random terrain tiles onto an explored cell far from any ceiling support,
 * spreads more tiles to its neighbours and damages everything nearby. RunValidation collects
 * explored cells without a support into _checkCells. OnEventStarted then starts a YieldRoutine
 * that searches those cells across frames, spawns tiles and particle effects, and calls
 * FinishEvent. _caveInCell is shared by the routine and OnEventFinished, which clears it for the
 * next run.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static MF.Core.GM;

public class GDEvent_CaveIn : GDGameEvent
{
    private Cell _caveInCell;
    private GDLootTable _spawnTilesLootTable;
    private int numTilesToCheck = 100;
    /// <summary>
    /// Radius passed to WorldMgr.CellsInRange; a support anywhere within it rules a candidate cell
    /// out.
    /// </summary>
    private int caveInRange = 5;
    private Cell[] _checkCells;

    public GDEvent_CaveIn() : base()
    {
        // Weights add up to 100, so they read as percentage shares: dirt 77, stone 15, sand 5 and
        // each ore 1.
        _spawnTilesLootTable = new GDLootTable();
        _spawnTilesLootTable.AddLootItem(new GDLootTable.LootItem("cs_dirt", 77f, 1));
        _spawnTilesLootTable.AddLootItem(new GDLootTable.LootItem("cs_stone", 15f, 1));
        _spawnTilesLootTable.AddLootItem(new GDLootTable.LootItem("cs_sand", 5f, 1));
        _spawnTilesLootTable.AddLootItem(new GDLootTable.LootItem("cs_ironore", 1f, 1));
        _spawnTilesLootTable.AddLootItem(new GDLootTable.LootItem("cs_coalore", 1f, 1));
        _spawnTilesLootTable.AddLootItem(new GDLootTable.LootItem("cs_copperore", 1f, 1));
    }

    public override bool RunValidation()
    {
        // At this stage a cell only has to be explored and hold no ceiling support itself;
        // supports in the surrounding range are checked later in the routine.
        _checkCells = WorldMgr.GetFacility().CellsFlat.Where(c => (WorldMgr.IsExploredCell(c) && !CellHasStructureSupport(c))).ToArray();
        if (_checkCells is null || _checkCells.Length == 0)
        {
            return false;
        }

        return true;
    }

    YieldRoutine _caveInRoutine;

    public override void OnEventStarted()
    {
        base.OnEventStarted();
        // Covers a start with no candidate cells, such as when RunValidation failed or was
        // skipped; it logs the problem and returns without starting the routine.
        if (_checkCells is null || _checkCells.Length == 0)
        {
            UnityEngine.Debug.LogError(this + " :: Event Started, but there are no cells to check for cave in");
            return;
        }

        _caveInRoutine = new YieldRoutine(CaveInUpdateRoutine());
    }

    private IEnumerator CaveInUpdateRoutine()
    {
        // Randomly check cells until we find one...
        _checkCells.Shuffle();
        for (int i = 0; i < _checkCells.Length; i++)
        {
            // A candidate is accepted only if no cell within caveInRange holds a support. The loop
            // yields a frame after each rejected candidate, which spreads the search over several
            // frames.
            List<Cell> rangeCells = WorldMgr.CellsInRange(_checkCells[i].WorldPosition, caveInRange, false);
            bool validCaveInCell = true;
            foreach (Cell c in rangeCells)
            {
                if (CellHasStructureSupport(c))
                {
                    validCaveInCell = false;
                    break;
                }
            }

            if (validCaveInCell)
            {
                _caveInCell = _checkCells[i];
                break;
            }

            yield return null;
        }

        // we found a valid cell to cave in
        if (_caveInCell is object)
        {
            // Cave me in, cap'n!
            var tileResult = _spawnTilesLootTable.Result(1f);
            // The first key of Result(1f) names the tile to spawn. caveInEntity is captured so the
            // notification callback can move the camera to it later.
            GameEntity caveInEntity = _caveInCell.SpawnEntity(tileResult.First().Key.Name, false);
            _caveInCell.SpawnEntity("pfx_cavein", true);

            _caveInCell.UpdateVisuals(false, false, null);

            // post notice that jumps the camera to the cave-in
            UIMgr.PushNotification("notice_event_cavein", (data, button) =>
            {
                if (caveInEntity is object)
                {
                    CameraMgr.FacilityCamController.SetPosition(caveInEntity.Transform.Position);
                }
            });

            // Each neighbour is handled after a random wait of 0.5 to 1.4 seconds, so the collapse
            // spreads over time. Missing or supported cells are skipped, and the rest fill with a
            // 50 percent chance.
            foreach (Cell c in _caveInCell.Neighbors)
            {
                yield return new YTWaitForSeconds(Random.Range(0.5f, 1.4f));
                if (c == null || CellHasStructureSupport(c))
                {
                    continue;
                }

                if (NumUtil.RandomChanceTriggerPercent(50f))
                {
                    tileResult = _spawnTilesLootTable.Result(1f);
                    c.SpawnEntity(tileResult.First().Key.Name, false);
                    c.SpawnEntity("pfx_cavein", true);

                    _caveInCell.UpdateVisuals(false, false, null);
                }
            }

            // damage everything near the cave-in
            WorldMgr.DamageInRadius(_caveInCell.WorldPosition, 3, 50f);
        }

        // This is reached both after a cave-in and when no candidate passed the range check, so
        // the event finishes once the routine has started.
        FinishEvent();
    }

    public override void OnEventFinished()
    {
        base.OnEventFinished();
        // The routine caves in only when _caveInCell is set. Clearing it here keeps a later run of
        // this instance from reusing the previous cell if its own search finds nothing.
        _caveInCell = null;
    }

    private bool CellHasStructureSupport(Cell c)
    {
        // A cell counts as supported when any entity on its structure layer has the
        // tg_ceiling_support tag; a null or empty layer means no support.
        List<GameEntity> cSupports = c.GetCellLayer(Enums.ECellLayer.Structure).Entities;
        if (cSupports is null || cSupports.Count == 0)
        {
            return false;
        }

        foreach (GameEntity e in cSupports)
        {
            if (e.HasTag("tg_ceiling_support"))
            {
                return true;
            }
        }

        return false;
    }
}
