/*
 * Abstract entity component with no members of its own.
 */
using UnityEngine;

public abstract class GDMissionObjective : EntityComponent
{}
