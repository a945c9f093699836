/*
 * Holds a pre-generated human colonist in a capsule until the capsule is opened. When the
 * component is added to a non-template entity, it picks a random "cgrp_human" spawn profile and
 * creates the colonist with hunger and fatigue paused. OpenCapsule works only if the capsule is
 * closed, the cell in front is walkable and the human group is under capacity. It then marks the
 * capsule opened and runs a routine that plays an effect and the "Open" animation, restores the
 * colonist's needs, shows it in front of the capsule, registers it and selects it. Visual updates
 * play "Opened" or "Closed", and the opened flag is saved.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

public class CStasisCapsule : EntityComponent {
    // Members
    private bool _opened;

    private GDColonistSpawnProfile _spawnProfile;
    private GDColonist _colonistToSpawn;

    // State Properties
    public CStasisCapsule() { }

    public override void OnAddedToEntity() {
        base.OnAddedToEntity();
        // Templates skip colonist generation.
        if(Parent.IsTemplateObject) { return; }
        List<GDColonistSpawnProfile> spawnProfiles = MF.Core.GM.DB.FindAllOfType<GDColonistSpawnProfile>().Where(sp => sp.GroupId == "cgrp_human").ToList();
        _spawnProfile = spawnProfiles[Random.Range(0, spawnProfiles.Count)];

        // The colonist exists from here on but is only added to the colonist manager when the
        // capsule opens.
        _colonistToSpawn = MF.Core.GM.ColonistMgr.SpawnFromProfile(_spawnProfile);
        // Needs are paused so the stored colonist does not get hungry or tired.
        _colonistToSpawn.Hunger.PauseChangeRate();
        _colonistToSpawn.Fatigue.PauseChangeRate();

        ParentAsEntity.RegisterUpdateVisualsCallback(OnParentUpdateVisuals);
      
        // Each add starts the capsule closed; OnLoadGame restores a saved open state.
        _opened = false;
    }

    public override string SectionUIClass {
        get { return "UISectionStasisCapsule"; }
    }

    public override string SectionUIHeaderStrID {
        get { return "uisecheader.stasiscapsule"; }
    }

    public GDColonist ColonistToSpawn {
        get { return _colonistToSpawn; }
    }

    private void OnParentUpdateVisuals(GameEntity e) {
        CAnimation parentAnim = _parent.FindComponent<CAnimation>();
        if(parentAnim == null) { return; }

        // Once the capsule is opened, its light component is removed from the parent.
        if(_opened) {
            parentAnim.Play("Opened");
            CLightSource light = _parent.FindComponent<CLightSource>();
            if(light != null) {
                _parent.RemoveComponent(light);
            }
        } else {
            parentAnim.Play("Closed");
        }
    }

    // =============== Behaviors =================

    public bool Opened { get { return _opened; } }
    /// <summary>
    /// The capsule opens only when it is still closed, the front cell is free and there is room for
    /// another human colonist.
    /// </summary>
    public bool CanOpenCapsule() {
        if(Opened) { return false; }
        if(AccessBlocked) { return false; }
        if(AtOrOverColonistCapacity) { return false; }

        return true;
    }

    public bool AccessBlocked {
        get {
            Cell forwardCell = GetForwardCell();

            // A front cell outside the facility counts as blocked.
            if(forwardCell == null || !forwardCell.IsWalkable()) {
                return true;
            }

            return false;
        }
    }

    public bool AtOrOverColonistCapacity {
        get {
            if(MF.Core.GM.ColonistMgr.ColonistGroupAtCapacity("cgrp_human") || MF.Core.GM.ColonistMgr.ColonistGroupOverCapacity("cgrp_human")) {
                return true;
            }

            return false;
        }
    }

    public void OpenCapsule() {
        if(!CanOpenCapsule()) {
            return;
        }

        // The flag is set before the routine starts, so a second call during the animation is
        // rejected.
        _opened = true;

        // The routine runs on its own, and no reference to it is kept.
        new YieldRoutine(OpenCapsuleRoutine());
    }



    IEnumerator OpenCapsuleRoutine() {
        yield return new YTWaitForSeconds(.1f);

        GameEntity visEffect = Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf("pfx_stasiscapsuleopen") as GameEntity;
        if(visEffect != null) {
            visEffect.PlaceEntity(ParentAsEntity.PrimaryCell, true);
            visEffect.UpdateVisuals();
        }

        // The colonist appears only after the "Open" animation finishes.
        yield return new YTPlayAndWaitAnimation(ParentAsEntity, "Open");
        // Unity's integer Random.Range excludes its upper bound, so the age is 25 to 44.
        _colonistToSpawn.Age = UnityEngine.Random.Range(25, 45);
        _colonistToSpawn.Hunger.ResumeChangeRate();
        _colonistToSpawn.Fatigue.ResumeChangeRate();
        // This is the same front cell that AccessBlocked checked before opening.
        _colonistToSpawn.Show(GetForwardCell());
        MF.Core.GM.ColonistMgr.AddColonist(_colonistToSpawn, EColonistSpawnSource.StasisCapsule);
        Singleton<GameManager>.Instance.SelectionMgr.SetSelectedClickEntity(_colonistToSpawn.ColonistEntity);
        _parent.FindComponent<CAnimation>().Play("Opened");
    }

    Cell GetForwardCell() {
        // This is one unit ahead along the capsule's facing. For example, at (5,0,5) facing +x it
        // gives (6,0,5).
        Vector3 forwardCellPos = ParentAsEntity.Transform.Position + (ParentAsEntity.Transform.Rotation * Vector3.forward);
        return Singleton<GameManager>.Instance.WorldMgr.GetFacility().CellAt(forwardCellPos);
    }


    // ======== PERSISTENCE ========
    public override void OnSaveGame(XmlWriter writer) {
        base.OnSaveGame(writer);
        WriteSaveStartElement(writer);

        // Write A value
        writer.WriteElementString("open", _opened.ToString());
        writer.WriteEndElement();
    }

    public override void OnLoadGame(XmlNode node) {
        base.OnLoadGame(node);
        XmlElement element = node as XmlElement;

        // Read A Value
        XmlNode openNode = element.SelectSingleNode("open");
        // A value that cannot be parsed loads the capsule as opened.
        if(!bool.TryParse(openNode.InnerXml, out _opened)) {
            _opened = true;
        }
    }
}
