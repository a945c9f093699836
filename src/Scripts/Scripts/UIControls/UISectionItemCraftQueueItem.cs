/*
 * Shows one entry of a crafting queue: the output item with its quantity in the world, ingredient
 * icons coloured by availability, a progress bar, a job role icon, a pause toggle and a remove
 * button. SetData must be called once; it stores the queue item, draws its state, subscribes to
 * the queue item's work and crafted events and to inventory count changes, then wires the buttons
 * in SetupControls. Pausing is applied to the queue item directly, while remove and output clicks
 * are only passed on to the owner's callbacks. Destroy undoes every subscription and clears the
 * callbacks.
 */
using MF;
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Linq;

public class UISectionItemCraftQueueItem : UISectionItem
{
    public UISectionItemButton OutputItemBtn;
    public GameObject IngredientsContainer;
    public UISectionItemProgress WorkProgress;
    public UISectionItemButton PlayPauseBtn;
    public UISectionItemButton RemoveBtn;
    public GameObject IngredientItemPrefab;
    public RectTransform ProgressImageTransform;
    public TextMeshProUGUI OutputTotalQuantityLabel;
    public UISectionItemButton JobRoleBtn;
    public TextMeshProUGUI InfoText;
    public GameObject PausedBackground;


    /// <summary>
    /// Set once by SetData; every handler and Destroy read it.
    /// </summary>
    private CraftQueueItem _craftQueueItem;

    public Action<UISectionItemCraftQueueItem, CraftQueueItem> CBPlayPauseClicked;
    public Action<UISectionItemCraftQueueItem, CraftQueueItem> CBRemoveClicked;
    public Action<UISectionItemCraftQueueItem, CraftQueueItem> CBOutputItemClicked;

    public void SetData(CraftQueueItem craftQueueItem)
    {
        _craftQueueItem = craftQueueItem;

        UpdateProgress();
        UpdatePauseButton();
        UpdateInfoText();

        // The job role comes from the recipe's ProfessionID; if no entry is found, the role button
        // is hidden.
        GDJobRole job = MF.Core.GM.DB.FindDataByType<GDJobRole>(_craftQueueItem.Recipe.ProfessionID);

        if (job == null)
        {
            JobRoleBtn.gameObject.SetActive(false);
        }
        else
        {
            JobRoleBtn.SetIcon(job.SpriteIcon);
            JobRoleBtn.TooltipData.Type = ToolTipType.WordWrap;
            JobRoleBtn.TooltipData.Text = job.TooltipText;
        }
                
        // These handlers keep the progress bar and info text current while the queue item is
        // worked.
        _craftQueueItem.CBWorkAmountChanged += OnCraftAmountChanged;
        _craftQueueItem.CBItemCrafted += OnCraftItemCrafted;        

        SetupControls();
    }


    public CraftQueueItem CraftQueueItem
    {
        get
        {
            return _craftQueueItem;
        }
    }

    public override void Destroy()
    {
        base.Destroy();

        PlayPauseBtn.OnButtonClick -= OnPlayPauseBtnClicked;
        RemoveBtn.OnButtonClick -= OnRemoveBtnClicked;
        OutputItemBtn.OnButtonClick -= OnOutputItemBtnClicked;

        _craftQueueItem.CBWorkAmountChanged -= OnCraftAmountChanged;
        _craftQueueItem.CBItemCrafted -= OnCraftItemCrafted;

        MF.Core.GM.InventoryMgr.CBItemCountChanged -= OnInventoryItemCountChanged;

        CBPlayPauseClicked = null;
        CBRemoveClicked = null;
        CBOutputItemClicked = null;
    }

