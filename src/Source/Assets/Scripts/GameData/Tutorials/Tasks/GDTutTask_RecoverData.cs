/*
 * Completes a tutorial task once any research is finished: it completes at creation if some
 * research is already done, otherwise on the next research completion, whichever project it is.
 */
using UnityEngine;

public class GDTutTask_RecoverData : GDTutorialTask
{
    public GDTutTask_RecoverData()
    {

    }

    public override void OnCreated()
    {
        base.OnCreated();

        if (GameManager.Instance.ResearchMgr.CompletedResearch.Count > 0)
        {
            CompleteTask();
            return;
        }

        GameManager.Instance.ResearchMgr.OnResearchComplete += OnResearchComplete;
    }

    private void OnResearchComplete(GDResearch research)
    {
        CompleteTask();
    }

    public override void Destroy()
    {
        base.Destroy();

        GameManager.Instance.ResearchMgr.OnResearchComplete -= OnResearchComplete;
    }
}
