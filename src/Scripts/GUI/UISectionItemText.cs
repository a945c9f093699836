/*
 * A TextMeshPro text item that translates its descriptor when the descriptor is a known
 * game-string key, and shows tooltips for links in the text. While the pointer is over the item, a
 * YieldRoutine checks every 0.1 seconds which link is under the mouse. When that link changes, the
 * routine sends new tooltip data to the UI manager. A link ID of the form "gd:<id>" takes its
 * tooltip text from the game-data entry with that ID. Leaving the item, or destroying it, cancels
 * the routine and clears the tooltip.
 */
using System.Collections;
using MF;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class UISectionItemText : UISectionItem
{	
    public TextMeshProUGUI	            Text;
    /// <summary>
    /// Non-null only while the polling routine is running. OnPointerEnter uses it to avoid starting
    /// a second routine.
    /// </summary>
    private YieldRoutine                _updateLinksRoutine;
    /// <summary>
    /// Index of the link whose tooltip is currently shown, or -1 when none is. It decides whether a
    /// tooltip has to be cleared.
    /// </summary>
    private int                         _linkIndex = -1;


    /// <summary>
    /// Sets the text of the Description, translating it when it is a known locstring key.
    /// </summary>
    public override void SetDescriptor(string descriptor)
    {
        if(Singleton<GameManager>.Instance.LanguageMgr.GameStringExists(descriptor))
        {
            Text.text = descriptor.Translate();
        }
        else
        {
            Text.text = descriptor;
        }
    }


    public override void SetColor(Color c)
    {
        Text.color = c;
    }


    public override void Destroy()
    {
        StopUpdateLinksRoutine();
        base.Destroy();
    }


    private void StopUpdateLinksRoutine()
    {
        if(_updateLinksRoutine != null)
        {
            _updateLinksRoutine.Cancel();
            _updateLinksRoutine = null;
        }

        // The shared tooltip is cleared only when this item had a link tooltip active, so a
        // tooltip set by another element is left alone.
        if(_linkIndex != -1)
        {
            MF.Core.GM.UIMgr.SetTooltipData(null);
        }
    }


    private IEnumerator UpdateLinkesRoutine()
    {
        while(true)
        {
            int hoverLinkIndex = -1;

            // Returns -1 when the mouse is not over any link.
            hoverLinkIndex = TMP_TextUtilities.FindIntersectingLink(Text, Input.mousePosition, null);

            if(hoverLinkIndex == -1)
            {
                if (_linkIndex != -1)
                {
                    MF.Core.GM.UIMgr.SetTooltipData(null);
                    _linkIndex = -1;
                }
            }
            //a different link index from current intersecting index, update target
            else if(_linkIndex != hoverLinkIndex)
            {
                //reset old link
                if (_linkIndex != -1)
                {
                    MF.Core.GM.UIMgr.SetTooltipData(null);
                }

                _linkIndex = hoverLinkIndex;

                TMP_LinkInfo linkInfo = Text.textInfo.linkInfo[hoverLinkIndex];


                // For example, the ID "gd:iron" splits into "gd" and "iron". An ID with no colon,
                // or with more than one, gives a different count and no tooltip is set. _linkIndex
                // has already been updated, so that link is not tried again until the mouse leaves
                // it.
                string[] split =linkInfo.GetLinkID().Split(':');

                if(split.Length == 2)
                {
                    TooltipData td = new TooltipData();
                    
                    td.Type = ToolTipType.WordWrap;

                    // For any other prefix, or when no game data matches the trimmed ID, an empty
                    // word-wrap tooltip is still sent.
                    if(split[0] == "gd")
                    {
                        GameData data = MF.Core.GM.DB.FindDataByType<GameData>(split[1].Trim());

                        if(data != null)
                        {
                            td.Text = data.TooltipText;
                        }
                    }

                    MF.Core.GM.UIMgr.SetTooltipData(td);
                }
            }
                


            // Polls ten times a second instead of every frame.
            yield return new YTWaitForSeconds(0.1f);
        }
    }



    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);

        // With no usable Text component, the routine is stopped instead of started, because it
        // reads Text on every pass.
        if(Text == null || Text.IsDestroyed())
        {
            StopUpdateLinksRoutine();
            return;
        }

        if(_updateLinksRoutine == null)
        {
            _updateLinksRoutine = new YieldRoutine(UpdateLinkesRoutine());
        }
    }


    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        StopUpdateLinksRoutine();
        // Clears the tooltip and resets the index here as well, so the next enter starts with no
        // active link.
        MF.Core.GM.UIMgr.SetTooltipData(null);
        _linkIndex = -1;
    }
}
