/*
 * Hair entity that takes its gender and group from its properties. It is tinted by a hex colour
 * string and parented either to a colonist's head bone or to another given transform.
 */
using System.Xml;

using UnityEngine;

public class EHair : GameEntity
{
    private Enums.EGender           _gender;
    private string                  _group;
    private string                  _hairColor;

    public EHair() :
        base()
    {
        // Generate ID Manually
        GenerateInstanceID = false;
    }

    public override void OnLoaded()
    {
        base.OnLoaded();

        _gender = GetPropertyValue<Enums.EGender>("gender");
        _group = GetPropertyValue<string>("group");
    }

    #region Properties

    public override bool UpdateVisuals()
    {
        if (!base.UpdateVisuals())
            return false;

        // The stored string is only read here, so SetHairColor must be called before this runs for
        // the colour to apply.
        _gameObject.SetMaterialColor("_Color", GenUtil.HexStrToColor(_hairColor, 1f), true);

        return true;
    }
    
    public Enums.EGender Gender
    {
        get { return _gender; }
    }
    #endregion Properties

    #region Members

    public void AttachToColonist(GameEntity colonist)
    {
        CAttachPoint        attachPoint;
        Transform           boneTransform;

        // A colonist without a head attach point logs an error, and the hair stays unparented.
        attachPoint = colonist.FindComponent<CAttachPoint>("head");
        if(attachPoint == null)
        {
            Debug.Log(this + " :: Error Attaching To Colonist. Missing Attach Point 'head'");
            return;
        }

        boneTransform = attachPoint.GetBoneTransform();

        _gameObject.GameObject.transform.SetParent(boneTransform);
        _gameObject.transform.localPosition = Vector3.zero;
        // Local position is zeroed and a fixed rotation of 180, 90, 0 degrees is applied, so the
        // mesh sits at the bone's origin.
        _gameObject.transform.localRotation = Quaternion.Euler(180, 90, 0);
    }

    public void AttachToEntity(GameEntity entity, Transform attachTransform)
    {
        // Same positioning as AttachToColonist, but onto a caller-supplied transform and without
        // looking up an attach point.
        _gameObject.GameObject.transform.SetParent(attachTransform);
        _gameObject.transform.localPosition = Vector3.zero;
        _gameObject.transform.localRotation = Quaternion.Euler(180, 90, 0);
    }

    public void SetHairColor(string hexColor)
    {
        _hairColor = hexColor;
    }

    #endregion Members

    #region SaveGame

    /// <summary>
    /// Both save overrides have empty bodies and do not call the base, so no hair data is written
    /// or read through them.
    /// </summary>
    public override void OnSaveGame(XmlWriter writer)
    {
    }

    public override void OnLoadGame(XmlNode node)
    {
    }
    #endregion SaveGame
}
