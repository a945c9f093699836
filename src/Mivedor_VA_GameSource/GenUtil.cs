/*
 * Collects static helpers: link bitmasks that choose a connected model variant, checks on whether
 * an entity is built or operational, Transform and GameObject child helpers, and
 * hex-string-to-Color parsing. The GetLinkSum overloads test neighbor cells with Cell.GetNeighbor
 * and ShouldLink against the entity's CellLayer and LinkLayer. GColors builds its palette with
 * HexStrToColor.
 */
using System;
using System.Globalization;
using UnityEngine;

public static class GenUtil
{
    /// <summary>
    /// Returns how many links does the cell have according to the input layer.
    /// </summary>
    public static int GetLinkSum(GameEntity entity, Cell cell, CGraphicModel.EConnectedType ConnectType)
    {

        if (ConnectType == CGraphicModel.EConnectedType.Single)
        {
            return 0;
        }
        if (ConnectType == CGraphicModel.EConnectedType.SelectRnd)
        {
            // Unity's int Random.Range excludes the maximum, so this picks a model index from 0 to
            // LoadedModelsCount - 1.
            return UnityEngine.Random.Range(0, entity.GraphicModel.LoadedModelsCount);
        }
        string layer = entity.LinkLayer;
        // An empty link layer means no neighbor can match, so the sum is 0.
        if (layer == string.Empty)
        {
            return 0;
        }
        // The sum is a bitmask of North 1, East 2, South 4 and West 8, plus NW 16, NE 32, SE 64
        // and SW 128 for Full, giving 0–255. A type that is neither Cardinal nor Full leaves it at
        // 0; linking North, East and South gives 1+2+4 = 7.
        int sum = 0;
        if (ConnectType == CGraphicModel.EConnectedType.Cardinal || ConnectType == CGraphicModel.EConnectedType.Full)
        {
            Cell other = cell.GetNeighbor(Enums.ECellNeighorDirection.North);
            if (other != null && other.ShouldLink(entity.CellLayer, layer))
            {
                sum++;
            }
            other = cell.GetNeighbor(Enums.ECellNeighorDirection.East);
            if (other != null && other.ShouldLink(entity.CellLayer, layer))
            {
                sum += 2;
            }
            other = cell.GetNeighbor(Enums.ECellNeighorDirection.South);
            if (other != null && other.ShouldLink(entity.CellLayer, layer))
            {
                sum += 4;
            }
            other = cell.GetNeighbor(Enums.ECellNeighorDirection.West);
            if (other != null && other.ShouldLink(entity.CellLayer, layer))
            {
                sum += 8;
            }
        }
        // A diagonal counts only if it links and both of its neighbors facing back toward cell
        // also link, as with NorthWest's East and South. With all four sides linked and only the
        // NE corner complete, Full gives 15+32 = 47.
        if (ConnectType == CGraphicModel.EConnectedType.Full)
        {
            Cell other, other2;
            other = cell.GetNeighbor(Enums.ECellNeighorDirection.NorthWest);
            if (other != null && other.ShouldLink(entity.CellLayer, layer))
            {
                other2 = other.GetNeighbor(Enums.ECellNeighorDirection.East);
                Cell other3 = other.GetNeighbor(Enums.ECellNeighorDirection.South);
                if (other2 != null && other2.ShouldLink(entity.CellLayer, layer) && other3 != null && other3.ShouldLink(entity.CellLayer, layer))
                {
                    sum += 16;
                }
            }
            other = cell.GetNeighbor(Enums.ECellNeighorDirection.NorthEast);
            if (other != null && other.ShouldLink(entity.CellLayer, layer))
            {
                other2 = other.GetNeighbor(Enums.ECellNeighorDirection.West);
                Cell other3 = other.GetNeighbor(Enums.ECellNeighorDirection.South);
                if (other2 != null && other2.ShouldLink(entity.CellLayer, layer) && other3 != null && other3.ShouldLink(entity.CellLayer, layer))
                {
                    sum += 32;
                }
            }
            other = cell.GetNeighbor(Enums.ECellNeighorDirection.SouthEast);
            if (other != null && other.ShouldLink(entity.CellLayer, layer))
            {
                other2 = other.GetNeighbor(Enums.ECellNeighorDirection.North);
                Cell other3 = other.GetNeighbor(Enums.ECellNeighorDirection.West);
                if (other2 != null && other2.ShouldLink(entity.CellLayer, layer) && other3 != null && other3.ShouldLink(entity.CellLayer, layer))
                {
                    sum += 64;
                }
            }
            other = cell.GetNeighbor(Enums.ECellNeighorDirection.SouthWest);
            if (other != null && other.ShouldLink(entity.CellLayer, layer))
            {
                other2 = other.GetNeighbor(Enums.ECellNeighorDirection.North);
                Cell other3 = other.GetNeighbor(Enums.ECellNeighorDirection.East);
                if (other2 != null && other2.ShouldLink(entity.CellLayer, layer) && other3 != null && other3.ShouldLink(entity.CellLayer, layer))
                {
                    sum += 128;
                }
            }
        }
        return sum;
    }

