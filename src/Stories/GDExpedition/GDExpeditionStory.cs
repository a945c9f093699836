/*
 * Story that also holds a GDExpedition, set only through SetExpedition and read-only from outside.
 */
using UnityEngine;
using MF.Core;

public class GDExpeditionStory : GDStory
{
    public GDExpeditionStory()
    {
    }

    public GDExpedition Expedition { get; private set; }

    public void SetExpedition(GDExpedition expedition)
    {
        this.Expedition = expedition;
    }
}
