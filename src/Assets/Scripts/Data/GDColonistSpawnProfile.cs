using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Describes how to generate a hiring pool for a colonist spawn point.
/// Groups a set of default attributes, outfit colors, and job roles to use when generating.
/// </summary>
public class GDColonistSpawnProfile : GameData
{
    /// <summary>
    /// Property keys read in OnLoaded. Renaming one changes which data field the profile reads.
    /// </summary>
    private static readonly string PROP_GROUP_ID = "group";
    private static readonly string PROP_OUTFITCOLORS_ID = "outfit_colors";
    private static readonly string PROP_JOBROLES_ID = "job_roles";

    private static readonly string PROP_SMARTSMIN_ID = "smarts_min";
    private static readonly string PROP_SMARTSMAX_ID = "smarts_max";

    private static readonly string PROP_MUSCLESMIN_ID = "muscles_min";
    private static readonly string PROP_MUSCLESMAX_ID = "muscles_max";

    private static readonly string PROP_ATHLETICSMIN_ID = "athletics_min";
    private static readonly string PROP_ATHLETICSMAX_ID = "athletics_max";

    /// <summary>
    /// Color ids this profile wants its colonists to receive by default.
    /// Will fallback to randoms if attempts to pick the specified colors fails.
    /// This behavior can be overriden at the generation stage
    /// </summary>
    /// <value>The default colors.</value>
    public string[] DefaultOutfitColors { get; private set; }

    /// <summary>
    /// Id of the group data the profile belongs to that defines which generations will use it to select valid profiles
    /// </summary>
    /// <value>The group identifier.</value>
    public string GroupId { get; private set; }

    /// <summary>
    /// List of valid job role ids this profile wants its colonists to use.
    /// This behavior can be overriden at the generation stage.
    /// </summary>
    /// <value>The default job roles.</value>
    public string[] DefaultJobRoles { get; private set; }

    /// <summary>
    /// Minimum value to assign to a colonist's smart attribute skill level
    /// </summary>
    /// <value>The smarts minimum.</value>
    public int AttrSmartsMin { get; private set; }
    /// <summary>
    /// Maximum value to assign to a colonist's smart attribute skill level
    /// </summary>
    /// <value>The smarts maximum.</value>
    public int AttrSmartsMax { get; private set; }

    /// <summary>
    /// Minimum value to assign to a colonist's muscle attribute skill level
    /// </summary>
    /// <value>The muscles minimum.</value>
    public int AttrMusclesMin { get; private set; }
    /// <summary>
    /// Maximum value to assign to a colonist's muscle attribute skill level
    /// </summary>
    /// <value>The muscles maximum.</value>
    public int AttrMusclesMax { get; private set; }

    /// <summary>
    /// Minimum value to assign to a colonist's athletics attribute skill level
    /// </summary>
    /// <value>The athletics minimum.</value>
    public int AttrAthleticsMin { get; private set; }
    /// <summary>
    /// Maximum value to assign to a colonist's athletics attribute skill level
    /// </summary>
    /// <value>The athletics maximum.</value>
    public int AttrAthleticsMax { get; private set; }

    /// <summary>
    /// Fills the profile from its loaded properties. An absent group, color list or role list stays
    /// null, while every attribute bound gets a default.
    /// </summary>
    public override void OnLoaded()
    {
        base.OnLoaded();

        if(HasPropertyValue(PROP_GROUP_ID))
        {
            GroupId = GetPropertyValue<string>(PROP_GROUP_ID);
        }

        if(HasPropertyValue(PROP_OUTFITCOLORS_ID))
        {
            string outfitColorStr = GetPropertyValue<string>(PROP_OUTFITCOLORS_ID).CleanXmlStr();
           // Entries are separated by '/', so "red/blue" yields two color ids. An empty string
           // yields one empty entry.
           DefaultOutfitColors = outfitColorStr.Split('/');
        }


        if(HasPropertyValue(PROP_JOBROLES_ID))
        {
            string roleStr = GetPropertyValue<string>(PROP_JOBROLES_ID).CleanXmlStr();
            DefaultJobRoles = roleStr.Split('/');

            // Only the first 3 roles are kept
            if(DefaultJobRoles.Count() > 3)
            {
                // "a/b/c/d" becomes {"a","b","c"}. Lists of three or fewer are left as they are.
                DefaultJobRoles = DefaultJobRoles.Take(3).ToArray();
            }
        }

        if (HasPropertyValue(PROP_SMARTSMIN_ID))
        {
            AttrSmartsMin = GetPropertyValue<int>(PROP_SMARTSMIN_ID);
        }
        else
        {
            // Missing bounds fall back to 1 for every minimum and 8 for every maximum. A profile
            // with no attribute properties therefore spans 1 to 8 for each attribute.
            AttrSmartsMin = 1;
        }

        if (HasPropertyValue(PROP_SMARTSMAX_ID))
        {
            AttrSmartsMax = GetPropertyValue<int>(PROP_SMARTSMAX_ID);
        }
        else
        {
            AttrSmartsMax = 8;
        }

        if (HasPropertyValue(PROP_MUSCLESMIN_ID))
        {
            AttrMusclesMin = GetPropertyValue<int>(PROP_MUSCLESMIN_ID);
        }
        else
        {
            AttrMusclesMin = 1;
        }

        if (HasPropertyValue(PROP_MUSCLESMAX_ID))
        {
            AttrMusclesMax = GetPropertyValue<int>(PROP_MUSCLESMAX_ID);
        }
        else
        {
            AttrMusclesMax = 8;
        }

        if (HasPropertyValue(PROP_ATHLETICSMIN_ID))
        {
            AttrAthleticsMin = GetPropertyValue<int>(PROP_ATHLETICSMIN_ID);
        }
        else
        {
            AttrAthleticsMin = 1;
        }

        if (HasPropertyValue(PROP_ATHLETICSMAX_ID))
        {
            AttrAthleticsMax = GetPropertyValue<int>(PROP_ATHLETICSMAX_ID);
        }
        else
        {
            AttrAthleticsMax = 8;
        }
    }
}
