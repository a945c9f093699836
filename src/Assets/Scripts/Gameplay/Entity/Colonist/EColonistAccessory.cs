/*
 * Head accessory entity that, when loaded, reads gender, group, spawn chance and a tint flag from
 * its properties, and that can be parented to a colonist's head bone or to any given transform.
 * SetHairColor must come before UpdateVisuals, which applies that colour to "_Color" only when
 * use_hair_color is set. Save and load write and read nothing.
 */
using UnityEngine;

public class EColonistAccessory : GameEntity
{
  private Enums.EGender _gender;
  private string _group;
  private string _hairColor;
  private bool _useHairColor;
  private float _spawnChance;

  public EColonistAccessory()
  {
  }

  public override void OnLoaded()
  {
    base.OnLoaded();

    _gender = GetPropertyValue<Enums.EGender>("gender");
    _group = GetPropertyValue<string>("group");
    _spawnChance = GetPropertyValue<float>("spawn_chance");
    _useHairColor = GetPropertyValue<bool>("use_hair_color");
  }

  public override bool UpdateVisuals()
  {
    if (!base.UpdateVisuals())
    {
      return false;
    }

    if (_useHairColor)
    {
      // Uses the hex string from SetHairColor; without that call _hairColor is still null.
      _gameObject.SetMaterialColor("_Color", GenUtil.HexStrToColor(_hairColor, 1f));
    }

    return true;
  }

  public Enums.EGender Gender
  {
    get { return _gender; }
  }

  public float SpawnChance
  {
    get { return _spawnChance; }
  }

  public void SetHairColor(string hexColor)
  {
    _hairColor = hexColor;
  }

  public void AttachToColonist(GameEntity colonist)
  {
    // Without a "head" attach point the accessory is logged and left unparented.
    var ap = colonist.FindComponent<CAttachPoint>("head");
    if (ap == null)
    {
      Debug.Log(this + " :: Error Attaching To Colonist. Missing Attach Point 'head'");
      return;
    }

    Transform headTransform = ap.GetBoneTransform();
    _gameObject.GameObject.transform.SetParent(headTransform);

    _gameObject.transform.localPosition = Vector3.zero;
    // Sits at the bone's origin with a fixed (180, 90, 0) local rotation, the same placement
    // AttachToEntity uses.
    _gameObject.transform.localRotation = Quaternion.Euler(180f, 90f, 0);
  }

  public void AttachToEntity(GameEntity entity, Transform attachTransform)
  {
    _gameObject.GameObject.transform.SetParent(attachTransform);

    _gameObject.transform.localPosition = Vector3.zero;
    _gameObject.transform.localRotation = Quaternion.Euler(180f, 90f, 0);
  }

  public override void OnSaveGame(System.Xml.XmlWriter writer)
  {
  }

  public override void OnLoadGame(System.Xml.XmlNode node)
  {
  }
}
