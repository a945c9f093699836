using UnityEngine;

/// <summary>
/// A crop grower component that requires water instead of sunlight to grow a crop
/// </summary>
[RequiredEntityComponent(typeof(CCropGrower))]
public class CAlgaeGrower : EntityComponent
{
  private GDCropAlgae _currentCrop;
  private CCropGrower _grower;

  private Color _startColor = GenUtil.HexStrToColor("#5A7B8E", 1f);

	public CAlgaeGrower() : base()
  {}

  public override void OnParentEntityCreated()
  {
    base.OnParentEntityCreated();
    // Relies on the CCropGrower guaranteed by RequiredEntityComponent. These subscriptions keep
    // _currentCrop in step with planting and harvest.
    _grower = _parent.FindComponent<CCropGrower>();
    _grower.CBCropPlanted += OnGrowerPlanted;
    _grower.CBCropHarvested += OnGrowerHarvested;
  }

  /// <summary>
  /// The UI element used to display this components unique data
  /// </summary>
  public override string SectionUIClass { get { return "UISectionCropPlant"; } }

  /// <summary>
  /// The id of the string which gets used as a header for this components section in the entity UI
  /// </summary>
  public override string SectionUIHeaderStrID { get { return "uisecheader.cropalgae"; } }

  private void OnGrowerPlanted(CCropGrower obj)
  {
    // Null when the planted crop is not a GDCropAlgae, so the tint stays at the start colour.
    _currentCrop = _grower.CurrentCrop as GDCropAlgae;
  }

  private void OnGrowerHarvested(CCropGrower obj)
  {
    _currentCrop = null;
  }

  public override void Update(float deltaTime)
  {
    base.Update(deltaTime);
    Color targetColor = _currentCrop == null ? _startColor : _currentCrop.AlgaeColor;
    // Tints from the start colour toward the crop colour by grow progress, for example halfway at
    // 0.5. Color.Lerp clamps the progress to 0..1.
    ParentAsEntity.GameObjectComp.SetMaterialColor("_ColorTint", Color.Lerp(_startColor, targetColor, _grower.GrowProgressPercent), true);
  }


  public CCropGrower CropGrower { get { return _grower; } }
}
