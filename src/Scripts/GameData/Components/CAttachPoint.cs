/*
 * Names a bone path in an entity's model and resolves it on demand to the Transform under the
 * parent's GameObject. It returns null when there is no path, the parent is destroyed, or it has
 * no GameObject.
 */
using System;
using System.Xml;
using UnityEngine;

public class CAttachPoint : EntityComponent
{
  private string _bonePath;

  public CAttachPoint() : base()
  {}

  public Transform GetBoneTransform()
  {
    if (string.IsNullOrEmpty(_bonePath) || ParentAsEntity.Destroyed || ParentAsEntity.GameObjectComp.GameObject == null) return null;

    return ParentAsEntity.GameObjectComp.GameObject.transform.Find(_bonePath);
  }

  public string BonePath { get { return _bonePath; } }

  public override bool SetFromXml(XmlElement element)
  {
    if (!base.SetFromXml(element)) return false;

    XmlElement bonePathElement = element.SelectSingleNode("bone_path") as XmlElement;
    if (bonePathElement != null)
    {
      _bonePath = bonePathElement.InnerXml.Trim();
    }

    return true;
  }
}
