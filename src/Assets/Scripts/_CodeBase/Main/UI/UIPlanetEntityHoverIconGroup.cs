/*
 * Manages the hover icons floating over one planet entity on the planet map image. Icons are added
 * by id from GDEntityHoverIcon data, with an optional sprite override, and kept in a dictionary
 * keyed by id so each id appears once. The group follows the entity as projected through the map's
 * image camera and hides its icons outside the image rectangle. Its alpha follows a curve over the
 * normalised zoom. Camera moves and entity position changes trigger both updates, and destruction
 * of the entity tears the group down.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIPlanetEntityHoverIconGroup : MonoBehaviour
{
  public PlanetEntity EntityToTrack;
  public GameObject IconTemplate;
  public CanvasGroup CanvasGroup;
  public AnimationCurve OpacityCurve;

  /// <summary>
  /// Copied from the tracked entity's HoverIconFade in Start; when false, opacity is never updated.
  /// </summary>
  bool _zoomOpacity = true;

  Dictionary<string, GameObject> _icons = null;
  UIFacManagerSectionPlanetMap _planetMapUI;
  RectTransform _imageRect;

  /// <summary>
  /// Starts true to match icons, which are active when created, so SetIconsActive only acts on a
  /// real change.
  /// </summary>
  bool _iconsActive = true;


  void Start()
  {
    IconTemplate.SetActive(false);

    MF.Core.GM.PlanetMapCamera.CBCameraMoved += OnPlanetMapCameraMoved;

    var mapSection = Singleton<GameManager>.Instance.UIMgr.GameHUD.UIFacilityManagement.GetSectionWindowPanel("planet_map");

    _planetMapUI = MF.Core.GM.PlanetMapUI;
    _imageRect = _planetMapUI.CameraImage.GetComponent<RectTransform>();
    _zoomOpacity = EntityToTrack.HoverIconFade;

    UpdatePosition();
    UpdateOpacity();
  }

  void OnPlanetMapCameraMoved(PlanetMapCameraController mapController)
  {
    UpdatePosition();
    UpdateOpacity();
  }

  void OnTrackEntityPositionChanged(CTransform transform, Vector3 position)
  {
    UpdatePosition();
    UpdateOpacity();
  }

  void UpdatePosition()
  {
    if(EntityToTrack == null || _planetMapUI == null || _planetMapUI.ImageCamera == null)
    {
      return;
    }

    var screenPoint = _planetMapUI.ImageCamera.WorldToScreenPoint(EntityToTrack.Transform.Position);
    // The projected point counts as inside only when 0 ≤ x < width and 0 ≤ y < height of the image
    // rect.
    if(screenPoint.x < 0 || screenPoint.x >= _imageRect.rect.width || screenPoint.y < 0 || screenPoint.y >= _imageRect.rect.height)
    {
      SetIconsActive(false);
    }
    else
    {
      SetIconsActive(true);
      transform.localPosition = screenPoint;
    }
  }

  void UpdateOpacity()
  {
    if(!_zoomOpacity)
    {
      return;
    }

    // For example, a view distance of 50 with a maximum of 200 gives 0.25, which becomes the curve
    // input for alpha.
    var zoomNormalized = MF.Core.GM.PlanetMapCamera.ViewDistance / MF.Core.GM.PlanetMapCamera.MaxZoomDistance;
    CanvasGroup.alpha = OpacityCurve.Evaluate(zoomNormalized);
  }

  void SetIconsActive(bool active)
  {
    if(active == _iconsActive)
    {
      return;
    }

    foreach(var icon in _icons.Values)
    {
      icon.SetActive(active);
    }

    _iconsActive = active;
  }


  /*--------------------------------------------------------------------------------------------------
   * Public
  --------------------------------------------------------------------------------------------------*/

  public void AddHoverIcon(PlanetEntity entity, string hoverIconID, Sprite iconOverride = null)
  {
    if(entity == null)
    {
      return;
    }

    // The first non-null entity passed in becomes the tracked entity, and its destroyed event is
    // subscribed once here.
    if(EntityToTrack == null)
    {
      EntityToTrack = entity;
      EntityToTrack.CBDestroyed += OnTrackEntityDestroyed;
    }

    if(EntityToTrack != entity)
    {
      Debug.Log(this + " :: Error adding Entity Hover Icon. Passed in entity does not match existing entity.");
      return;
    }

    // Removing before adding keeps exactly one position handler even when several icons are added.
    EntityToTrack.Transform.CBPositionChanged -= OnTrackEntityPositionChanged;
    EntityToTrack.Transform.CBPositionChanged += OnTrackEntityPositionChanged;
    
    if(_icons == null)
    {
      _icons = new Dictionary<string, GameObject>();
    }

    if(_icons.ContainsKey(hoverIconID))
    {
      return;
    }

    var hoverData = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDEntityHoverIcon>(hoverIconID, false);

    if(hoverData == null)
    {
      Debug.LogError("Error Adding Hover Icon. '" + hoverIconID + "' does not exist.");
      return;
    }

    var icon = Instantiate(IconTemplate, transform);
    icon.GetComponent<Image>().sprite = iconOverride == null ? hoverData.SpriteIcon : iconOverride;
    icon.SetActive(true);

    _icons.Add(hoverIconID, icon);
  }

  public void RemoveHoverIcon(string hoverIconID)
  {
    if(_icons == null)
    {
      _icons = new Dictionary<string, GameObject>();
    }

    if(!_icons.ContainsKey(hoverIconID))
    {
      return;
    }

    Destroy(_icons[hoverIconID]);
    _icons.Remove(hoverIconID);
  }

  void OnTrackEntityDestroyed(GameData data)
  {
    data.CBDestroyed -= OnTrackEntityDestroyed;
    Destroy();
  }

  public void Destroy()
  {
    _icons.Clear();

    if(EntityToTrack != null && EntityToTrack.Transform != null)
    {
      EntityToTrack.Transform.CBPositionChanged -= OnTrackEntityPositionChanged;
    }

    // This group is also removed from the planet map UI's registry for the entity before the
    // entity reference is cleared.
    MF.Core.GM.PlanetMapCamera.CBCameraMoved -= OnPlanetMapCameraMoved;
    MF.Core.GM.PlanetMapUI.RemoveEntityHoverIconGroup(EntityToTrack);
    EntityToTrack = null;

    Destroy(gameObject);
  }
}
