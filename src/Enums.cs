/*
 * Groups the game's named option sets as enums nested in one Enums class, so each is referred to
 * as Enums.Name. Beside them, SquareDirectionExtensions adds an Opposite extension method to each
 * of the two direction enums, mapping a direction to the one facing it. Both methods are plain
 * switches with no shared state, and any value outside the named cases comes back unchanged.
 */
using UnityEngine;

/// <summary>
/// Plain container class that holds no members of its own, only the nested enum types below.
/// </summary>
public class Enums
{
    public enum CUpdateFrequency
    {
        None,
        Low,
        Medium,
        High,
        Realtime
    }
    
    public enum EActionSuccessResult
    {
        Success,
        Fail,
        CriticalFail
    }

    public enum EAttrEffectMode
    {
        Add,
        Multiply,
    }

    public enum EAttrEffectTarget
    {
        Current,
        Min,
        Max,
        Rate,
    }

    public enum EAttrEffectType
    {
        Direct,
        Offset,
    }

    public enum EBaseAnimation
    {
        HarvestCropField,
    }

    public enum ECellLayer
    {
        Ground,
        Floor,
        Item,
        Structure,
        PowerConduit,
        WaterConduit,
        ResourcePacket
    }
    
    /// <summary>
    /// The eight members run clockwise from NorthWest, so in declaration order each direction's
    /// opposite sits four places later, wrapping around: NorthWest (0) pairs with SouthEast (4),
    /// and East (3) pairs with West (7).
    /// </summary>
    public enum ECellNeighorDirection
    {
        NorthWest,
        North,
        NorthEast,
        East,
        SouthEast,
        South,
        SouthWest,
        West,
    }
    
    public enum ECropType
    {
        Flora,
        Fauna,
    }
    
    public enum EDragPlaceMode
    {
        Single,
        Row,
        Full
    }
    
    /// <summary>
    /// Values start at 1 rather than 0, so this enum's default value, 0, matches no named member;
    /// Opposite returns such a value unchanged.
    /// </summary>
    public enum EFacingDirection
    {
        North = 1,
        East = 2,
        South = 3,
        West = 4,
    }
    
    public enum EGender
    {
        Male,
        Female,
        Either,
        None
    }
        
    public enum EHaulType
    {
        InvToStorage,
        StorageToInv,
        InvToInv,
    }

    public enum EItemCategory
    {
        Any,
        Material,
        Food,
    }

    public enum EItemType
    {
        Any,
        Ore,
        Ingot,
        FoodRaw,
        FoodMeal,
    }
    
    public enum EJobType
    {
        Haul,
        Construction,
        Mine
    }
        
    public enum EMeasureUnit
    {
        Imperial,
        Metric
    }
    
    public enum EMessageType
    {
        GotPower,
        LostPower,
        GotWater,
        LostWater,
        Constructed
    }
    
    public enum ENoticeLevel
    {
        None,
        Critical,
        Info,
        Warning,
        Positive
    }

    public enum EResourceFuelType
    {
        None,
        Item,
        Solar,
        Wind,
    }

    public enum EResourceType
    {
        None,
        Water,
        Power,
        O2,
    }

    public enum EStoryActionReqType
    {
        Job,
        Attribute,
    }
    
    public enum EStoryType
    {
        None,
        Expedition,
        Colonist,
        World,
    }

    public enum ESurfaceResDepth
    {
        Surface,
        SubSurface,
        Deep
    }

    public enum ESurfaceResType
    {
        Ore,
        Flora,
        Fauna,
        Science,
    }

    public enum ETempUnit
    {
        Fahrenheit,
        Celcius,
        Kelvin
    }
    
    public enum EVehicleSlotType
    {
        Engine,
        Sensor,
        Exterior,
        Upgrade,
    }

    public enum PathLayerType
    {
        World,
        Electic,
        Water,
    }

    public enum RecipeCategory
    {
        None,
        Meal,
    }

    public enum StorageType
    {
        Any,
        Material,
        FoodRaw,
        Meal,
        Research,
    }
}

/// <summary>
/// Both methods are called as direction.Opposite(), and the overload is chosen by the receiver's
/// enum type.
/// </summary>
public static class SquareDirectionExtensions
{
    /// <summary>
    /// Swaps North with South and East with West. An integer cast to this enum that names no
    /// member, such as 0 or 7, reaches the default branch and is returned as given, so the call
    /// never throws.
    /// </summary>
    public static Enums.EFacingDirection Opposite(this Enums.EFacingDirection direction)
    {
        switch (direction)
        {
            case Enums.EFacingDirection.North:
                return Enums.EFacingDirection.South;
            case Enums.EFacingDirection.South:
                return Enums.EFacingDirection.North;
            case Enums.EFacingDirection.East:
                return Enums.EFacingDirection.West;
            case Enums.EFacingDirection.West:
                return Enums.EFacingDirection.East;
            default:
                return direction;
        }
    }

    /// <summary>
    /// Mirrors each of the eight neighbor directions through the cell's center, so calling it twice
    /// gives back the starting direction; for example, NorthEast becomes SouthWest and then
    /// NorthEast again. Out-of-range casts fall to the default branch and come back unchanged.
    /// </summary>
    public static Enums.ECellNeighorDirection Opposite(this Enums.ECellNeighorDirection direction)
    {
        switch (direction)
        {
            case Enums.ECellNeighorDirection.North:
                return Enums.ECellNeighorDirection.South;

            case Enums.ECellNeighorDirection.NorthEast:
                return Enums.ECellNeighorDirection.SouthWest;

            case Enums.ECellNeighorDirection.NorthWest:
                return Enums.ECellNeighorDirection.SouthEast;

            case Enums.ECellNeighorDirection.South:
                return Enums.ECellNeighorDirection.North;

            case Enums.ECellNeighorDirection.SouthEast:
                return Enums.ECellNeighorDirection.NorthWest;

            case Enums.ECellNeighorDirection.SouthWest:
                return Enums.ECellNeighorDirection.NorthEast;

            case Enums.ECellNeighorDirection.East:
                return Enums.ECellNeighorDirection.West;

            case Enums.ECellNeighorDirection.West:
                return Enums.ECellNeighorDirection.East;

            default:
                return direction;
        }
    }
}
