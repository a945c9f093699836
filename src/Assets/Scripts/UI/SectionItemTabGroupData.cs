/*
 * Plain holder pairing a group id with a UIHUDButton and a GameObject; the constructor sets only
 * the id.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;


using UnityEngine;

using MF;

public class SectionItemTabGroupData
{
    public string Id;
    public UIHUDButton Button;
    public GameObject ContentContainer;

    public SectionItemTabGroupData(string groupId)
    {
        Id = groupId;
    }
}
