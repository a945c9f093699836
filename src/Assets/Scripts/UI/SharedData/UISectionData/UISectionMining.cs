/// <summary>
/// Shows mining state for a CMineable data object: a progress bar and a line with the dropped
/// resource's icon, name and remaining/total amount. Deep-mineable entities on the Ground layer
/// also get a button that toggles the entity in the selection manager's DeepMining selection and
/// relabels itself to enable or disable. The bar text is the progress fraction times 100, e.g.
/// 0.456 shows as 46%, and the bar stays hidden while WorkProgress is 0 until OnMineProgressChanged
/// sees non-zero progress. OnMineProgressChanged, subscribed in Build, refreshes the bar and
/// resource line; Destroy unsubscribes it and the button handler.
/// </summary>
public class UISectionMining : UISectionContainer
{
    private UISectionItemButton _selectDeepMineBtn;
    private UISectionItemProgress _mineProgress;
    private UISectionItemIconText _resourceInfo;
    private CMineable _cm;
    private GDItem _outputItem;

    public UISectionMining()
    {

    }

    public override void Build()
    {
        if (_cm == null)
        {
            _cm = _dataObject as CMineable;
        }

        if (_cm != null)
        {
            _mineProgress = _parentWin.AddItem(UISectionItemType.Progress, this) as UISectionItemProgress;
            _mineProgress.SetDescriptor(ExtString.Translate("uigen.progress"));
            _mineProgress.SetInnerText(string.Format("{0:0}%", _cm.WorkProgressPercent * 100f));
            _mineProgress.SetProgress(_cm.WorkProgressPercent);
            if(_cm.WorkProgress == 0)
            { 
                _mineProgress.Hide();
            }

            _outputItem = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDItem>(_cm.ResourceDroppedID);
            if (_outputItem != null)
            {
                _resourceInfo = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
                _resourceInfo.HideRightcon();
                _resourceInfo.ShowLeftIcon();
                _resourceInfo.SetLeftIcon(_outputItem.SpriteIcon);
                _resourceInfo.SetDescriptor(string.Format("{0} {1}/{2}", _outputItem.DisplayName, _cm.ResourceRemaining, _cm.ResourceTotal));
            }
            _cm.CBProgressChanged += OnMineProgressChanged;


            // only add deep mine enable button if mineable is deep mineable and on the surface
            if(_cm.DeepMining && _cm.ParentAsEntity.CellLayer == Enums.ECellLayer.Ground)
            {
                _selectDeepMineBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
                _selectDeepMineBtn.OnButtonClick += OnSelectDeepMineBtnClicked;
                UpdateSelectDeepMineButton();
            }
        }
    }

    private void OnMineProgressChanged(CMineable mineComp)
    {
        if(_cm.WorkProgress != 0)
        { 
            _mineProgress.Show();
        }
        _mineProgress.SetInnerText(string.Format("{0:#}%", _cm.WorkProgressPercent * 100f));
        _mineProgress.SetProgress(_cm.WorkProgressPercent);
        if(_outputItem != null)
        {
            _resourceInfo.SetDescriptor(string.Format("{0} {1}/{2}", _outputItem.DisplayName, _cm.ResourceRemaining, _cm.ResourceTotal));
        }
    }

    public override void Destroy()
    {
        base.Destroy();

        _cm.CBProgressChanged -= OnMineProgressChanged;
        _outputItem = null;
        if (_selectDeepMineBtn != null)
        {
            _selectDeepMineBtn.OnButtonClick -= OnSelectDeepMineBtnClicked;
        }
    }

    //Deep mining
    private void OnSelectDeepMineBtnClicked(UISectionItemButton btn)
    {
        bool alreadySelectedForDeepMine = Singleton<GameManager>.Instance.SelectionMgr.IsEntitySelectedFor(_cm.ParentAsEntity, SelectionManager.EMultiSelectType.DeepMining);
        if (alreadySelectedForDeepMine)
        {
            Singleton<GameManager>.Instance.SelectionMgr.RemoveFromSelection(_cm.ParentAsEntity, SelectionManager.EMultiSelectType.DeepMining);
        }
        else
        {
            Singleton<GameManager>.Instance.SelectionMgr.AddToSelection(_cm.ParentAsEntity, SelectionManager.EMultiSelectType.DeepMining);
        }

        UpdateSelectDeepMineButton();
    }

    private void UpdateSelectDeepMineButton()
    {
        bool alreadySelectedForDeepMine = Singleton<GameManager>.Instance.SelectionMgr.IsEntitySelectedFor(_cm.ParentAsEntity, SelectionManager.EMultiSelectType.DeepMining);
        if (alreadySelectedForDeepMine)
        {
            _selectDeepMineBtn.SetDescriptor(ExtString.Translate("uisecmining.deepmine_disable.btn"));
        }
        else
        {
            _selectDeepMineBtn.SetDescriptor(ExtString.Translate("uisecmining.deepmine_enable.btn"));
        }
    }
}
