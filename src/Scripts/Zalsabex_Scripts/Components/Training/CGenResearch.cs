/*
 * Links a research station to a power request and to a research currency reward. A power
 * consumption request for the XML-configured amount is created when the parent is created or
 * loaded. StartResearch and EndResearch switch it on and off, so one of those events must have run
 * first. GenerateResearch adds one research currency, or two when a bonus roll succeeds, with a
 * chance that grows with room efficiency.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class CGenResearch : EntityComponent
{
    /// <summary>
    /// Read from power_needed in XML; 0 when that element is absent.
    /// </summary>
    private int _powerNeeded;

    private PowerConsumptionRequest _powerRequest;
     public override string SectionUIClass { get { return "UISectionGenResearch"; } }
    public override string SectionUIHeaderStrID { get { return "uisecheader.research"; } }
    public override string SectionGuideTopicID { get { return "guidetopic_research"; } }

    public override void OnParentEntityLoaded()
    {
        base.OnParentEntityLoaded();

        _powerRequest = MF.Core.GM.PowerMgr.CreatePowerConsumptionRequest(this, _powerNeeded, false);
    }

    public override void OnParentEntityCreated()
    {
        base.OnParentEntityCreated();
        _powerRequest = MF.Core.GM.PowerMgr.CreatePowerConsumptionRequest(this, _powerNeeded, false);
    }

    public void StartResearch()
    {
        _powerRequest.Active = true;
    }

    public void EndResearch()
    {
        _powerRequest.Active = false;
    }
    #region Item Generate

    public void GenerateResearch()
    {
        int researchAmount = 1;
        // The 0..0.5 chance is turned into a percent; e.g. room efficiency 0.6 gives 0.3, so a 30%
        // chance of getting 2.
        if (NumUtil.RandomChanceTriggerPercent(ResearchBonusChance() * 100f))
            researchAmount = 2;

        MF.Core.GM.WorldMgr.Currencies.AddCurrencyAmount("currency_research", researchAmount);
    }
    public float ResearchBonusChance()
    {
        if (ParentAsEntity == null) return 0;
        GDRoom room = MF.Core.GM.RoomMgr.GetRoomAtCell(ParentAsEntity.PrimaryCell);
        if (room == null) return 0;
        // Lerp clamps efficiency to 0..1, so the chance is at most 0.5; no room or no parent gives
        // 0.
        return Mathf.Lerp(0, 0.5f, room.Efficiency);
    }

    public CInteractSpot WorkSpot()
    {
        // Returns the first unreserved spot named "research", or null when every such spot is
        // reserved or none exists.
        List<CInteractSpot> interactSpots = ParentAsEntity.GetInteractSpots();
        foreach (CInteractSpot intSpot in interactSpots)
        {
            if (!intSpot.Reserved && intSpot.UniqueName == "research")
                return intSpot;
        }
        return null;
    }


    #endregion
    #region xml

    public override bool SetFromXml(XmlElement element)
    {
        if (!base.SetFromXml(element))
            return false;
        // A missing power_needed falls back to 0 instead of failing the load.
        if (!XmlUtil.XmlNodeIntValue(element, "power_needed", out _powerNeeded))
            _powerNeeded = 0;
        return true;
    }
    #endregion
}
