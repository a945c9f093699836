/*
 * Holds references to a tab button container, a tab button prefab and a content container for a
 * section item.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;


using UnityEngine;

using MF;

public class UISectionItemTabGroup : UISectionItem
{
    public GameObject TabButtonGroup;
    public GameObject TabButtonPrefab;
    public GameObject TabContentContainer;

    private void AddTabGroup(Sprite Icon, string TooltipText, string groupId) 
    {
    }


}
