/*
 * Drives a surface vehicle to explore the planet map. The action is offered only while some tile
 * is unexplored. If the blackboard holds no target tile, the coroutine searches in two stages.
 * First it looks for the nearest scannable biome tile in vision range that the vehicle can path
 * to. If that finds nothing, it picks an unexplored frontier tile near the vehicle that lies
 * closest to the facility. Tested and chosen tiles are highlighted with timed pauses along the
 * way. The vehicle then moves to the chosen tile, and the action completes once path movement
 * finishes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MF.Core;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class GPActionAutoExplore : GDGOAPAction
{
    /// <summary>
    /// Blackboard keys. A target tile stored under the first key makes YieldPerform skip both
    /// searches. A true value under the second key switches ActionDescription to the "plotting"
    /// text.
    /// </summary>
    private const string BB_TARGET_EXPLORE_TILE = "ACTAutoExplore_TargetTile";
    private const string BB_PLOTTING_ROUTE = "ACTAutoExplore_PlottingRoute";

    /// <summary>
    /// Each pair is a fill color at alpha 0.08 and an emission color at full strength. The check
    /// pair marks a tile being tested, and the found pair marks the tile that was chosen.
    /// </summary>
    private static Color checkTileColor = GenUtil.HexStrToColor("004CFF", 0.08f);
    private static Color checkTileEmissionColor = GenUtil.HexStrToColor("00ABFF", 1f);

    private static Color foundTileColor = GenUtil.HexStrToColor("00FF06", 0.08f);
    private static Color foundTileEmissionColor = GenUtil.HexStrToColor("00FF06", 1f);

    public GPActionAutoExplore() : base()
    { }

    public override string ActionDescription()
    {
        // This is the same test that makes CheckProceduralPreconditions refuse the action, so once
        // it fails the description reads as complete.
        if (GM.PlanetMap.TilesList.Where(t => !t.Explored).Count() == 0)
        {
            return "CVehicleAutoExplore.complete.name".Translate();
        }

        if (Agent.Blackboard.Get(BB_PLOTTING_ROUTE) != null)
        {
            bool plotting = (bool)Agent.Blackboard.Get(BB_PLOTTING_ROUTE);
            if (plotting)
            {
                return "CVehicleAutoExplore.plotting.name".Translate();
            }
        }

        return base.ActionDescription();
    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("StayAlive", true);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if (GM.PlanetMap.TilesList.Where(t => !t.Explored).Count() == 0)
        {
            return false;
        }

        return base.CheckProceduralPreconditions(goalState);
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        _settings.UseYieldPerform = true;
        return base.GetSettings(goalState);
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        // A tile already on the blackboard goes straight to the movement step at the end.
        PlanetMapTile targetTile = Agent.Blackboard.Get(BB_TARGET_EXPLORE_TILE) as PlanetMapTile;

        ESurfaceVehicle ve = Agent.Parent as ESurfaceVehicle;
        if (ve == null)
        {
            Debug.Log(this + " :: Agent Parent is null or not a ESurfaceVehicle object");
            AbortAction();
            yield break;
        }

        // Null check on ve
        if (ve == null)
        {
            Debug.Log(this + " :: Vehicle Entity Not Found For Vehicle Data");
            AbortAction();
            yield break;
        }

        // Add Highlighter
        CSurfaceTileHighlighter highlighter = ve.AddComponent(new CSurfaceTileHighlighter()) as CSurfaceTileHighlighter;

        yield return new YTWaitForSeconds(0.1f);

        // Only search nearby if there is no set target tile
        if (targetTile == null)
        {
            // The flag is raised before searching so the description reads "plotting". Only the
            // scannable-tile branch below lowers it again.
            Agent.Blackboard.Set(BB_PLOTTING_ROUTE, true);
            yield return null;

            // Check biomes first
            var tilesInRange = GM.PlanetMap.GetTilesInRange(ve.ActiveTile, ve.VisionRange).OrderBy(t => Vector3.Distance(t.WorldCoords3, ve.Transform.Position));
            yield return new YTWaitForSeconds(0.1f);

            var scannableTiles = tilesInRange.Where(t => t.Biome != null && t.Biome.AvailableToScan());

            if (scannableTiles.Count() != 0)
            {
                foreach (var t in scannableTiles)
                {
                    highlighter.ClearHighlightTiles();
                    highlighter.AddHighlightTile(t, checkTileColor, checkTileEmissionColor);
                    yield return new YTWaitForSeconds(0.5f);

                    // Each candidate stays highlighted for half a second before its path check.
                    // The first reachable tile is taken, flashed in the found colors, and the loop
                    // stops.
                    if (ve.NavAgent.IsPathPossible(t.WorldCoords3))
                    {
                        Agent.Blackboard.Set(BB_PLOTTING_ROUTE, false);

                        targetTile = t;
                        highlighter.SetTileHighlightColor(t, foundTileColor, foundTileEmissionColor);
                        yield return new YTWaitForSeconds(0.5f);
                        break;
                    }
                }

                highlighter.ClearHighlightTiles();
            }

            yield return new YTWaitForSeconds(0.1f);


            // Only search unexplored if there is no set target tile
            PlanetLandMass CurrentLandMass = null;
            IEnumerable<PlanetMapTile> closestUnexplored;
            // Vehicles that cannot cross water only consider tiles on their current land mass. In
            // both cases mountains and the tile the vehicle stands on are excluded.
            if (!ve.VehicleData.CanTraverseWater)
            {
                CurrentLandMass = GM.PlanetMap.GetPlanetLandMassFromTile(ve.ActiveTile);
                closestUnexplored = CurrentLandMass.Tiles.Where(t => !t.Explored && !t.IsMountain && t != ve.ActiveTile);
            }
            else
            {
                closestUnexplored = GM.PlanetMap.TilesList.Where(t => !t.Explored && !t.IsMountain && t != ve.ActiveTile);
            }

            // Keeps frontier tiles that have at least one explored neighbor, takes the 8 nearest
            // the vehicle, then reorders those by distance to the facility. For example, with 20
            // frontier tiles, only the 8 closest to the vehicle stay, and the one nearest the
            // facility is tested first.
            closestUnexplored = closestUnexplored.Where(t => t.NeighborExploredCount != 0)
                .OrderBy(t => Vector3.Distance(t.WorldCoords3, ve.Transform.Position))
                .Take(8)
                .OrderBy(t => Vector3.Distance(t.WorldCoords3, GM.PlanetMap.FacilityTile.WorldCoords3));

            if (targetTile == null)
            {
                float closestDistance = float.MaxValue;
                PlanetMapTile closestTileToFacility = null;
                // Candidates arrive in rising facility distance, so the first reachable one holds
                // the minimum and later tiles cannot beat it. The loop still visits all of them,
                // pausing half a second each for the highlight display.
                foreach (PlanetMapTile checkTile in closestUnexplored)
                {
                    float tileToFacilityDistance = Vector3.Distance(checkTile.WorldCoords3, GM.PlanetMap.FacilityTile.WorldCoords3);
                    if (tileToFacilityDistance < closestDistance && ve.NavAgent.IsPathPossible(checkTile.WorldCoords3))
                    {
                        closestTileToFacility = checkTile;
                        closestDistance = tileToFacilityDistance;

                        highlighter.ClearHighlightTiles();
                        highlighter.AddHighlightTile(checkTile, checkTileColor, checkTileEmissionColor);
                    }

                    yield return new YTWaitForSeconds(0.5f);
                }

                highlighter.SetTileHighlightColor(closestTileToFacility, foundTileColor, foundTileEmissionColor);
                yield return new YTWaitForSeconds(0.5f);
                highlighter.ClearHighlightTiles();
                targetTile = closestTileToFacility;
            }

            ve.RemoveComponent(highlighter);
        }

        if (targetTile != null)
        {
            // After the move order there is a one-second wait, then a poll every half second until
            // the nav agent reports the path finished. With no target the action completes
            // immediately.
            ve.SetTargetLocation(targetTile.WorldCoords3);

            yield return new YTWaitForSeconds(1f);
            while (!ve.NavAgent.PathMovementComplete())
            {
                yield return new YTWaitForSeconds(0.5f);
            }
        }

        ActionComplete();
    }
}
