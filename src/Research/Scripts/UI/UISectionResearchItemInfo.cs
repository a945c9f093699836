/*
 * Shows the details of one selected research project in a section container. Build creates every
 * child item once through _parentWin.AddItem and starts with them hidden. SetResearchProject
 * stores the project and calls UpdateInfo, which fills the header and description and rebuilds the
 * cost icons, unlock grid, requirement rows and status. The progress bar appears only while the
 * project is the manager's active research. A null project hides everything.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UISectionResearchItemInfo : UISectionContainer
{
    private UISectionItemText       _headerLabel;
    private UISectionItemText       _descriptionLabel;
    private UISectionItemGrid       _unlockGrid;
    private UISectionItemText       _costText;
    private UISectionItemHGroup     _costGroup;
    private UISectionItemProgress   _progress;
    private UISectionItemText       _requiredResearchLabel;
    private UISectionItemText       _requiredDiscoveriesLabel;
    private UISectionItemText       _statusLabel;
    private UISectionItemButton     _startResearchButton;
    /// <summary>
    /// Holds the requirement rows added during the last refresh, so UpdateRequirements can destroy
    /// them before adding new ones.
    /// </summary>
    private List<UISectionItemIconText> _requirementItems;

    /// <summary>
    /// Found through the research section id; the as cast leaves it null if that section is of
    /// another type.
    /// </summary>
    private UIFacManagerSectionDataRecovery _uiResearch;

    private GDResearch              _researchProject;

    /// <summary>
    /// Build must run before any other method, because it creates every field used later; the order
    /// of the AddItem calls sets the starting layout order.
    /// </summary>
    public override void Build()
    {
        base.Build();
        _requirementItems = new List<UISectionItemIconText>();
        HideHeader();

        _uiResearch = MF.Core.GM.UIMgr.GameHUD.UIFacilityManagement.GetSectionWindowPanel("research") as UIFacManagerSectionDataRecovery;

        _headerLabel = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        _headerLabel.Text.fontSize = 18;
        _headerLabel.Text.fontStyle = FontStyles.Bold;
        // Empty descriptors are placeholders that UpdateInfo fills once a project is set.
        _headerLabel.SetDescriptor(string.Empty);

        _descriptionLabel   = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        _descriptionLabel.SetDescriptor(string.Empty);

        _unlockGrid         = _parentWin.AddItem(UISectionItemType.Grid, this) as UISectionItemGrid;
        _unlockGrid.SetDescriptor(ExtString.Translate("reswin.unlocked.label"));
        _unlockGrid.ShowProgress(false);
        _unlockGrid.SetCellSize(36, 36);

        _parentWin.AddItem(UISectionItemType.Separator, this);

        _costText = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        _costText.SetDescriptor(ExtString.Translate("reswin.cost.label"));
        _costText.Text.fontStyle = FontStyles.Bold;
        _costText.Text.fontSize = 14;


        _costGroup = _parentWin.AddItem(UISectionItemType.HorizontalGroup, this) as UISectionItemHGroup;
        _costGroup.SetSpacing(16);
        _costGroup.LayoutGroup.childForceExpandWidth = false;

        _progress = _parentWin.AddItem(UISectionItemType.Progress, this) as UISectionItemProgress;
        _progress.SetDescriptor(string.Empty);
        _progress.SetProgress(0);

        _requiredResearchLabel = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        _requiredResearchLabel.SetDescriptor(ExtString.Translate("reswin.required_research.label"));
        _requiredResearchLabel.Text.fontStyle = FontStyles.Bold;
        _requiredResearchLabel.Text.fontSize = 14;

        _requiredDiscoveriesLabel = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        _requiredDiscoveriesLabel.SetDescriptor(ExtString.Translate("reswin.required_discovery.label"));
        _requiredDiscoveriesLabel.Text.fontStyle = FontStyles.Bold;
        _requiredDiscoveriesLabel.Text.fontSize = 14;

        _statusLabel = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        _statusLabel.SetDescriptor(string.Empty);
        _statusLabel.Text.fontSize = 16;
        _statusLabel.Text.fontStyle = FontStyles.Bold;

        _startResearchButton = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
        _startResearchButton.SetDescriptor(ExtString.Translate("reswin.button.research"));
        _startResearchButton.OnButtonClick += OnStartResearchClicked;

        // Controls stay hidden until a project is assigned.
        HideControls();
    }

    public void SetResearchProject(GDResearch research)
    {
        _researchProject = research;
        UpdateInfo();
    }

    /// <summary>
    /// Does nothing without a project. Otherwise it shows the percent and a
    /// "Progress/ResearchPoints" label such as "40/100".
    /// </summary>
    public void UpdateResearchProgess()
    {
        if(_researchProject == null)
        {
            return;
        }

        _progress.SetProgress(_researchProject.ProgressPercent);
        _progress.SetInnerText($"{_researchProject.Progress}/{_researchProject.ResearchPoints}");
    }

    public void SetResearchComplete()
    {
        UpdateInfo();
    }

    /// <summary>
    /// The panel refreshes after forwarding the click, so the progress bar and button reflect the
    /// newly active research.
    /// </summary>
    void OnStartResearchClicked(UISectionItemButton btn)
    {
        _uiResearch.OnSetActiveResearchClicked();
        UpdateInfo();
    }

    /// <summary>
    /// ShowControls runs before the per-section updates, which then hide what does not apply, such
    /// as progress for inactive research or the requirement labels.
    /// </summary>
    void UpdateInfo()
    {
        if(_researchProject == null)
        {
            HideControls();
            return;
        }
        ShowControls();

        _headerLabel.SetDescriptor(_researchProject.DisplayName);

        // Any exception while reading the description leaves the description blank instead of
        // aborting the refresh.
        try
        {
            _descriptionLabel.SetDescriptor(_researchProject.Description);
        }
        catch(Exception)
        {
            _descriptionLabel.SetDescriptor(string.Empty);
        }
        

        // Cost icons are rebuilt from scratch on every refresh.
        _costGroup.ClearItems();

        if(_researchProject.PurchaseCost!=null)
        {
            foreach(var cost in _researchProject.PurchaseCost.Costs)
            {
                // A cost whose key matches no currency is skipped and shows no icon.
                GDCurrency currency = MF.Core.GM.WorldMgr.Currencies.GetCurrency(cost.Key);
                if(currency == null)
                {
                    continue;
                }

                // The icon is created with no container and then placed into the cost group.
                UISectionItemIconText icon = _parentWin.AddItem(UISectionItemType.IconText, null) as UISectionItemIconText;
                icon.SetLeftIcon(currency.SpriteIcon);
                icon.HideRightcon();
                icon.TooltipData.Type = ToolTipType.WordWrap;
                icon.TooltipData.Text = currency.TooltipText;
                icon.SetDescriptor($"{cost.Value.ToString()}");
                _costGroup.AddItem(icon);
            }
        }
        else
        {
            // With no purchase cost, the cost group stays empty and only a log line is written.
            Debug.Log("Purchase Cost is null for: "+ _researchProject.DisplayName);
        }
        

        // This is a reference comparison with the manager's active project, so only that exact
        // object gets a visible progress bar.
        if(MF.Core.GM.ResearchMgr.ActiveResearch == _researchProject)
        {
            _progress.Show();
            UpdateResearchProgess();
        }
        else
        {
            _progress.Hide();
        }

        UpdateUnlockGrid();

        UpdateRequirements();

        UpdateStatus();

        

        // The status label and button are moved to the end after requirement rows have been added,
        // so they stay at the bottom.
        _statusLabel.transform.SetAsLastSibling();
        _startResearchButton.transform.SetAsLastSibling();
    }

    /// <summary>
    /// Adds one non-clickable icon, with a tooltip, for each unlocked data entry.
    /// </summary>
    void UpdateUnlockGrid()
    {
        _unlockGrid.ClearItems();

        foreach(GameData data in _researchProject.UnlockData)
        {
            UISectionItemEntityItemQty newItem = _parentWin.AddItem(UISectionItemType.EntityItemQty, null) as UISectionItemEntityItemQty;
            newItem.SetDescriptor(string.Empty);
            newItem.button.interactable = false;
            newItem.SetIcon(data.SpriteIcon);
            newItem.HideOutline();
            newItem.TooltipData.Type = ToolTipType.WordWrap;
            newItem.TooltipData.Text = data.TooltipText;
            _unlockGrid.AddGridItem(newItem);
        }
    }

    /// <summary>
    /// Rows from the previous refresh are destroyed first. A completed project hides both
    /// requirement labels and adds no rows.
    /// </summary>
    void UpdateRequirements()
    {
        foreach (var item in _requirementItems)
        {
            item.Destroy();
        }

        _requirementItems.Clear();

        if(MF.Core.GM.ResearchMgr.IsResearchComplete(_researchProject))
        {
            _requiredResearchLabel.Hide();
            _requiredDiscoveriesLabel.Hide();
        }
        else
        {
            if(_researchProject.RequiredResearch.Count > 0)
            {
                _requiredResearchLabel.Show();
            }
            else
            {
                _requiredResearchLabel.Hide();
            }

            for (int i = 0; i < _researchProject.RequiredResearch.Count; i++)
            {
                GDResearch req = _researchProject.RequiredResearch[i];

                // Null entries are skipped. They still count toward showing the label, since that
                // check uses the raw list count.
                if(req == null)
                {
                    continue;
                }

                UISectionItemIconText newReq = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
                newReq.SetLeftIcon(req.SpriteIcon);

                // Met requirements are tinted green and unmet ones red through rich-text colour
                // tags.
                if (MF.Core.GM.ResearchMgr.IsResearchComplete(req))
                {
                    newReq.SetDescriptor($" <color=green>{req.DisplayName}</color>");
                }
                else
                {
                    newReq.SetDescriptor($" <color=red>{req.DisplayName}</color>");
                }

                _requirementItems.Add(newReq);
            }

            if (_researchProject.RequiredDiscoveries.Length > 0)
            {
                _requiredDiscoveriesLabel.Show();
            }
            else
            {
                _requiredDiscoveriesLabel.Hide();
            }
            // This moves the discoveries label behind the research requirement rows just added.
            _requiredDiscoveriesLabel.gameObject.transform.SetAsLastSibling();
            for (int i = 0; i < _researchProject.RequiredDiscoveries.Length; i++)
            {
                string req = _researchProject.RequiredDiscoveries[i];

                // Discovery ids that resolve to no data add no row, although the label stays
                // visible whenever the id array is non-empty.
                GDDiscoveryItem dcItem = GameManager.Instance.GameDataDB.FindDataByType<GDDiscoveryItem>(req, false);
                if (dcItem != null)
                {
                    UISectionItemIconText newReq = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
                    newReq.SetLeftIcon(dcItem.SpriteIcon);

                    if (MF.Core.GM.DiscoveryMgr.IsFound(dcItem))
                    {
                        newReq.SetDescriptor($" <color=green>{dcItem.DisplayName}</color>");
                    }
                    else
                    {
                        newReq.SetDescriptor($" <color=red>{dcItem.DisplayName}</color>");
                    }

                    _requirementItems.Add(newReq);
                }

            }
        }
    }

    /// <summary>
    /// A completed project shows a status text and no button. An unavailable project shows neither
    /// unless debug mode is on. Otherwise the button appears, enabled only when the purchase cost
    /// is affordable.
    /// </summary>
    void UpdateStatus()
    {
        if(MF.Core.GM.ResearchMgr.IsResearchComplete(_researchProject))
        {
            _statusLabel.Show();
            _statusLabel.SetDescriptor(ExtString.Translate("reswin.button.completed"));
            _startResearchButton.Hide();
        }
        else if(!_researchProject.AvailableForResearch && !MF.Core.GM.DebugMgr.DebugOn)
        {
            _statusLabel.Hide();
            _startResearchButton.Hide();
        }
        else
        {
            _startResearchButton.Show();
            _statusLabel.Hide();

            if (MF.Core.GM.WorldMgr.Currencies.CanAffordCost(_researchProject.PurchaseCost))
            {
                _startResearchButton.button.interactable = true;
                _startResearchButton.SetDescriptor(ExtString.Translate("reswin.button.research"));
            }
            else
            {
                _startResearchButton.button.interactable = false;
                _startResearchButton.SetDescriptor(ExtString.Translate("reswin.button.researchcantafford"));
            }
        }
    }

    /// <summary>
    /// Hides every control, including the required-discoveries label.
    /// </summary>
    void HideControls()
    {
        _headerLabel.Hide();
        _descriptionLabel.Hide();
        _progress.Hide();
        _costText.Hide();
        _costGroup.Hide();
        _unlockGrid.Hide();
        _requiredResearchLabel.Hide();
        _requiredDiscoveriesLabel.Hide();
        _statusLabel.Hide();
        _startResearchButton.Hide();
    }

    /// <summary>
    /// The required-discoveries label is not shown here; UpdateRequirements alone decides whether
    /// it is visible.
    /// </summary>
    void ShowControls()
    {
        _headerLabel.Show();
        _descriptionLabel.Show();
        _progress.Show();
        _costText.Show();
        _costGroup.Show();
        _unlockGrid.Show();
        _requiredResearchLabel.Show();
        _statusLabel.Show();
        _startResearchButton.Show();
    }
}