    private void SetupControls()
    {
        // The output item is looked up by the recipe's OutputItemID and supplies icon and tooltip;
        // the label shows its total quantity across the world.
        GDItem item = MF.Core.GM.DB.FindDataByType<GDItem>(_craftQueueItem.Recipe.OutputItemID);
        OutputItemBtn.SetIcon(item.SpriteIcon);
        OutputItemBtn.TooltipData.Type = ToolTipType.WordWrap;
        OutputItemBtn.TooltipData.Text = item.TooltipText;
        OutputItemBtn.OnButtonClick += OnOutputItemBtnClicked;
        MF.Core.GM.InventoryMgr.CBItemCountChanged += OnInventoryItemCountChanged;
        OutputTotalQuantityLabel.text = ExtNumber.ToShortenedString(MF.Core.GM.InventoryMgr.ItemQuantityInWorld(_craftQueueItem.Recipe.OutputItemID));

        PlayPauseBtn.OnButtonClick += OnPlayPauseBtnClicked;

        RemoveBtn.OnButtonClick += OnRemoveBtnClicked;
        RemoveBtn.TooltipData.Type = ToolTipType.WordWrap;
        RemoveBtn.TooltipData.Text = "uigen.remove".Translate();



        GenUtil.DestroyChildren(IngredientsContainer.transform);// This is needed, because otherwise old items stick around in only specific quantities of criftable quantity. For example ingredients seem to stick arround at 1, 2, 4, 8


        // Each entry pairs an ingredient item ID with the quantity this queue item needs; one
        // disabled icon control is built per entry.
        Dictionary<string, int>.Enumerator ingredientList = _craftQueueItem.IngredientsInventory.Items.GetEnumerator();

        while (ingredientList.MoveNext())
        {
            KeyValuePair<string, int> ingredient = ingredientList.Current;

            GDItem itemIng = MF.Core.GM.DB.FindDataByType<GDItem>(ingredient.Key);

            GameObject ingGO = Instantiate(IngredientItemPrefab);

            UISectionItemEntityItemQty ingControl = ingGO.GetComponent<UISectionItemEntityItemQty>();

            ingControl.Init();

            ingControl.SetDescriptor($"{ingredient.Value}");
            ingControl.SetIcon(itemIng.SpriteIcon);
            // Ingredient icons are display-only, so their buttons are not clickable.
            ingControl.button.interactable = false;
            ingControl.TooltipData.Type = ToolTipType.WordWrap;
            ingControl.TooltipData.Text = itemIng.TooltipText;
            ingControl.ShowOutline();

            // The outline and icon tint follow whether ItemExistsInWorld reports the needed
            // quantity, the same rule as UpdateAvailabilityOutline.
            if (Singleton<GameManager>.Instance.InventoryMgr.ItemExistsInWorld(ingredient.Key, ingredient.Value))
            {
                ingControl.SetOutlineColor(GColors.HasItemOutlineColor);
                ingControl.IconSprite.color = Color.white;
            }
            else
            {
                ingControl.SetOutlineColor(GColors.HasNotItemOutlineColor);
                // Multiplying white by 0.75 scales alpha too, giving (0.75, 0.75, 0.75, 0.75), a
                // dimmer, partly transparent icon.
                ingControl.IconSprite.color = Color.white * 0.75f;
            }

            ingGO.transform.SetParent(IngredientsContainer.transform);
        }
    }



    private void OnInventoryItemCountChanged(InventoryManager InventoryMgr, string itemID, int quantity)
    {
        // Only changes to the recipe's output item update the label; it shows the quantity the
        // event passes.
        if (_craftQueueItem == null || _craftQueueItem.Recipe == null || itemID != _craftQueueItem.Recipe.OutputItemID)
        {
            return;
        }



        OutputTotalQuantityLabel.text = ExtNumber.ToShortenedString(quantity);
    }

    private void OnOutputItemBtnClicked(UISectionItemButton btn)
    {
        if (CBOutputItemClicked != null)
        {
            CBOutputItemClicked(this, _craftQueueItem);
        }
    }

    private void OnCraftAmountChanged(CraftQueueItem cqItem, float progress)
    {
        UpdateProgress();
    }

    private void OnCraftItemCrafted(CraftQueueItem obj)
    {
        UpdateInfoText();
    }

    private void UpdateProgress()
    {
        Vector3 rectScale = ProgressImageTransform.localScale;
        // The bar is drawn by scaling the image's x axis, so a fraction like 0.25 gives a
        // quarter-width bar; other axes are kept.
        rectScale.x = _craftQueueItem.WorkProgressPercent;
        ProgressImageTransform.localScale = rectScale;
    }

    private void UpdateInfoText()
    {
        // Only the CraftX and CraftIfBelowX types set text; for any other type the previous text
        // stays.
        if (_craftQueueItem.Type == CraftQueueItemType.CraftX)
        {
            InfoText.text = "uiseccraftqueue.craftx.label".Translate(_craftQueueItem.Count);
        }

        if (_craftQueueItem.Type == CraftQueueItemType.CraftIfBelowX)
        {
            InfoText.text = "uiseccraftqueue.craftifbelowx.label".Translate(_craftQueueItem.Count);
        }
    }

    private void UpdatePauseButton()
    {
        
        // Shows the paused icon and background while paused, and the speed icon otherwise.
        if (_craftQueueItem.Paused)
        {
            PlayPauseBtn.SetIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "Sprite_IconSpeed_Paused"));
            PausedBackground.SetActive(true);
        }
        else
        {
            PlayPauseBtn.SetIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "Sprite_IconSpeed_Speed1"));
            PausedBackground.SetActive(false);
        }
        
    }

    private void OnPlayPauseBtnClicked(UISectionItemButton btn)
    {
        // The pause state is flipped on the queue item before the owner is told, so the callback
        // sees the new value.
        _craftQueueItem.Paused = !_craftQueueItem.Paused;
        UpdatePauseButton();

        if (CBPlayPauseClicked != null)
        {
            CBPlayPauseClicked(this, _craftQueueItem);
        }

    }

    private void OnRemoveBtnClicked(UISectionItemButton btn)
    {
        if (CBRemoveClicked != null)
        {
            CBRemoveClicked(this, _craftQueueItem);
        }

    }

}
