/*
 * Grows a clone over time and spawns it as a new colonist. GrowClone starts a grow. Each Update
 * then advances progress by deltaTime and keeps a power request active, but only while growing and
 * while the parent is built and has its resources. Once progress reaches clone_time,
 * SpawnGrownColonist places an age-1 colonist on the first walkable border cell and resets. The
 * power request is created when the parent is created or loaded, and Update depends on that having
 * run; saves store the growing flag and progress.
 */
using UnityEngine;
using System;
using System.Xml;

public class CCloner : EntityComponent
{
    /// <summary>
    /// Receives the raw elapsed seconds, not the fraction given by GrowProgressPercent.
    /// </summary>
    public Action<CCloner, float> CB_GrowPercentChanged;
    public Action<CCloner> CB_GrowCompleted;

    private float _cloneProgress;
    private float _cloneTime;
    private bool _growingClone;

    private PowerConsumptionRequest _powerRequest = null;
    private int _powerNeeded = 0;

    public CCloner()
    {
        // Reset Everything
        _cloneProgress = 0.0f;
        _cloneTime = 0.0f;

        _growingClone = false;

		_updateFrequency = Enums.CUpdateFrequency.High;
    }

    public override string SectionUIClass
    {
        get { return "UISectionCloner"; }
    }

    public override string SectionUIHeaderStrID
    {
        get { return "uisecheader.ccloner"; }
    }

    public override void OnParentEntityLoaded()
    {
        base.OnParentEntityLoaded();

        // - Plugins First Load Order
        _powerRequest = MF.Core.GM.PowerMgr.CreatePowerConsumptionRequest(this, _powerNeeded);
    }

    public override void OnParentEntityCreated()
    {
        base.OnParentEntityCreated();

        // - Plugins Created
        _powerRequest = MF.Core.GM.PowerMgr.CreatePowerConsumptionRequest(this, _powerNeeded);
    }

	public override void Update(float deltaTime)
	{
        base.Update(deltaTime);

		// Any failed condition turns power off and pauses progress without resetting it.
		if (!_growingClone || !GenUtil.IsEntityBuilt(ParentAsEntity) || !ParentAsEntity.HasNeededResources())
		{
            _powerRequest.Active = false;
			return;
		}

        _powerRequest.Active = true;

		_cloneProgress += deltaTime;

		if (CB_GrowPercentChanged != null)
		{
			CB_GrowPercentChanged(this, _cloneProgress);
		}

		// If no border cell is free, spawning returns without a reset, so it is retried every
		// frame with progress past clone_time.
		if (_cloneProgress >= _cloneTime)
		{
			SpawnGrownColonist();
		}
	}

    public void SpawnGrownColonist()
    {
        // - Find First Walkable Border To Place Colonist
        Cell spawnCell = null;

        foreach (Cell c in ParentAsEntity.BorderCells)
        {
            if (c.IsWalkable())
            {
                spawnCell = c;
                break;
            }
        }

        // - Need Space To Create Colonist
        if (spawnCell == null)
        {
            return;
        }

        // The grow is reset and completion is reported even when no colonist comes back.
        GDColonist gdColonist = MF.Core.GM.ColonistMgr.SpawnFromRandomProfile("cgrp_human", EColonistSpawnSource.CloneChamber);

        if (gdColonist != null)
        {
            gdColonist.Age = 1;
            gdColonist.Show(spawnCell);
        }

        // - Reset
        _growingClone = false;
        _cloneProgress = 0.0f;

        if (CB_GrowCompleted != null)
        {
            CB_GrowCompleted(this);
        }
    }

    #region Getters

    public void GrowClone()
    {
        // Does nothing while a grow is running or the parent lacks resources.
        if (_growingClone || !ParentAsEntity.HasNeededResources())
        {
            return;
        }

        _growingClone = true;
        _cloneProgress = 0.0f;
    }

    public bool GrowingClone
    {
        get { return _growingClone; }
    }

    public float GrowProgress
    {
        get { return _cloneProgress; }
    }

    public float GrowProgressPercent
    {
        get
        {
            if (!_growingClone)
            {
                return 0.0f;
            }

            // For example, 30 seconds into a 60-second clone time gives 0.5.
            return _cloneProgress / _cloneTime;
        }
    }

    #endregion

    #region Save/Load

    public override bool SetFromXml(XmlElement element)
    {
        if (!base.SetFromXml(element))
        {
            return false;
        }

        // A missing or bad clone_time logs an error and falls back to one second; power_needed
        // falls back to 0.
        if (!XmlUtil.XmlNodeFloatValue(element, "clone_time", out _cloneTime))
        {
            Debug.LogError(this + " :: Error parsing clone_time tag value.");
            _cloneTime = 1.0f;
        }

        if (!XmlUtil.XmlNodeIntValue(element, "power_needed", out _powerNeeded))
        {
            _powerNeeded = 0;
        }

        return true;
    }

    public override void OnSaveGame(XmlWriter writer)
    {
        base.OnSaveGame(writer);

        WriteSaveStartElement(writer);

        writer.WriteElementString("gc", _growingClone.ToString());
        writer.WriteElementString("gp", _cloneProgress.ToString());

        writer.WriteEndElement();
    }

    /// <summary>
    /// Restores the growing flag and elapsed seconds, so a grow in progress resumes where it
    /// stopped.
    /// </summary>
    public override void OnLoadGame(XmlNode node)
    {
        base.OnLoadGame(node);

        XmlElement element = node as XmlElement;

        XmlNode child = element.SelectSingleNode("gc");

        if (!bool.TryParse(child.InnerXml, out _growingClone))
        {
            Debug.LogError(this + " :: Error Loading GrowingClone");
        }

        child = element.SelectSingleNode("gp");

        if (!float.TryParse(child.InnerXml, out _cloneProgress))
        {
            Debug.LogError(this + " :: Error Loading Clone Progress");
        }
    }

    #endregion
}
