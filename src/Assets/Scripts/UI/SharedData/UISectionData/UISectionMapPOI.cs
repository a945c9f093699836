/*
 * Fills a point-of-interest info section from its CPOIData: a header, a warning line naming the
 * risk level when the base risk chance is above zero, and, when any job roles are recommended, a
 * labelled list of their display names.
 */
using System.Collections.Generic;

public class UISectionMapPOI : UISectionContainer
{
    public UISectionMapPOI()
    {

    }

    public override void Build()
    {
        base.Build();

        CPOIData poiData = _dataObject as CPOIData;

        SetHeader(ExtString.Translate("uisecpoi.header"));

        // show how risky the poi is
        float riskChance = poiData.Data.BaseRiskChance();
        // Zero risk shows no risk line at all.
        if (riskChance > 0f)
        {
            UISectionItemIconText riskText = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
            riskText.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconWarning"));
            riskText.SetDescriptor(ExtString.Translate("uisecpoi.risk.label", StoryActionChoice.RiskPercentToNameString(poiData.Data.BaseRiskChance())));
        }

        // show hte recommended job roles
        List<GDJobRole> recommendedJobs = poiData.Data.RecommendedJobRoles();
        if (recommendedJobs.Count > 0)
        {
            UISectionItemIconText jobsRecommendedText = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
            jobsRecommendedText.SetDescriptor(ExtString.Translate("uisecpoi.jobroles.label"));
            jobsRecommendedText.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconWork"));

            UISectionItemText facilityText = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
            string jobsListString = string.Empty;
            // Names are joined with line breaks and none before the first, so roles Miner and
            // Scout give Miner, then Scout on the next line.
            for (int i = 0; i < recommendedJobs.Count; i++)
            {
                if (i > 0)
                    jobsListString += "\n";
                jobsListString += recommendedJobs[i].DisplayName;
            }
            facilityText.SetDescriptor(jobsListString);
        }
    }
}