    /// <summary>
    /// Returns how many links does the tile have according to the input layer.
    /// </summary>
    public static int GetLinkSum(PlanetEntity entity, PlanetMapTile tile, CGraphicModel.EConnectedType ConnectType)
    {

        // Planet tiles handle only Single and SelectRnd; every other connect type returns 0, and
        // the tile argument is never read.
        if (ConnectType == CGraphicModel.EConnectedType.Single)
        {
            return 0;
        }
        if (ConnectType == CGraphicModel.EConnectedType.SelectRnd)
        {
            return UnityEngine.Random.Range(0, entity.GraphicModel.LoadedModelsCount);
        }
        
        return 0;
    }

    /// <summary>
    /// If total durability is below enable/disable threshold, entity is not operational.
    /// </summary>
    public static bool IsEntityOperational(this GameEntity entity)
    {
        // Checks run in order, and the first failing one returns false: a missing or disabled
        // entity, a structure below its durability disable threshold, missing needed resources, or
        // being selected for deconstruction.
        if (entity == null)
        {
            return false;
        }
        if (!entity.Enabled)
        {
            return false;
        }

        EStructure structure = entity as EStructure;
        if (structure != null)
        {
            if (structure.DurabilityBelowDisableThreshold())
            {
                return false;
            }
        }

        if (!entity.HasNeededResources())
        {
            return false;
        }

        if (MF.Core.GM.SelectionMgr.IsEntitySelectedFor(entity, SelectionManager.EMultiSelectType.Deconstruction))
        {
            return false;
        }

        return true;
    }

    public static bool IsStructureDurabilityBelowThreshold(GameEntity entity)
    {
        // A null entity or a non-structure casts to null, so the result is false.
        EStructure structure = entity as EStructure;

        if (structure != null)
        {
            if (structure.DurabilityBelowDisableThreshold())
            {
                return true;
            }
        }
        return false;
    }

    public static bool IsEntityBuilt(this GameEntity entity)
    {
        if (entity == null) { return false; }
        // A blueprint is never built. Otherwise BuildInfo decides through IsDoneWork, and an
        // entity with no BuildInfo counts as built.
        if (entity.IsBuildBlueprint)
        {
            return false;
        }
        if (entity.BuildInfo != null)
        {
            return entity.BuildInfo.IsDoneWork();
        }
        return true;
    }

