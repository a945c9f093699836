/*
 * Displays resource-scan status for a surface scanner. It always shows subsurface coverage; while
 * coverage is below 100%, it also shows either scanning details with the active tile and a
 * progress bar, or a not-in-use line. On the first Build it subscribes to the work spot's occupied
 * and unoccupied events, which rebuild the panel through Refresh. It also subscribes to the scan
 * controller's progress and tile events, which update the existing items in place.
 */
using MF.Core;
class UISectionSurfaceScanner : UISectionContainer
{
  private CSurfaceScanner _scanner;
  private UISectionItemProgress _scanProgress;
  private UISectionItemText _scanTileInfo;

  public UISectionSurfaceScanner() { }

  public override void Build()
  {
    base.Build();

    if (_scanner == null)
    {
      _scanner = _dataObject as CSurfaceScanner;
      // A scanner without a work spot gets no occupancy subscriptions, so its panel never shows
      // the scanning details.
      if (_scanner.WorkSpot() != null)
      {
        _scanner.WorkSpot().CBOccupied += OnWorkSpotOccupied;
        _scanner.WorkSpot().CBUnccupied += OnWorkSpotUnoccupied;
      }

      GM.PlanetMap.ResourceScanController.CBScanProgressChanged += OnScanProgressChanged;
      GM.PlanetMap.ResourceScanController.CBActiveScanTileChanged += OnActiveScanTileChanged;
    }

    string test = ExtString.Translate("uiseccommstation.jobrole.label");
    UISectionItem jobRoleItem = _parentWin.AddItem(UISectionItemType.Text, this);
    jobRoleItem.SetDescriptor(test);


    UISectionItem scannedItem = _parentWin.AddItem(UISectionItemType.Text, this);
    // Coverage is a fraction scaled to a percent. For example, 0.42 is passed as 42.
    scannedItem.SetDescriptor(ExtString.Translate("uiseccommstation.coverage.label", GM.PlanetMap.ResourceScanController.ScanTotalForDepthPercent(Enums.ESurfaceResDepth.SubSurface) * 100f));

    // Below 1 means the subsurface is not fully scanned yet; at full coverage only the coverage
    // row is added.
    if (GM.PlanetMap.ResourceScanController.ScanTotalForDepthPercent(Enums.ESurfaceResDepth.SubSurface) < 1f)
    {
      if (_scanner.WorkSpot() != null && _scanner.WorkSpot().Occupied)
      {
        UISectionItem scannningItem = _parentWin.AddItem(UISectionItemType.Text, this);
        scannningItem.SetDescriptor(ExtString.Translate("uiseccommstation.scanning.label"));

        _scanTileInfo = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        PlanetMapTile activeTile = GM.PlanetMap.ResourceScanController.ActiveScanTile;
        // The handler is called directly to fill in the tile text. On the first build
        // _scanProgress is still null at this point, so the progress bar is set explicitly just
        // below.
        OnActiveScanTileChanged(activeTile);

        _scanProgress = _parentWin.AddItem(UISectionItemType.Progress, this) as UISectionItemProgress;
        _scanProgress.SetDescriptor(string.Empty);
        _scanProgress.SetProgress(GM.PlanetMap.ResourceScanController.ScanProgressPercent);
        _scanProgress.SetInnerText(ExtString.Translate("uiseccommstation.progress.label", GM.PlanetMap.ResourceScanController.ScanProgressPercent * 100f));
      }
      else
      {
        UISectionItem offlineItem = _parentWin.AddItem(UISectionItemType.Text, this);
        offlineItem.SetDescriptor(ExtString.Translate("uiseccommstation.notinuse.label"));
      }
    }
  }

  public override void Destroy()
  {
    base.Destroy();

    if (_scanner != null && _scanner.WorkSpot() != null)
    {
      _scanner.WorkSpot().CBOccupied -= OnWorkSpotOccupied;
      _scanner.WorkSpot().CBUnccupied -= OnWorkSpotUnoccupied;
    }

    GM.PlanetMap.ResourceScanController.CBScanProgressChanged -= OnScanProgressChanged;
    GM.PlanetMap.ResourceScanController.CBActiveScanTileChanged -= OnActiveScanTileChanged;
  }

  private void OnWorkSpotOccupied(CInteractSpot spot, GameEntity entity)
  {
    Refresh();
  }

  private void OnWorkSpotUnoccupied(CInteractSpot spot, GameEntity entity)
  {
    Refresh();
  }

  private void OnScanProgressChanged(float progress)
  {
    // The progress item exists only when the scanning branch was built, so updates are dropped
    // otherwise.
    if (_scanProgress != null)
    {
      _scanProgress.SetProgress(progress);
      _scanProgress.SetInnerText(ExtString.Translate("uiseccommstation.progress.label", progress * 100f));
    }
  }

  private void OnActiveScanTileChanged(PlanetMapTile activeTile)
  {
    if (_scanTileInfo != null)
    {
      // A null tile shows the searching label instead of coordinates.
      string text = activeTile == null ? ExtString.Translate("uiseccommstation.searching.label") : activeTile.GPSCoordinates;
      _scanTileInfo.SetDescriptor(ExtString.Translate("uiseccommstation.scanposition.label", text));
    }
    OnScanProgressChanged(GM.PlanetMap.ResourceScanController.ScanProgressPercent);
  }
}
