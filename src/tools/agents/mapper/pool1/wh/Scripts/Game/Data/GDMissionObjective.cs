using B83.CodeText;
using MF.Core.CodeScripts.Scripts.Framework;
using UnityEngine;

public abstract class GDMissionObjective : EntityComponent
{}