    public static Transform FindChildByName(this Transform t, string name)
    {
        if (t == null) { return null; }

        // All direct children are compared first, so a direct child always wins. Below that, the
        // first child's whole subtree is searched before the next child's. Matching is exact and
        // case-sensitive.
        foreach (Transform child in t.transform)
        {
            if (child.name == name)
            {
                return child;
            }
        }
        foreach (Transform child in t.transform)
        {
            Transform found = FindChildByName(child, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    public static void DestroyChildren(this Transform t)
    {
        if (t == null) { return; }
        foreach (Transform child in t)
        {
            // Unity's Destroy is deferred to the end of the frame, so the children stay in the
            // hierarchy while this loop enumerates them.
            UnityEngine.Object.Destroy(child.gameObject);
        }
    }

    public static void SetChildrenActive(this GameObject g, bool active)
    {
        if (g == null) { return; }
        // Only direct children are switched, and g's own active flag is left as it is.
        foreach (Transform child in g.transform)
        {
            if (child.gameObject != null)
            {
                child.gameObject.SetActive(active);
            }
        }
    }

    /// <summary>
    /// Translate hex str to colors
    /// </summary>
    public static Color HexStrToColor(this string HexStr, float alpha = 1f)
    {

        // Empty or bare '#' input logs an error and yields white instead of black.
        if (HexStr == string.Empty || HexStr == "#")
        {
            Debug.LogError("HexStrToColor :: Empty Hex string!");
            return Color.white;
        }

        // Trim hashtag
        if (HexStr[0] == '#')
        {
            HexStr = HexStr.Substring(1, HexStr.Length - 1);
        }
        // If HexStr has more than 6 characters, use the first 6
        if (HexStr.Length > 6)
        {
            // Anything past six characters is ignored, so alpha comes only from the alpha
            // parameter.
            HexStr = HexStr.Substring(0, 6);
        }
        // If HexStr has an odd length other than 3, pad it with a 0
        if (HexStr.Length % 2 != 0 && HexStr.Length != 3)
        {
            // Padding turns length 1 into 2 and length 5 into 6, as in 'ABCDE' becoming 'ABCDE0',
            // so the length is now 2, 3, 4 or 6.
            HexStr += "0";
        }

        int r = 0;
        int g = 0;
        int b = 0;

        // Two digits set red only; a failed parse leaves that channel at 0.
        if (HexStr.Length == 2)
        {
            if (!Int32.TryParse(HexStr, NumberStyles.HexNumber, null, out r))
            {
                r = 0;
            }
            return new Color(r / (float)255, 0, 0, alpha);
        }
        else if (HexStr.Length == 3)
        {
            if (!Int32.TryParse(HexStr.Substring(0, 2), NumberStyles.HexNumber, null, out r))
            {
                r = 0;
            }
            // Three digits read as a gray. Only the first two are parsed and used for all three
            // channels, so '80F' gives 128/255 ≈ 0.502 for r, g and b.
            return new Color(r / (float)255, r / (float)255, r / (float)255, alpha);
        }
        else if (HexStr.Length == 4)
        {
            if (!Int32.TryParse(HexStr.Substring(0, 2), NumberStyles.HexNumber, null, out r))
            {
                r = 0;
            }
            if (!Int32.TryParse(HexStr.Substring(2, 2), NumberStyles.HexNumber, null, out g))
            {
                g = 0;
            }
            // Four digits set red and green, and blue stays 0.
            return new Color(r / (float)255, g / (float)255, 0, alpha);
        }
        else if (HexStr.Length == 6)
        {
            if (!Int32.TryParse(HexStr.Substring(0, 2), NumberStyles.HexNumber, null, out r))
            {
                r = 0;
            }
            if (!Int32.TryParse(HexStr.Substring(2, 2), NumberStyles.HexNumber, null, out g))
            {
                g = 0;
            }
            if (!Int32.TryParse(HexStr.Substring(4, 2), NumberStyles.HexNumber, null, out b))
            {
                b = 0;
            }
            // Each channel pair is divided by 255 into the 0–1 range, so '#8040C0' gives about
            // (0.502, 0.251, 0.753) with the given alpha.
            return new Color(r / (float)255, g / (float)255, b / (float)255, alpha);
        }

        return Color.white;
    }

}
