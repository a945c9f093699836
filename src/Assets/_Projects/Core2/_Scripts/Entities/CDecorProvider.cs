/*
 * Registers the entity's decor bonus with world cells once it is built: placement applies it at
 * once or waits for the build work to finish. The cells used are kept in _cells so they can be
 * released when the component leaves its entity.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Adds the parent entity's decor bonus (-1..1, e.g. 0.1 = +10%) to the cells it stands on and to the cells within
/// range in line of sight, once it is built. Cells sum their providers into their decor level, rooms average it.
/// Data: &lt;comp class="CDecorProvider"&gt;&lt;decor&gt;0.1&lt;/decor&gt;&lt;range&gt;2&lt;/range&gt;&lt;/comp&gt;
/// </summary>
public class CDecorProvider : EntityComponent
{
    private float _decorBonus;
    private float _range;
    /// <summary>
    /// Cells currently holding this provider; every RemoveFromCells call empties it.
    /// </summary>
    private List<Cell> _cells;

    public CDecorProvider() : base()
    {
        _decorBonus = 0f;
        _range = 0f;
        _cells = new List<Cell>();
    }

    public float DecorBonus
    {
        get { return _decorBonus; }
    }

    public override void OnInstanceCreated()
    {
        _cells = new List<Cell>();
    }

    public override void OnAddedToEntity()
    {
        base.OnAddedToEntity();

        GameEntity entity = ParentAsEntity;
        if (entity == null || entity.IsTemplateObject)
        {
            return;
        }

        entity.CBEntityPlaced += OnParentPlaced;
    }

    public override void OnRemovedFromEntity(GameData OldParent)
    {
        base.OnRemovedFromEntity(OldParent);

        GameEntity entity = OldParent as GameEntity;
        if (entity != null)
        {
            // Both handlers are dropped from the old parent so neither fires for a detached
            // component; the build handler only exists when placement found the entity unbuilt.
            entity.CBEntityPlaced -= OnParentPlaced;
            if (entity.BuildInfo != null)
            {
                entity.BuildInfo.CBWorkDone -= OnParentBuilt;
            }
        }

        RemoveFromCells();
    }

    private void OnParentPlaced(GameEntity entity)
    {
        if (GenUtil.IsEntityBuilt(entity))
        {
            ApplyToCells();
        }
        else if (entity.BuildInfo != null)
        {
            // Removing before adding keeps a single subscription when the entity is placed again
            // before it is built.
            entity.BuildInfo.CBWorkDone -= OnParentBuilt;
            entity.BuildInfo.CBWorkDone += OnParentBuilt;
        }
    }

    private void OnParentBuilt(CBuildable buildable)
    {
        buildable.CBWorkDone -= OnParentBuilt;
        ApplyToCells();
    }

    private void ApplyToCells()
    {
        // Clearing first makes repeated calls replace the earlier registration instead of adding
        // the provider to a cell twice.
        RemoveFromCells();

        GameEntity entity = ParentAsEntity;
        if (entity == null || entity.Destroyed || _decorBonus == 0f)
        {
            return;
        }

        // The set joins footprint and in-range cells without duplicates: a 2-cell footprint inside
        // a range covering 5 cells registers on 5 cells, not 7.
        HashSet<Cell> cells = new HashSet<Cell>();
        if (entity.Footprint != null)
        {
            foreach (Cell c in entity.Footprint.Keys)
            {
                cells.Add(c);
            }
        }

        // A range of 0, the default when none is given, limits the bonus to the footprint.
        if (_range > 0f && entity.PrimaryCell != null)
        {
            foreach (Cell c in MF.Core.GM.WorldMgr.CellsInRange(entity.PrimaryCell.WorldPosition, _range, true))
            {
                if (c != null)
                {
                    cells.Add(c);
                }
            }
        }

        foreach (Cell c in cells)
        {
            c.AddDecorProvider(this);
            _cells.Add(c);
        }
    }

    private void RemoveFromCells()
    {
        foreach (Cell c in _cells)
        {
            c.RemoveDecorProvider(this);
        }
        _cells.Clear();
    }

    public override bool SetFromXml(XmlElement element)
    {
        if (!base.SetFromXml(element))
        {
            return false;
        }

        if (!XmlUtil.XmlNodeFloatValue(element, "decor", out _decorBonus))
        {
            _decorBonus = 0f;
        }
        // For example, 1.5 in data becomes 1, and -2 becomes -1.
        _decorBonus = Mathf.Clamp(_decorBonus, -1f, 1f);

        if (!XmlUtil.XmlNodeFloatValue(element, "range", out _range))
        {
            _range = 0f;
        }

        return true;
    }
}
