/*
 * Describes an object to attach to an entity: a resource path plus position and rotation offsets
 * read from XML. SpawnAttachObject loads the prefab from the game data database on first use,
 * caches it, and returns a fresh instance on each call, leaving placement by the offsets to the
 * caller.
 */
using System;
using System.Xml;
using UnityEngine;

public class CAttachObject : EntityComponent
{
  private string _resourcePath;
  private GameObject _objectPrefab;
  private Vector3 _offsetPosition = Vector3.zero;
  private Vector3 _offsetRotation = Vector3.zero;

  public CAttachObject() : base()
  {}

  public GameObject SpawnAttachObject()
  {
    // Without a resource path nothing is loaded and null is returned.
    if (string.IsNullOrEmpty(_resourcePath)) return null;

    if (_objectPrefab == null)
    {
      _objectPrefab = Singleton<GameManager>.Instance.GameDataDB.GetResource<GameObject>(_resourcePath);
    }

    // If loading fails, the cache stays null, so the next call tries the load again.
    if (_objectPrefab == null)
      return null;

    GameObject spawnedObject = GameObject.Instantiate<GameObject>(_objectPrefab);
    return spawnedObject;
  }

  public Vector3 OffsetPosition { get { return _offsetPosition; } }
  public Vector3 OffsetRotation { get { return _offsetRotation; } }

  public override bool SetFromXml(XmlElement element)
  {
    if (!base.SetFromXml(element)) return false;

    // Each element is optional; when one is absent its field keeps its earlier value, which for
    // the offsets is zero.
    XmlElement resPathElement = element.SelectSingleNode("resource_path") as XmlElement;
    if (resPathElement != null)
    {
      _resourcePath = resPathElement.InnerXml.Trim();
    }

    XmlElement offsetPosElement = element.SelectSingleNode("offset_pos") as XmlElement;
    if (offsetPosElement != null)
    {
      _offsetPosition = ExtVector3.FromXml(_offsetPosition, offsetPosElement.InnerXml.Trim());
    }

    XmlElement offsetRotElement = element.SelectSingleNode("offset_rot") as XmlElement;
    if (offsetRotElement != null)
    {
      _offsetRotation = ExtVector3.FromXml(_offsetRotation, offsetRotElement.InnerXml.Trim());
    }
    return true;
  }
}
